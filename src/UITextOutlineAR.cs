/*
 * Sets the sibling TextMeshPro material: the assigned outline material while AR is on, the font's
 * own material otherwise. Start registers it and applies this once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class UITextOutlineAR : MonoBehaviour
{
    public Material outlineMaterial;

    private void Start()
    {
        LanguageManager.Instance.RegisterText(this);
        SetOutline();
    }

    public void SetOutline()
    {
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();

        if (ARManager.Instance.IsOnAR)
        {
            if (outlineMaterial != null)
            {
                text.fontSharedMaterial = outlineMaterial;
            }
        }
        else
        {
            text.fontSharedMaterial = text.font.material;
        }
    }
}
