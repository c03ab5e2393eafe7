/*
 * Resolves localized strings and per-language TextMeshPro fonts for the current language, and
 * pushes language changes to UI texts that registered themselves. Awake restores the language
 * saved in PlayerPrefs by matching enum names, or maps the device's system language with EN as
 * fallback, then publishes the component as the static Instance. ChangeLanguage refreshes each
 * registered UITextLanguage, saves the choice and raises LanguageChangeEvent, while ARChanged
 * refreshes both registered lists without changing the language. Text lookups scan the
 * LanguageData list for the key and pick the column matching the language.
 */
using EasyAlphabetArabic;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

[Serializable]
public class LanguageSize
{
    public Language lan;
    public int size;
}

[Serializable]
public class LanguageReplace
{
    public Language lan;
    public Language targetLan;
}

[Serializable]
public class FontSet
{
    public TMP_FontAsset FontBasic;
    public TMP_FontAsset FontBold;
    /// <summary>
    /// Returned by GetOutlineFontMaterial: the basic material for FontType.Basic and the bold one
    /// for FontType.Bold.
    /// </summary>
    public Material FontBasicOutlineMaterial;
    public Material FontBoldOutlineMateiral;
}

public class LanguageManager : MonoBehaviour
{
    /// <summary>
    /// Written only by Init and ChangeLanguage; the GetText and GetFontAsset overloads without a
    /// language argument read it.
    /// </summary>
    public Language Language { get; private set; }
    public static LanguageManager Instance { get; private set; }

    public LanguageData data;

    public FontSet FontSet_EN;
    public FontSet FontSet_KO;
    public FontSet FontSet_ZH_CHS;
    public FontSet FontSet_ZH_CHT;
    public FontSet FontSet_ES;
    public FontSet FontSet_PT;
    public FontSet FontSet_RU;
    public FontSet FontSet_DE;
    public FontSet FontSet_AR_XA;
    public FontSet FontSet_FR;
    public FontSet FontSet_JA;

    /// <summary>
    /// Invoked only when ChangeLanguage actually switches language, after the registered texts are
    /// refreshed and the choice is saved; ARChanged does not raise it.
    /// </summary>
    public Action LanguageChangeEvent;

    private void Awake()
    {
        Init();

        // Assigned after Init, so the language is already resolved when other code first reaches
        // Instance; OnDestroy sets it back to null.
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void Init()
    {
        // The saved value is the enum name that ChangeLanguage writes with ToString.
        string lan = PlayerPrefs.GetString(SELECTED_LANGUAGE_KEY, string.Empty);
        if (!string.IsNullOrEmpty(lan))
        {
            // Only the first 11 enum values are compared; a saved name that matches none of them
            // leaves Language at its zero value.
            int lan_count = 11;
            for (int i = 0; i < lan_count; i++)
            {
                Language l = (Language)i;
                if (lan == l.ToString())
                {
                    Language = l;
                }
            }
        }
        else
        {
            // EN is kept for any system language not listed below.
            Language = Language.EN;
            if (Application.systemLanguage == SystemLanguage.Korean)
            {
                Language = Language.KO;
            }
            else if (Application.systemLanguage == SystemLanguage.ChineseSimplified ||
                Application.systemLanguage == SystemLanguage.Chinese)
            {
                Language = Language.ZH_CHS;
            }
            else if (Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                Language = Language.ZH_CHT;
            }
            else if (Application.systemLanguage == SystemLanguage.Spanish)
            {
                Language = Language.ES;
            }
            else if (Application.systemLanguage == SystemLanguage.Portuguese)
            {
                Language = Language.PT;
            }
            else if (Application.systemLanguage == SystemLanguage.Russian)
            {
                Language = Language.RU;
            }
            else if (Application.systemLanguage == SystemLanguage.German)
            {
                Language = Language.DE;
            }
            else if (Application.systemLanguage == SystemLanguage.Arabic)
            {
                Language = Language.AR_XA;
            }
            else if (Application.systemLanguage == SystemLanguage.French)
            {
                Language = Language.FR;
            }
            else if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                Language = Language.JA;
            }
        }
        
    }

    private static readonly string SELECTED_LANGUAGE_KEY = "SELECTED_LANGUAGE";

    /// <summary>
    /// Registration does not check for duplicates, so a text added twice is refreshed twice;
    /// List.Remove takes out only the first match.
    /// </summary>
    private List<UITextLanguage> registeredTexts = new List<UITextLanguage>();
    private List<UITextOutlineAR> registeredOutlineTexts = new List<UITextOutlineAR>();

    public void RegisterText(UITextLanguage text)
    {
        registeredTexts.Add(text);
    }

    public void UnRegisterText(UITextLanguage text)
    {
        registeredTexts.Remove(text);
    }

