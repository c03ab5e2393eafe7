/// <summary>
/// What a reward grants: hint count or undo count.
/// </summary>
public enum RewardType
{
    HINT,
    UNDO,
}
