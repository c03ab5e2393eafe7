/*
 * Runs the in-game store panel, which sells hint and undo packs and unlimited passes and grants
 * hints or undos for watching a rewarded ad. ShowAnim and HideAnim set isShow right away. The
 * actual deactivation waits in a coroutine until the hide clip finishes. Every button handler
 * first plays the OK sound and hides the panel, then acts. Pack buttons skip buying when that item
 * is already free. Purchase and ad callbacks refresh the matching hint or undo button in MainUI's
 * GameUI.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class IngameStoreUI : MonoBehaviour
{
    public Animation anim;
    public GameObject AdItemObj;

    bool isAnim = false;
    public bool IsAnim
    {
        get
        {
            return isAnim;
        }
    }

    /// <summary>
    /// This is the logical visibility, not the animation state. It flips as soon as ShowAnim or
    /// HideAnim is called, before any clip finishes.
    /// </summary>
    bool isShow = false;
    public bool IsShow
    {
        get
        {
            return isShow;
        }
    }

    /// <summary>
    /// Returns early if already shown, so repeated calls never restart the show clip.
    /// </summary>
    public void ShowAnim()
    {
        if (IsShow)
        {
            return;
        }

        // The ad item is offered only while ads have not been removed.
        if(GameIAPManager.IsAdFree == true)
        {
            AdItemObj.SetActive(false);
        }
        else
        {
            AdItemObj.SetActive(true);
        }

        // This is set before activating so that a hide coroutine still waiting on its clip sees
        // IsShow as true and leaves the object active.
        isShow = true;
        gameObject.SetActive(true);

        anim.Play("HintStore_Show");
    }


    public void HideAnim()
    {
        if (IsShow == false)
        {
            return;
        }

        // This is cleared before the coroutine starts, so a ShowAnim call during the hide clip is
        // accepted and can cancel the deactivation.
        isShow = false;

        StartCoroutine(HideAnimEnum());
    }

    private IEnumerator HideAnimEnum()
    {
        anim.Play("HintStore_Hide");

        // Polls once per frame. Playing another clip on anim (such as the show clip) stops this
        // one and also ends the wait.
        while (anim.IsPlaying("HintStore_Hide"))
        {
            yield return null;
        }

        // Checked again because the panel may have been reopened while the hide clip played.
        // Deactivating then would hide a panel that is meant to be visible.
        if (IsShow == false)
        {
            this.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Hides the panel even when hints are already free. Otherwise it buys the 10-hint pack,
    /// refreshing the hint button through the first callback and passing ShowPurchaseFailPopup as
    /// the second.
    /// </summary>
    public void OnClickedHint10Button()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        if (GameIAPManager.IsHintFree == true)
        {
            return;
        }

        GameIAPManager.BuyItemConsumable(GameIAPManager.HINT_10_ITEM_ID,
            delegate ()
            {
                MainUI.Instance.GameUI.UpdateHintButton();
            }, GameIAPManager.ShowPurchaseFailPopup);
    }

    /// <summary>
    /// Same flow as the 10-hint button, with the 50-hint item id.
    /// </summary>
    public void OnClickedHint50Button()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        if (GameIAPManager.IsHintFree == true)
        {
            return;
        }

        GameIAPManager.BuyItemConsumable(GameIAPManager.HINT_50_ITEM_ID,
             delegate ()
             {
                 MainUI.Instance.GameUI.UpdateHintButton();
             }, GameIAPManager.ShowPurchaseFailPopup);
    }

    /// <summary>
    /// Same flow as the 10-hint button, with the 100-hint item id.
    /// </summary>
    public void OnClickedHint100Button()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        if (GameIAPManager.IsHintFree == true)
        {
            return;
        }

        GameIAPManager.BuyItemConsumable(GameIAPManager.HINT_100_ITEM_ID,
            delegate ()
            {
                MainUI.Instance.GameUI.UpdateHintButton();
            }, GameIAPManager.ShowPurchaseFailPopup);
    }

    /// <summary>
    /// Undo packs follow the hint pattern, but they check IsUndoFree and refresh the undo button.
    /// </summary>
    public void OnClickedUndo20Button()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        if (GameIAPManager.IsUndoFree == true)
        {
            return;
        }

        GameIAPManager.BuyItemConsumable(GameIAPManager.UNDO_20_ITEM_ID,
            delegate ()
            {
                MainUI.Instance.GameUI.UpdateUndoButton();
            }, GameIAPManager.ShowPurchaseFailPopup);
    }

    public void OnClickedUndo100Button()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        if (GameIAPManager.IsUndoFree == true)
        {
            return;
        }

        GameIAPManager.BuyItemConsumable(GameIAPManager.UNDO_100_ITEM_ID,
            delegate ()
            {
                MainUI.Instance.GameUI.UpdateUndoButton();
            }, GameIAPManager.ShowPurchaseFailPopup);
    }

    public void OnClickedUndo200Button()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        if (GameIAPManager.IsUndoFree == true)
        {
            return;
        }

        GameIAPManager.BuyItemConsumable(GameIAPManager.UNDO_200_ITEM_ID,
             delegate ()
             {
                 MainUI.Instance.GameUI.UpdateUndoButton();
             }, GameIAPManager.ShowPurchaseFailPopup);
    }


    /// <summary>
    /// If hints are already unlimited, it only refreshes the hint button so the UI shows that
    /// state. Otherwise it calls BuyHintFree with the same refresh and failure callbacks.
    /// </summary>
    public void OnClickedHintInfButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        if (GameIAPManager.IsHintFree == true)
        {
            MainUI.Instance.GameUI.UpdateHintButton();
            return;
        }

        GameIAPManager.BuyHintFree(
             delegate ()
             {
                 MainUI.Instance.GameUI.UpdateHintButton();
             }, GameIAPManager.ShowPurchaseFailPopup);
    }

    /// <summary>
    /// Undo counterpart of the unlimited-hint button, using IsUndoFree and BuyUndoFree.
    /// </summary>
    public void OnClickedUndoInfButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        if (GameIAPManager.IsUndoFree == true)
        {
            MainUI.Instance.GameUI.UpdateUndoButton();
            return;
        }

        GameIAPManager.BuyUndoFree(
             delegate ()
             {
                 MainUI.Instance.GameUI.UpdateUndoButton();
             }, GameIAPManager.ShowPurchaseFailPopup);
    }

    /// <summary>
    /// Unlike the purchase buttons, this does not check IsHintFree. It passes AddHintCount to
    /// ShowAdVideo as the callback.
    /// </summary>
    public void OnClickedHintAdbutton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        GameAdManager.Instance.ShowAdVideo("HINT", "HINT", "free_hint", string.Empty, "hint_free", AddHintCount, false);
    }

    /// <summary>
    /// Adds RushHourHelper.AdHintCount to the stored hint count, then redraws the hint button to
    /// show the new total.
    /// </summary>
    void AddHintCount()
    {
        UserData.Instance.AddHintCount(RushHourHelper.AdHintCount);
        MainUI.Instance.GameUI.UpdateHintButton();
    }

    public void OnClickedUndoAdButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        HideAnim();

        // Passes AddUndoCount as the ShowAdVideo callback, mirroring the hint ad button.
        GameAdManager.Instance.ShowAdVideo("UNDO", "UNDO", "free_undo", string.Empty, "undo_free", AddUndoCount, false);
    }

    /// <summary>
    /// Adds RushHourHelper.AdUndoCount to the stored undo count and redraws the undo button.
    /// </summary>
    void AddUndoCount()
    {
        UserData.Instance.AddUndoCount(RushHourHelper.AdUndoCount);
        MainUI.Instance.GameUI.UpdateUndoButton();
    }
}
