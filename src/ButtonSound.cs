/// <summary>
/// Two kinds of sound a button can be given: OK or Cancel.
/// </summary>
public enum ButtonSound
{
    OK,
    Cancel,
}
