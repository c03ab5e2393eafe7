/// <summary>
/// Play modes; the last stage is remembered only for Basic and Challenge.
/// </summary>
public enum GameMode
{
    Tutorial,
    Basic,
    Challenge,
    Daily,
}
