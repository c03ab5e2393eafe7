// Kinds of line for LineConfig.
public enum BlockConfig
{
    ONE,
    TWO,
    THREE,
    GOAL,
}
