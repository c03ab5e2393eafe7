/*
 * Buy button for a single theme. Init tints two gradient layers from the StageSet's left and right
 * UI colors, builds a localized description containing the theme's name, and sets the price text.
 * Show and hide follow the same flag-and-coroutine pattern as the other buy panels, so
 * deactivation waits for the hide clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UiEffect;
using TMPro;

public class BuyThemeButtonUI : BaseUI
{
    public Animation anim;
    public GradientColor Back;
    public GradientColor Front;
    public TextMeshProUGUI DescRext;
    public TextMeshProUGUI priceText;

    bool isShow;

    public void Init(StageSet stageSet)
    {
        var color = stageSet.ThemeUILeftColor;
        var color2 = stageSet.ThemeUIRightColor;

        // Back mixes each theme color with black and Front mixes it with white, both passing
        // weights 0.8 and 0.2 to MixColor. Each layer is optional and is skipped if it is
        // unassigned.
        if(Back)
        {
            Back.colorLeft = RushHourHelper.MixColor(color,Color.black,0.8f,0.2f);
            Back.colorRight = RushHourHelper.MixColor(color2,Color.black, 0.8f, 0.2f);
        }

        if(Front)
        {
            Front.colorLeft = RushHourHelper.MixColor(color, Color.white, 0.8f, 0.2f);
            Front.colorRight = RushHourHelper.MixColor(color2, Color.white, 0.8f, 0.2f);
        }

        // The "BUY_THEME" text is used as a format string, and the theme's localized name fills
        // its {0} slot.
        DescRext.text = string.Format(LanguageManager.Instance.GetText("BUY_THEME"), LanguageManager.Instance.GetText(stageSet.languageKey));
        priceText.text = "$0.99";
    }


    public override bool IsShow
    {
        get
        {
            return isShow;
        }
    }

    public override void ShowAnim()
    {
        if (isShow)
            return;

        gameObject.SetActive(true);
        if (anim)
        {
            anim.Play("BuyTheme_Show");
        }

        isShow = true;
    }

    public override void HideAnim()
    {
        if (!isShow)
            return;
        isShow = false;

        if (anim)
        {
            StartCoroutine(HideAnimEnum());
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    IEnumerator HideAnimEnum()
    {
        anim.Play("BuyTheme_Hide");
        while (anim.IsPlaying("BuyTheme_Hide"))
            yield return null;

        // A ShowAnim during the hide clip sets isShow again, so the object is not deactivated.
        if (isShow)
            yield break;
        gameObject.SetActive(false);
    }
}
