/*
 * Drives one theme button of the stage list. Init fills the button's name text, gradient colours
 * and purchase flag from a StageSet, and sends its tap to SelectPuzzleUI.OnClickedThemeButton with
 * this item. The remaining methods play named clips on two Animation components: one for the item
 * itself and one for the button effect.
 */
using UnityEngine;
using UnityEngine.UI;
using UiEffect;
using TMPro;

// One theme of the stage list: its name and colours; a tap opens its stages below it.
[RequireComponent(typeof(RectTransform))]
public class ThemeItem : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI nameText;
    public GradientColor Back;
    public Animation anim;
    public Animation effectAnim;

    private bool hasSet;

    public bool HasSet
    {
        get { return hasSet; }
    }

    public void Init(bool isChallenge, StageSet set)
    {
        gameObject.name = set.shownName;
        hasSet = StageManager.Instance.IsThemePurchasedOrFree(set.shownName);

        nameText.text = LanguageManager.Instance.GetText(set.languageKey);

        // Back is optional; without it, only the name text is set.
        if (Back)
        {
            Back.colorLeft = set.ThemeUILeftColor;
            Back.colorRight = set.ThemeUIRightColor;
        }

        // Clearing the listeners first stops a repeated Init from adding a second OnClicked, which
        // would report the tap twice.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnClicked);
    }

    private void OnClicked()
    {
        MainUI.Instance.SelectPuzzleUI.OnClickedThemeButton(this);
    }

    public void ShowAnim()
    {
        anim.Play("Theme_Show");
    }

    public void HideAnim()
    {
        anim.Play("Theme_Hide");
    }

    public void OpenAnim()
    {
        anim.Play("Theme_Open");
    }

    public void CloseAnim()
    {
        anim.Play("Theme_Close");
    }

    public void CloseImmediatly()
    {
        // Setting the clip time to its length before Play and Sample poses the item at the close
        // clip's last frame at once. Stop then halts the clip without running it over time.
        anim["Theme_Close"].time = anim["Theme_Close"].length;
        anim.Play("Theme_Close");
        anim.Sample();
        anim.Stop();
    }

    public void PlayShineAnim()
    {
        effectAnim.Play("ButtonEffect_Shine");
    }

    public void PlayClickAnim()
    {
        effectAnim.Play("ButtonEffect_Click");
    }

    public void ClearEffect()
    {
        effectAnim.Play("ButtonEffect_Hide");
    }
}
