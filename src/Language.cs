/// <summary>
/// Languages the game's text can be shown in, one value per locale.
/// </summary>
public enum Language
{
    EN,
    KO,
    ZH_CHS,
    ZH_CHT,
    ES,
    PT,
    RU,
    DE,
    AR_XA,
    FR,
    JA,
}