    public void RegisterText(UITextOutlineAR text)
    {
        registeredOutlineTexts.Add(text);
    }

    public void UnRegisterText(UITextOutlineAR text)
    {
        registeredOutlineTexts.Remove(text);
    }

    public void ChangeLanguage(Language lan)
    {
        // Choosing the current language again refreshes nothing, saves nothing and raises no
        // event.
        if (this.Language == lan)
            return;

        this.Language = lan;

        // Only UITextLanguage entries are refreshed here; the outline texts are updated only
        // through ARChanged.
        for (int i = 0; i < registeredTexts.Count; i++)
        {
            registeredTexts[i].ChangeLanguage();
        }

        PlayerPrefs.SetString(SELECTED_LANGUAGE_KEY, this.Language.ToString());

        if (LanguageChangeEvent != null)
            LanguageChangeEvent();
    }

    /// <summary>
    /// Reapplies every registered text and outline without touching Language or PlayerPrefs.
    /// </summary>
    public void ARChanged()
    {
        for (int i = 0; i < registeredTexts.Count; i++)
        {
            registeredTexts[i].ChangeLanguage();
        }
        for (int i = 0; i < registeredOutlineTexts.Count; i++)
        {
            registeredOutlineTexts[i].SetOutline();
        }
    }

    public string GetText(string key)
    {
        return GetText(Language, key);
    }

    public string GetText(Language lan, string key)
    {
        // Linear scan in list order, so the first row with a matching key wins and later
        // duplicates are never read; an unknown key yields an empty string.
        for (int i = 0; i < data.data.Count; i++)
        {
            if (data.data[i].key == key)
            {
                return GetText(lan, data.data[i]);
            }
        }
        return string.Empty;
    }

    private string GetText(Language lan, LanguageDataEntry entry)
    {
        if (entry == null)
            return string.Empty;

        if (lan == Language.EN)
            return entry.en;
        else if (lan == Language.KO)
            return entry.ko;
        else if (lan == Language.ZH_CHS)
            return entry.zhchs;
        else if (lan == Language.ZH_CHT)
            return entry.zhcht;
        else if (lan == Language.ES)
            return entry.es;
        else if (lan == Language.PT)
            return entry.pt;
        else if (lan == Language.RU)
            return entry.ru;
        else if (lan == Language.DE)
            return entry.de;
        else if (lan == Language.AR_XA)
        {
            // Splits on '\n', corrects each line on its own and rejoins them with '\n', so line
            // breaks survive: "a\nb" becomes CorrectString("a") + "\n" + CorrectString("b").
            string[] lines = entry.arXA.Split('\n');
            var sb = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                if (i != 0)
                    sb.Append('\n');
                sb.Append(EasyArabicCore.CorrectString(lines[i]));
            }
            return sb.ToString();
        }
        else if (lan == Language.FR)
            return entry.fr;
        else if (lan == Language.JA)
            return entry.ja;
        else
            return string.Empty;
    }

    public TMP_FontAsset GetFontAsset(FontType type)
    {
        return GetFontAsset(type, Language);
    }

    /// <summary>
    /// Returns null when the language has no font set or the type is neither Basic nor Bold.
    /// </summary>
    public TMP_FontAsset GetFontAsset(FontType type, Language language)
    {
        FontSet fontSet = GetFontSet(language);
        if (fontSet == null)
            return null;

        if (type == FontType.Basic)
            return fontSet.FontBasic;
        else if (type == FontType.Bold)
            return fontSet.FontBold;

        return null;
    }

    public Material GetOutlineFontMaterial(FontType type, Language language)
    {
        FontSet fontSet = GetFontSet(language);
        if (fontSet == null)
            return null;

        if (type == FontType.Basic)
            return fontSet.FontBasicOutlineMaterial;
        else if (type == FontType.Bold)
            return fontSet.FontBoldOutlineMateiral;

        return null;
    }

    /// <summary>
    /// Maps each of the eleven languages to its inspector-assigned FontSet; any other value gives
    /// null.
    /// </summary>
    private FontSet GetFontSet(Language lan)
    {
        if (lan == Language.EN)
            return FontSet_EN;
        else if (lan == Language.KO)
            return FontSet_KO;
        else if (lan == Language.ZH_CHS)
            return FontSet_ZH_CHS;
        else if (lan == Language.ZH_CHT)
            return FontSet_ZH_CHT;
        else if (lan == Language.ES)
            return FontSet_ES;
        else if (lan == Language.PT)
            return FontSet_PT;
        else if (lan == Language.RU)
            return FontSet_RU;
        else if (lan == Language.DE)
            return FontSet_DE;
        else if (lan == Language.AR_XA)
            return FontSet_AR_XA;
        else if (lan == Language.FR)
            return FontSet_FR;
        else if (lan == Language.JA)
            return FontSet_JA;
        else
            return null;
    }
}
