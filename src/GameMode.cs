public enum GameMode
{
    Tutorial,
    None = Tutorial,
    Basic,
    Challenge,
    Daily,
}
