using UnityEngine;
using TMPro;

// A busy overlay with a line of text, over the screen while the game waits (hint search, GIF).
public class IndicatorUI : MonoBehaviour
{
    public TextMeshProUGUI descText;

    public void ShowUI()
    {
        gameObject.SetActive(true);
    }

    public void HideUI()
    {
        gameObject.SetActive(false);
    }

    public void SetDesc(string desc)
    {
        descText.text = desc;
    }
}
