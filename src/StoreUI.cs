/*
 * Shows and hides the shop panel with its Animation component, and hands the restore button to
 * GameIAPManager.RestorePurchase, with MainUI's ad-free theme refresh as the success callback and
 * the purchase-fail popup as the failure callback. isShow flips as soon as a show or hide starts,
 * while isAnim stays true for the coroutine's whole run, so any show or hide call that arrives
 * mid-animation is dropped. The panel is activated before its show clip plays and deactivated only
 * after its hide clip ends.
 */
using System.Collections;
using UnityEngine;

// The shop screen opened by the Shop button; its buy buttons call MainUI's purchase handlers.
public class StoreUI : BaseUI
{
    public Animation anim;

    private bool isShow;
    private bool isAnim;

    public override bool IsShow
    {
        get { return isShow; }
    }

    public bool IsAnim
    {
        get { return isAnim; }
    }

    // The restore button, wired in the editor like the buy buttons.
    public void OnClickedRestoreButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        GameIAPManager.RestorePurchase(MainUI.Instance.InitAllThemeButtonForAdFree, GameIAPManager.ShowPurchaseFailPopup);
    }

    public override void ShowAnim()
    {
        if (isAnim)
        {
            return;
        }

        if (!IsShow)
        {
            gameObject.SetActive(true);
            StartCoroutine(ShowAnimEnum());
            isShow = true;
        }
    }

    public override void HideAnim()
    {
        if (isAnim)
        {
            return;
        }

        if (IsShow)
        {
            StartCoroutine(HideAnimEnum());
            isShow = false;
        }
    }

    private IEnumerator ShowAnimEnum()
    {
        isAnim = true;

        anim.Play("Store_Show");
        // The show lock is released by a fixed 0.4 s wait, not by the clip's playing state.
        yield return new WaitForSeconds(0.4f);

        isAnim = false;
    }

    private IEnumerator HideAnimEnum()
    {
        isAnim = true;

        anim.Play("Store_Hide");
        while (anim.isPlaying)
        {
            yield return null;
        }

        // Deactivation comes only after the loop above, so the hide clip can play to its end while
        // the object is still active.
        gameObject.SetActive(false);
        isAnim = false;
    }
}
