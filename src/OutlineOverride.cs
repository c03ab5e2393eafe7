public enum OutlineOverride
{
    None,
    Show,
    Hide,
}
