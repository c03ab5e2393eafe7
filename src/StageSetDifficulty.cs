/// <summary>
/// Five difficulty grades, in rising order from Easy to Master.
/// </summary>
public enum StageSetDifficulty
{
    Easy,
    Normal,
    Hard,
    Expert,
    Master,
}
