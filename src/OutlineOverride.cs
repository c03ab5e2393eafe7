/// <summary>
/// An outline setting with two values, None and Show.
/// </summary>
public enum OutlineOverride
{
    None,
    Show,
}
