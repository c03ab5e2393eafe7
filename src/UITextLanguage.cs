/*
 * Localizes the TextMeshPro text on the same object. Start applies the text and registers with
 * LanguageManager, OnDestroy unregisters, and ChangeLanguage applies it all again. SetText picks
 * an effective language, possibly remapped, and uses it for the text lookup, font size, spacing
 * and font asset. In AR mode it also chooses between an outline material and a plain one.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class UITextLanguage : MonoBehaviour
{
    public delegate string TextStrDelegate();

    public string key;
    public bool useSize;
    public int defaultSize;
    public FontType fontType;
    public List<LanguageSize> otherSize;
    public List<LanguageReplace> languageReplace;

    public bool useSpacing;
    public int defaultSpacing;
    public List<LanguageSize> otherSpacing;
    public OutlineOverride outline;

    private TextStrDelegate textDel;

    public void ChangeLanguage()
    {
        SetText();
    }

    /// <summary>
    /// Only stores the delegate. The text changes at the next SetText, which runs at Start or on
    /// ChangeLanguage.
    /// </summary>
    public void SetTextStr(TextStrDelegate del)
    {
        textDel = del;
    }

    private void Start()
    {
        SetText();
        LanguageManager.Instance.RegisterText(this);
    }

    private void OnDestroy()
    {
        LanguageManager.Instance.UnRegisterText(this);
    }
    
    private void SetText()
    {
        // The first languageReplace entry that matches the current language remaps lan for every
        // later step. The list must not be null.
        bool replaceLan = false;

        Language lan = LanguageManager.Instance.Language;
        for (int i = 0; i < languageReplace.Count; i++)
        {
            if (languageReplace[i].lan == LanguageManager.Instance.Language)
            {
                lan = languageReplace[i].targetLan;
                replaceLan = true;
                break;
            }
        }

        string t = string.Empty;
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
        // A delegate takes precedence over key. With neither, the existing text stays while size,
        // spacing and font still apply.
        if (textDel != null)
        {
            text.text = textDel();
        }
        else if (!string.IsNullOrEmpty(key))
        {
            if (replaceLan)
            {
                t = LanguageManager.Instance.GetText(lan, key);
            }
            else
            {
                t = LanguageManager.Instance.GetText(key);
            }

            text.text = t;
        }

        if (useSize)
        {
            int size = defaultSize;
            // There is no break, so if several entries match lan, the last one wins; spacing below
            // works the same way.
            for (int i = 0; i < otherSize.Count; i++)
            {
                if (otherSize[i].lan == lan)
                {
                    size = otherSize[i].size;
                }
            }

            text.fontSize = size;
        }

        if (useSpacing)
        {
            int spacing = defaultSpacing;
            for (int i = 0; i < otherSpacing.Count; i++)
            {
                if (otherSpacing[i].lan == lan)
                {
                    spacing = otherSpacing[i].size;
                }
            }

            text.characterSpacing = spacing;
        }

        // DEFAULT leaves font and material untouched, and a null asset from the manager also skips
        // every font change.
        if (fontType != FontType.DEFAULT)
        {
            TMP_FontAsset fontAsset = LanguageManager.Instance.GetFontAsset(fontType, lan);
            if (fontAsset != null)
            {
                text.font = fontAsset;

                if (ARManager.Instance.IsOnAR)
                {
                    bool useOutline = false;

                    if (outline == OutlineOverride.None)
                    {
                        // A channel sum above 2.8 means near white; e.g. r=g=b=0.95 sums to 2.85
                        // and gets the outline. Any override other than None or Show turns it off.
                        float v = text.color.r + text.color.g + text.color.b;
                        if (v > 2.8f)
                        {
                            useOutline = true;
                        }
                        else
                        {
                            useOutline = false;
                        }
                    }
                    else if (outline == OutlineOverride.Show)
                    {
                        useOutline = true;
                    }
                    else
                    {
                        useOutline = false;
                    }

                    if (useOutline)
                    {
                        Material outlineMaterial = LanguageManager.Instance.GetOutlineFontMaterial(fontType, lan);
                        text.fontSharedMaterial = outlineMaterial;
                    }
                    else
                    {
                        text.fontSharedMaterial = fontAsset.material;
                    }
                }
                else
                {
                    text.fontSharedMaterial = fontAsset.material;
                }

                text.UpdateFontAsset();
            }
        }
    }

    /// <summary>
    /// Replaces the text only when str is not empty.
    /// </summary>
    private void SetTextMeshPro(TextMeshProUGUI text, string str, int size)
    {
        if (!string.IsNullOrEmpty(str))
        {
            text.text = str;
        }

        if (size > 0)
        {
        }
    }
}
