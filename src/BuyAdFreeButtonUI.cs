/*
 * Shows a buy panel with a fixed price text and plays the "BuyTheme_Show" and "BuyTheme_Hide"
 * clips. Visibility is tracked in isShow, not in the active state. Hiding deactivates the object
 * only after the hide clip finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuyAdFreeButtonUI : BaseUI
{
    public Animation anim;
    public TextMeshProUGUI priceText;
    bool isShow;

    public void Init()
    {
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
        // The flag is cleared before the coroutine starts. If ShowAnim runs during the hide clip,
        // it sets the flag back to true, and the coroutine's final check then leaves the object
        // active.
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

        if (isShow)
            yield break;
        gameObject.SetActive(false);
    }
}
