/*
 * Runs the gift box popup. While in the box state, Update redraws the fill and the remaining time
 * of the timed reward box every frame. When the box is full, a tap opens it, draws a reward, adds
 * its hint and undo counts to UserData and switches to the reward state. After the reveal, the
 * player is offered a second draw through a rewarded ad, or free of charge when IsAdFree is set,
 * and that draw runs OpenBoxMore. The isAnim flag blocks the back, ad and open taps while a
 * coroutine is animating, and the state decides which exit clip plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GiftUI : MonoBehaviour {
    private static readonly string ShowAnimName = "GiftPopup_Show";
    private static readonly string HideAnimName = "GiftPopup_Hide";
    private static readonly string Hide2AnimName = "GiftPopup_Hide2";
    private static readonly string Change1AnimName = "GiftPopup_Change";
    private static readonly string Change2AnimName = "GiftPopup_Change2";
    private static readonly string Change3AnimName = "GiftPopup_Change3";
    private static readonly string ButtonShowAnimName = "Button_Show";
    private static readonly string ButtonHideAnimName = "Button_Hide";
    private static readonly string ButtonAddedAnimName = "Button_Added";

    /// <summary>
    /// box shows the charging box and keeps Update redrawing it; reward shows the opened items and
    /// selects the second exit clip.
    /// </summary>
    enum State { box, reward }

    public Animation anim;

    public GameObject HintObj, UndoObj, CenterObj;
    public GameObject CenterHintIcon, CenterUndoIcon;
    public TextMeshProUGUI HintCountText, UndoCountText, CenterCountText;

    public GameObject AdHintObj, AdUndoObj, AdCenterObj;
    public GameObject AdCenterHintIcon, AdCenterUndoIcon;
    public TextMeshProUGUI AdHintCountText, AdUndoCountText, AdCenterCountText;

    public GameObject GiftGrey;
    public Image GiftWhite;
    public Animation GiftYellow;

    public TextMeshProUGUI BoxDescText;

    public ButtonUI RewardOKButton, RewardAdButton, RewardMoreFreeButton;

    /// <summary>
    /// True once the remaining box time reaches zero. It decides whether a box tap opens the box or
    /// closes the popup, and it is sent with the click analytics.
    /// </summary>
    private bool isFull = false;

    private bool isAnim = false;
    private bool isShow = false;
    private State state = State.box;

    public bool IsShow => isShow;
    public bool IsAnim => isAnim;

    private void Start() {
        RewardOKButton.SetDel(OnClickedRewardOKButton);
        RewardAdButton.SetDel(OnClickedRewardAdButton);
        RewardMoreFreeButton.SetDel(OnClickedRewardMoreFreeButton);
    }

    #region ShowAnim

    /// <summary>
    /// Redraws the box at once and returns to the box state; after an opening the state stays
    /// reward until this is called again.
    /// </summary>
    public void InitBox() {
        UpdateBox();
        state = State.box;
    }

    /// <summary>
    /// With a 4 hour period and 1 hour remaining, the white fill is 0.75. The text uses the Hours,
    /// Minutes and Seconds components, so 1 hour 5 minutes 9 seconds reads 1:05:09 and whole days
    /// are not shown.
    /// </summary>
    private void UpdateBox() {
        // 시간 얼마나 남았는지 체크
        TimeSpan remainTS = UserData.Instance.RewardBox.RemainRewardTime;
        TimeSpan periodTS = RewardBox.RewardPeriod;

        // Zero or negative remaining time counts as full.
        if (remainTS <= TimeSpan.Zero) {

            // 다 찬 상태임!
            GiftGrey.gameObject.SetActive(false);
            GiftWhite.gameObject.SetActive(false);
            GiftYellow.gameObject.SetActive(true);
            GiftYellow.Play();

            BoxDescText.text = LanguageManager.Instance.GetText("PRESENT_POPUP_DESC");
            isFull = true;
        } else {
            float ratio = 1f - (float)(remainTS.TotalSeconds / periodTS.TotalSeconds);

            GiftGrey.gameObject.SetActive(true);
            GiftWhite.gameObject.SetActive(true);
            GiftWhite.fillAmount = ratio;
            GiftYellow.gameObject.SetActive(false);

            int hour = remainTS.Hours;
            int minute = remainTS.Minutes;
            int second = remainTS.Seconds;
            BoxDescText.text = $"{hour:0}:{minute:00}:{second:00}";
            isFull = false;
        }
    }

    private void Update() {
        if (state == State.box) {
            UpdateBox();
        }
    }

    /// <summary>
    /// Chooses the layout by which counts are positive. Both positive shows the two side slots; one
    /// positive shows the centered slot with that item's icon; neither hides both side slots and
    /// leaves the centered slot as it was. It also moves to the reward state so Update stops
    /// redrawing the box.
    /// </summary>
    public void InitGift(int hintCount, int undoCount) {
        if (hintCount > 0 && undoCount > 0) {
            HintCountText.text = hintCount.ToString();
            UndoCountText.text = undoCount.ToString();
            HintObj.gameObject.SetActive(true);
            UndoObj.gameObject.SetActive(true);
            CenterObj.gameObject.SetActive(false);

        } else if (hintCount > 0 && undoCount <= 0) {
            HintCountText.text = hintCount.ToString();
            HintObj.gameObject.SetActive(false);
            UndoObj.gameObject.SetActive(false);
            CenterObj.gameObject.SetActive(true);
            CenterHintIcon.gameObject.SetActive(true);
            CenterUndoIcon.gameObject.SetActive(false);
            CenterCountText.text = hintCount.ToString();
        } else if (undoCount > 0 && hintCount <= 0) {
            UndoCountText.text = undoCount.ToString();
            HintObj.gameObject.SetActive(false);
            UndoObj.gameObject.SetActive(false);
            CenterObj.gameObject.SetActive(true);
            CenterHintIcon.gameObject.SetActive(false);
            CenterUndoIcon.gameObject.SetActive(true);
            CenterCountText.text = undoCount.ToString();
        } else {
            HintObj.gameObject.SetActive(false);
            UndoObj.gameObject.SetActive(false);
        }
        state = State.reward;
    }

    /// <summary>
    /// Uses the same layout rules for the second-draw panel and leaves the state unchanged.
    /// </summary>
    public void InitGiftAd(int hintCount, int undoCount) {

        if (hintCount > 0 && undoCount > 0) {
            AdHintCountText.text = hintCount.ToString();
            AdUndoCountText.text = undoCount.ToString();

            AdHintObj.gameObject.SetActive(true);
            AdUndoObj.gameObject.SetActive(true);
            AdCenterObj.gameObject.SetActive(false);
        } else if (hintCount > 0 && undoCount <= 0) {
            AdHintCountText.text = hintCount.ToString();
            AdHintObj.gameObject.SetActive(false);
            AdUndoObj.gameObject.SetActive(false);
            AdCenterObj.gameObject.SetActive(true);
            AdCenterHintIcon.gameObject.SetActive(true);
            AdCenterUndoIcon.gameObject.SetActive(false);
            AdCenterCountText.text = hintCount.ToString();
        } else if (undoCount > 0 && hintCount <= 0) {
            AdUndoCountText.text = undoCount.ToString();
            AdHintObj.gameObject.SetActive(false);
            AdUndoObj.gameObject.SetActive(false);
            AdCenterObj.gameObject.SetActive(true);
            AdCenterHintIcon.gameObject.SetActive(false);
            AdCenterUndoIcon.gameObject.SetActive(true);
            AdCenterCountText.text = undoCount.ToString();
        } else {
            AdHintObj.gameObject.SetActive(false);
            AdUndoObj.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Poses the popup at the first frame of the change clip before the show clip plays, so it
    /// opens as the closed box even after an earlier reveal.
    /// </summary>
    public void ShowPopup() {
        if (IsShow) return;
        isShow = true;

        gameObject.SetActive(true);
        anim[Change1AnimName].time = 0;
        anim.Play(Change1AnimName);
        anim.Sample();
        anim.Stop();
        anim.Play(ShowAnimName);

        // 파이어베이스 이벤트
        AnalyticsManager.Instance.GiftClickEvent(isFull);
    }

    #endregion

    #region HideAnim
    /// <summary>
    /// Clears isShow at once so repeated calls are ignored, then plays the box or reward exit clip
    /// according to state.
    /// </summary>
    public void HidePopup() {
        if (!IsShow) return;
        isShow = false;

        if (state == State.box) {
            StartCoroutine(HidePopupEnum());
        } else if (state == State.reward) {
            StartCoroutine(HidePopup2Enum());
        }

        //파이어베이스 이벤트(당도 : 전체)
        AnalyticsManager.Instance.ScreenEvent("stage_top", MainUI.Instance.Game.StageInfo.analyticsKey, string.Empty);
    }

    /// <summary>
    /// Keeps isAnim set for the length of the exit clip and deactivates the popup when the clip
    /// ends.
    /// </summary>
    private IEnumerator HidePopupEnum() {
        isAnim = true;

        anim.Play(HideAnimName);
        while (anim.IsPlaying(HideAnimName)) {
            yield return null;
        }
        gameObject.SetActive(false);
        isAnim = false;
    }

    /// <summary>
    /// Same as HidePopupEnum, but with the reward exit clip.
    /// </summary>
    private IEnumerator HidePopup2Enum() {
        isAnim = true;

        anim.Play(Hide2AnimName);
        while (anim.IsPlaying(Hide2AnimName)) {
            yield return null;
        }
        gameObject.SetActive(false);
        isAnim = false;
    }
    #endregion

    #region Button Function
    /// <summary>
    /// A full box opens; otherwise the tap only closes the popup.
    /// </summary>
    public void OnClickedBoxButton() {
        if (isFull) {
            AudioManager.Instance.PlayButtonSound(ButtonSound.OK);
            OpenBox();
        } else {
            AudioManager.Instance.PlayButtonSound(ButtonSound.Cancel);
            HidePopup();
        }
    }

    public void OnClickedBackButton() {
        if (isAnim) return;
        AudioManager.Instance.PlayButtonSound(ButtonSound.Cancel);
        HidePopup();
    }

    public void OnClickedRewardOKButton() {
        HidePopup();
    }
    /// <summary>
    /// Ignored during animations; OpenBoxMore is passed to the ad manager as the callback for the
    /// second draw.
    /// </summary>
    public void OnClickedRewardAdButton() {
        if (isAnim) return;

        //파이어베이스 이벤트
        AnalyticsManager.Instance.GiftMoreEvent();

        GameAdManager.Instance.ShowAdVideo("GIFT_MORE", "GIFT", "double_gift", string.Empty, string.Empty, OpenBoxMore, true);
    }
    /// <summary>
    /// Used when IsAdFree is set: the second draw runs at once, with no ad.
    /// </summary>
    public void OnClickedRewardMoreFreeButton() {
        //파이어베이스 이벤트
        AnalyticsManager.Instance.GiftMoreEvent();

        OpenBoxMore();
    }

    #endregion

    /// <summary>
    /// Ignored while a reveal or exit animation is running.
    /// </summary>
    public void OpenBox() {
        if (isAnim) return;
        StartCoroutine(OpenBoxEnum());
    }

    private IEnumerator OpenBoxEnum() {
        var box = UserData.Instance.RewardBox;

        // If the box does not open, the coroutine ends before isAnim is set, so the popup stays
        // interactive.
        if (!box.OpenReward()) yield break;

        isAnim = true;
        int hint = 0, undo = 0;

        // Rewards in the pick are summed by type, and any type other than HINT or UNDO adds
        // nothing. Hint entries of 1 and 1 plus an undo entry of 2 give hint 2 and undo 2.
        var reward = box.PickReward();
        for (int i = 0; i < reward.rewards.Count; i++) {
            var r = reward.rewards[i];

            if (r.type == RewardType.HINT) {
                hint += r.count;
            } else if (r.type == RewardType.UNDO) {
                undo += r.count;
            }
        }

        //파이어베이스 이벤트(당도 : 전체)
        var strBuilder = new System.Text.StringBuilder();

        // Only positive totals are granted and named in the analytics label, so hint 2 and undo 1
        // give "hint2undo1".
        if (hint > 0) {
            UserData.Instance.AddHintCount(hint);
            strBuilder.Append("hint");
            strBuilder.Append(hint.ToString());
        }
        if (undo > 0) {
            UserData.Instance.AddUndoCount(undo);
            strBuilder.Append("undo");
            strBuilder.Append(undo.ToString());
        }

        AnalyticsManager.Instance.GiftOpenEvent(false, hint, undo, strBuilder.ToString());

        // The reward panel is filled before the change clip, so it is ready when it is revealed.
        InitGift(hint, undo);

        GiftYellow.Stop();
        anim.Play(Change1AnimName);
        while (anim.isPlaying) {
            yield return null;
        }

        // 광고 제거 상태에 따라 처리 다름.
        if (GameIAPManager.IsAdFree) {
            // Players with IsAdFree set get only the free more button; others get OK plus the ad
            // button. The buttons are activated but hidden at once so they can animate in after
            // the second clip.
            RewardOKButton.gameObject.SetActive(false);
            RewardAdButton.gameObject.SetActive(false);
            RewardMoreFreeButton.gameObject.SetActive(true);
            RewardMoreFreeButton.HideImmediatly();
        } else {
            RewardOKButton.gameObject.SetActive(true);
            RewardAdButton.gameObject.SetActive(true);
            RewardMoreFreeButton.gameObject.SetActive(false);
            RewardOKButton.HideImmediatly();
            RewardAdButton.HideImmediatly();
        }
        

        anim.Play(Change2AnimName);

        AudioManager.Instance.PlayGameClear();

        while (anim.isPlaying) {
            yield return null;
        }

        // 광고 제거 상태에 따라 처리 다름.
        if (GameIAPManager.IsAdFree) {
            RewardMoreFreeButton.ShowAnim();
        } else {
            // The OK and ad buttons appear 0.1 seconds apart.
            RewardOKButton.ShowAnim();
            yield return new WaitForSeconds(0.1f);
            RewardAdButton.ShowAnim();
        }

        // Taps are accepted again only after the buttons have started to show.
        isAnim = false;
    }

    public void OpenBoxMore() {
        StartCoroutine(OpenBoxMoreEnum());
    }

    /// <summary>
    /// Draws another reward directly, without calling OpenReward. It hides the current buttons,
    /// grants and logs the items with the extra-draw flag, plays the third change clip and then
    /// offers only the OK button.
    /// </summary>
    private IEnumerator OpenBoxMoreEnum() {
        var box = UserData.Instance.RewardBox;

        isAnim = true;

        if (GameIAPManager.IsAdFree) {
            RewardMoreFreeButton.HideImmediatly();
        } else {
            RewardOKButton.HideImmediatly();
            RewardAdButton.HideImmediatly();
        }

        int hint = 0, undo = 0;

        var reward = box.PickReward();
        for (int i = 0; i < reward.rewards.Count; i++) {
            var r = reward.rewards[i];

            if (r.type == RewardType.HINT) {
                hint += r.count;
            } else if (r.type == RewardType.UNDO) {
                undo += r.count;
            }
        }
        var strBuilder = new System.Text.StringBuilder();

        if (hint > 0) {
            UserData.Instance.AddHintCount(hint);
            strBuilder.Append("hint");
            strBuilder.Append(hint.ToString());
        }
        if (undo > 0) {
            UserData.Instance.AddUndoCount(undo);
            strBuilder.Append("undo");
            strBuilder.Append(undo.ToString());
        }

        AnalyticsManager.Instance.GiftOpenEvent(true, hint, undo, strBuilder.ToString());

        InitGiftAd(hint, undo);

        anim.Play(Change3AnimName);

        AudioManager.Instance.PlayGameClear();

        while (anim.isPlaying) {
            yield return null;
        }

        // The OK button closes the popup through HidePopup, which plays the reward exit clip.
        RewardOKButton.gameObject.SetActive(true);

        RewardOKButton.ShowAnim();

        isAnim = false;
    }
}
