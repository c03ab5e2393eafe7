/*
 * Shows a countdown button for a timed reward. Every frame it reads the remaining time and either
 * fills a white gift image by the elapsed fraction under an h:mm:ss label or, once the time is up,
 * switches to the yellow gift, a localized claim label and a notice icon. Show and hide play clips
 * on the button, and the Immediatly variants jump straight to a clip's last frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PresentButtonUI : MonoBehaviour {
    public Animation buttonAnim;
    public Animation effectAnim;

    public GameObject GiftGrey;
    public Image GiftWhite;
    public GameObject GiftYellow;
    public TextMeshProUGUI TimeText;
    public GameObject noticeIcon;

    private bool isShow;
    private bool isGet;

    private static readonly string ButtonShowAnimName = "Button_Show";
    private static readonly string ButtonHideAnimName = "Button_Hide";
    private static readonly string ClickMeAnimName = "GiftButton_ClickMe";

    public bool IsShow {
        get {
            return isShow;
        }
    }

    public void Init() {
    }

    private void Start() {
        LanguageManager.Instance.LanguageChangeEvent += ChangeLanguage;
    }

    private void OnDestroy() {
        LanguageManager.Instance.LanguageChangeEvent -= ChangeLanguage;
    }

    /// <summary>
    /// Clearing isGet makes the next Update redo the ready-state setup, so the claim label is
    /// fetched again in the new language.
    /// </summary>
    private void ChangeLanguage() {
        isGet = false;
    }

    public void Update() {
        TimeSpan allPeriod = RewardBox.RewardPeriod;
        TimeSpan remainPeriod = UserData.Instance.RewardBox.RemainRewardTime;
        if(remainPeriod <= TimeSpan.Zero) {
            // isGet limits the ready-state setup, including the text lookup, to one run until the
            // timer restarts or the language changes.
            if(isGet) {
                return;
            }

            isGet = true;

            GiftGrey.gameObject.SetActive(false);
            GiftWhite.gameObject.SetActive(false);
            GiftYellow.gameObject.SetActive(true);

            TimeText.text = LanguageManager.Instance.GetText("PRESENT_BUTTON_GET");
            noticeIcon.SetActive(true);
        }
        else {
            isGet = false;

            // Elapsed fraction of the full period: with a 4 h period and 1 h left, t is 1 - 0.25 =
            // 0.75, filling three quarters of the image.
            float t = 1f - (float)(remainPeriod.TotalSeconds / allPeriod.TotalSeconds);

            GiftGrey.gameObject.SetActive(true);
            GiftWhite.gameObject.SetActive(true);

            GiftWhite.fillAmount = t;
            GiftYellow.gameObject.SetActive(false);
            noticeIcon.SetActive(false);

            int h = remainPeriod.Hours;
            int m = remainPeriod.Minutes;
            int s = remainPeriod.Seconds;

            // Only the Hours, Minutes and Seconds components are shown; 1 h 5 min 9 s prints as
            // 1:05:09.
            TimeText.text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
        }
    }

    public void ShowAnim() {
        if(IsShow) {
            return;
        }

        isShow = true;
        buttonAnim.Play(ButtonShowAnimName);
    }

    public void HideAnim() {
        if(!IsShow) {
            return;
        }

        isShow = false;
        buttonAnim.Play(ButtonHideAnimName);
    }

    public void ShowImmediatly() {
        isShow = true;
        // Setting the time to the clip length, then playing, sampling and stopping, applies the
        // clip's final frame at once without animating.
        buttonAnim[ButtonShowAnimName].time = buttonAnim[ButtonShowAnimName].length;
        buttonAnim.Play(ButtonShowAnimName);
        buttonAnim.Sample();
        buttonAnim.Stop();
    }

    public void HideImmediatly() {
        isShow = false;
        buttonAnim[ButtonHideAnimName].time = buttonAnim[ButtonHideAnimName].length;
        buttonAnim.Play(ButtonHideAnimName);
        buttonAnim.Sample();
        buttonAnim.Stop();
    }

    public void OnButtonClicked() {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);
        MainUI.Instance.ShowGift();
    }
}
