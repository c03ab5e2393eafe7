/// <summary>
/// Which font text uses: DEFAULT, Basic or Bold.
/// </summary>
public enum FontType
{
    DEFAULT,
    Basic,
    Bold,
}
