/*
 * Buy-all-themes panel. Init fills the description and the price. Show and hide use the same clips
 * and the same deferred deactivation as the other buy panels, with visibility tracked in isShow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuyAllThemeButtonUI : BaseUI
{
    public Animation anim;
    public TextMeshProUGUI priceText;
    public GameObject AdIcon;
    public TextMeshProUGUI DescText;

    bool isShow;

    public void Init()
    {
        SetText();
        priceText.text = "$2.99";
    }

    /// <summary>
    /// SetText can be called again when the ad-free status changes. If ad-free, it hides the ad
    /// icon and uses the "BUY_ALL_THEME" key; otherwise it shows the icon and uses the
    /// "BUY_ALL_THEME_NO_ADS" key.
    /// </summary>
    public void SetText()
    {
        if(GameIAPManager.IsAdFree)
        {
            AdIcon.SetActive(false);
            DescText.text = LanguageManager.Instance.GetText("BUY_ALL_THEME");
        }
        else
        {
            AdIcon.SetActive(true);
            DescText.text = LanguageManager.Instance.GetText("BUY_ALL_THEME_NO_ADS");
        }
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

        // If ShowAnim ran while the hide clip was playing, isShow is true again, so the object
        // stays active.
        if (isShow)
            yield break;
        gameObject.SetActive(false);
    }
}
