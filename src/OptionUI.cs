/*
 * Drives an options panel: its show and hide sequences stagger a list of item animations over 0.3
 * seconds and pair them with a clip on the panel's own Animation, and a second pair of coroutines
 * hands the screen over to the language panel and back. The three toggles are bound to the audio
 * and push-notification settings the first time the panel shows. isShow tracks the logical state
 * and flips as soon as a sequence starts, while isAnim stays true for the whole coroutine, so
 * ShowAnim and HideAnim ignore calls until it finishes.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class OptionUI : BaseUI {
    public Animation anim;
    public ToggleSlider BGMToggle;
    public ToggleSlider SEToggle;
    public ToggleSlider NotificationToggle;
    public List<Animation> OptionItems;

    private bool isInitialized;
    private bool isShow;
    private bool isAnim;

    /// <summary>
    /// Runs once per instance; each toggle is seeded with the current setting and then given a
    /// delegate that writes every change straight back to that setting.
    /// </summary>
    private void Init() {
        if(isInitialized) {
            return;
        }

        isInitialized = true;

        BGMToggle.Init(AudioManager.Instance.IsBGMOn);
        BGMToggle.SetDel((value) => {
            AudioManager.Instance.IsBGMOn = value;
        });
        SEToggle.Init(AudioManager.Instance.IsSFXOn);
        SEToggle.SetDel((value) => {
            AudioManager.Instance.IsSFXOn = value;
        });
        NotificationToggle.Init(LocalPushManager.IsPushOn);
        NotificationToggle.SetDel((value) => {
            LocalPushManager.IsPushOn = value;
        });
    }

    public void OnClickedLanguageButton() {
        StartCoroutine(ShowLanguageUI());
    }

    /// <summary>
    /// Follows the same steps as HideAnimEnum but with the language transition clip, and asks the
    /// language panel to show only after this panel has been deactivated.
    /// </summary>
    private IEnumerator ShowLanguageUI() {
        isAnim = true;
        isShow = false;

        float totalTime = 0.3f;
        // Items hide last to first, each waiting an equal share of 0.3 s; with 5 items that is
        // 0.06 s apiece. An empty list skips the loop, so the division never runs.
        for(int i = OptionItems.Count - 1; i >= 0; i--) {
            OptionItems[i].Play("OptionItem_Hide");
            yield return new WaitForSeconds(totalTime / OptionItems.Count);
        }

        anim.Play("Option_ToLanguage");
        while(anim.isPlaying) {
            yield return null;
        }

        gameObject.SetActive(false);
        isAnim = false;

        MainUI.Instance.LanguageUI.ShowAnim();
    }

    public override bool IsShow {
        get {
            return isShow;
        }
    }

    public bool IsAnim {
        get {
            return isAnim;
        }
    }

    /// <summary>
    /// Return path from the language panel; unlike ShowAnim it checks neither isAnim nor isShow
    /// before starting.
    /// </summary>
    public void FromLanguage() {
        gameObject.SetActive(true);
        StartCoroutine(FromLanguageEnum());
        isShow = true;
    }

    public override void ShowAnim() {
        if(isAnim) {
            return;
        }

        if(!IsShow) {
            gameObject.SetActive(true);
            StartCoroutine(ShowAnimEnum());
            isShow = true;
        }
    }

    public override void HideAnim() {
        if(isAnim) {
            return;
        }

        if(IsShow) {
            StartCoroutine(HideAnimEnum());
            isShow = false;
        }
    }

    private IEnumerator FromLanguageEnum() {
        isAnim = true;

        anim.Play("Option_FromLanguage");
        Init();

        // Play, Sample and Stop pin each item to the time-zero pose of OptionItem_Show, so no item
        // is seen in its final state before its staggered turn.
        for(int a = 0; a < OptionItems.Count; a++) {
            OptionItems[a].Play("OptionItem_Show");
            OptionItems[a].Sample();
            OptionItems[a].Stop();
        }

        // Waits 0.4 s for the panel clip, then reveals the items first to last.
        yield return new WaitForSeconds(0.4f);

        float totalTime = 0.3f;
        for(int i = 0; i < OptionItems.Count; i++) {
            OptionItems[i].Play("OptionItem_Show");
            yield return new WaitForSeconds(totalTime / OptionItems.Count);
        }

        isAnim = false;
    }

    private IEnumerator ShowAnimEnum() {
        isAnim = true;

        anim.Play("Option_Show");
        Init();

        for(int a = 0; a < OptionItems.Count; a++) {
            OptionItems[a].Play("OptionItem_Show");
            OptionItems[a].Sample();
            OptionItems[a].Stop();
        }

        yield return new WaitForSeconds(0.4f);

        float totalTime = 0.3f;
        for(int i = 0; i < OptionItems.Count; i++) {
            OptionItems[i].Play("OptionItem_Show");
            yield return new WaitForSeconds(totalTime / OptionItems.Count);
        }

        isAnim = false;
    }

    private IEnumerator HideAnimEnum() {
        isAnim = true;

        float totalTime = 0.3f;
        for(int i = OptionItems.Count - 1; i >= 0; i--) {
            OptionItems[i].Play("OptionItem_Hide");
            yield return new WaitForSeconds(totalTime / OptionItems.Count);
        }

        anim.Play("Option_Hide");
        while(anim.isPlaying) {
            yield return null;
        }

        gameObject.SetActive(false);
        isAnim = false;
    }
}
