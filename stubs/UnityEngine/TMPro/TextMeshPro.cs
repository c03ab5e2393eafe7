// Part of the plain Unity engine stand-in for this project's host: the TMPro text types.
// It renders nothing; a text keeps its string, font and sizes.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public float characterSpacing { get; set; }

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }

        public void SetText(string text) { this.text = text; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        public void UpdateFontAsset() { }
    }
}
