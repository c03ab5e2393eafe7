/*
 * Controls the main menu's central row of mode buttons (play, daily puzzle, daily reset, daily
 * lock and challenge) through a three-state machine: Basic, Daily and Challenge. One Animation on
 * this object holds the "Move_*" clips that slide the row between layouts. A clip is played
 * forward to enter a mode, at speed -1 to go back, or sampled at its start or end to snap into
 * place. Start wires each button's click to a handler here. The handlers ignore clicks while a
 * movement clip or the clicked button's own animation is playing, then load the mode through
 * GameManager, update MainUI panels and switch state. SetInfo must run before ShowAnim, which does
 * nothing while info is null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CenterButtonsUI : BaseUI
{
    /// <summary>
    /// The mode the button row is currently laid out for. Start sets it to Basic.
    /// </summary>
    public enum State
    {
        Basic,
        Daily,
        Challenge
    }

    /// <summary>
    /// The clip names ending in "2" are used when the daily reset button stands in place of the
    /// daily puzzle button, which happens when DailyPuzzleManager.DailyPuzzlePossible is false.
    /// </summary>
    static readonly string MOVE_DAILY_ANIM = "Move_Daily";
    static readonly string MOVE_DAILY_RESET_ANIM = "Move_Daily2";
    static readonly string MOVE_CHALLENGE_ANIM = "Move_Challenge";
    static readonly string MOVE_DAILY_TO_CHALLENGE_ANIM = "Move_DailyToChallenge";
    static readonly string MOVE_DAILY_RESET_TO_CHALLENGE_ANIM = "Move_DailyToChallenge2";

    public ButtonUI PlayButton;
    public ButtonUI DailyPuzzleButton;
    public ButtonUI DailyResetButton;
    public ButtonUI DailyPuzzleLockButton;
    public ButtonUI ChallengeButton;
    public GameObject DailyPuzzleButtonYet;
    public GameObject DailyResetButtonAdObj;

    public TextMeshProUGUI TextTimeAttack;

    public GameObject PlayLockIcon;
    public GameObject PlayIcon;
    public GameObject ChallengeLockIcon;
    public GameObject ChallengeOpenIcon;
    public RectTransform dailyIcon;
    public GameObject dailyIconPlay;
    public GameObject ChallengeNewObj;

    public TMPro.TextMeshProUGUI DailyPuzzleOpenConditionText;

    /// <summary>
    /// The movement Animation, fetched from this GameObject in Start. Every handler and ShowAnim
    /// read it.
    /// </summary>
    Animation anim;
    MainUI mainUI;

    State state;

    /// <summary>
    /// The StageInfo last passed to SetInfo. ShowAnim, SetPlayButtonShine and the icon update read
    /// its mode and stage.
    /// </summary>
    StageInfo info;
    bool isShow;

    public override bool IsShow
    {
        get
        {
            return isShow;
        }
    }
    public TMPro.TextMeshProUGUI BasicButtonText;
    public TMPro.TextMeshProUGUI ChallengeButtonText;
    public TMPro.TextMeshProUGUI DailyButtonText;

    /// <summary>
    /// This only changes the state without animating. The next ShowAnim takes the Daily branch and
    /// snaps the row to the daily layout.
    /// </summary>
    public void SetStateDaily()
    {
        state = State.Daily;
    }

    public bool IsStateDaily
    {
        get { return state == State.Daily; }
    }

    /// <summary>
    /// Each button's click delegate is pointed at the matching handler here. DailyPuzzleLockButton
    /// gets none, so its clicks only play the effect and the sound.
    /// </summary>
    void Start()
    {
        state = State.Basic;
        anim = GetComponent<Animation>();
        mainUI = FindObjectOfType<MainUI>();
        PlayButton.SetDel(OnClickedPlayButton);
        ChallengeButton.SetDel(OnClickedChallengeButton);
        DailyPuzzleButton.SetDel(OnClickedDailyPuzzleButton);
        DailyResetButton.SetDel(OnClickedDailyResetButton);

        UpdateDailyPuzzleButtonYet();
    }

    public void UpdateDailyPuzzleButtonYet()
    {
        // The "yet" marker and the time-attack text are shown only when the daily puzzle is both
        // possible and open.
        bool active = DailyPuzzleManager.DailyPuzzlePossible && DailyPuzzleManager.IsDailyPuzzleOpen;
        DailyPuzzleButtonYet.SetActive(active);
        TextTimeAttack.gameObject.SetActive(active);
    }

    public void SetInfo(StageInfo info)
    {
        this.info = info;

        UpdateDailyPuzzleButtonYet();

        UpdatePlayButtonIcon(info);
    }

    /// <summary>
    /// Plays the daily button's first-appear clip and clears the shine on the daily and play
    /// buttons. The daily button starts shining one second later. The local anim here is the daily
    /// button's own Animation, not the row's.
    /// </summary>
    public void OpenDailyButton()
    {
        UpdateDailyPuzzleButtonYet();

        var anim = DailyPuzzleButton.GetComponent<Animation>();
        anim.Stop();
        anim.Play("Daily_FirstAppear");
        DailyPuzzleButton.SetShine(false);
        PlayButton.SetShine(false);

        StartCoroutine(shineDailyAfter(1f));
    }

    public override void ShowAnim()
    {
        // With no StageInfo, the row is not shown and isShow stays false.
        if (info == null)
            return;

        // The current mode's label is fully transparent (alpha 0), and the other two labels are at
        // 0.6.
        if (state == State.Basic)
        {
            BasicButtonText.alpha = 0.0f;
            ChallengeButtonText.alpha = 0.6f;
            DailyButtonText.alpha = 0.6f;
        }
        else if(state == State.Challenge)
        {
            BasicButtonText.alpha = 0.6f;
            ChallengeButtonText.alpha = 0.0f;
            DailyButtonText.alpha = 0.6f;
        }
        else if (state == State.Daily)
        {
            BasicButtonText.alpha = 0.6f;
            ChallengeButtonText.alpha = 0.6f;
            DailyButtonText.alpha = 0.0f;
        }

        if (state == State.Basic || state == State.Challenge)
        {
            // Keeps the play button's current active state. Challenge mode forces it to false
            // below.
            var basicActive = PlayButton.button.gameObject.activeSelf;
            if (info.mode == GameMode.Basic || info.mode == GameMode.Tutorial)
            {
                // Both movement clips are sampled at time 0, which snaps the row to the Basic
                // layout. The state becomes Basic even if it was Challenge, because the stage's
                // mode decides.
                anim[MOVE_CHALLENGE_ANIM].time = 0;
                anim.Play(MOVE_CHALLENGE_ANIM);
                anim.Sample();
                anim.Stop();
                anim[MOVE_DAILY_ANIM].time = 0;
                anim.Play(MOVE_DAILY_ANIM);
                anim.Sample();
                anim.Stop();
                state = State.Basic;
            }
            else if (info.mode == GameMode.Challenge)
            {
                // Sampling the challenge clip at its end snaps the row to the challenge layout.
                anim[MOVE_CHALLENGE_ANIM].time = anim[MOVE_CHALLENGE_ANIM].length;
                anim.Play(MOVE_CHALLENGE_ANIM);
                anim.Sample();
                anim.Stop();
                state = State.Challenge;
                basicActive = false;
            }

            // ButtonUI.ShowAnim plays its clip only while the button object is inactive.
            // Deactivating the play button in challenge mode therefore makes its show clip run. In
            // basic mode, an already active button stays as it is.
            PlayButton.button.gameObject.SetActive(basicActive);
            if (info.mode == GameMode.Tutorial)
            {
                PlayButton.ShowAnim();
            }
            else if (info.mode == GameMode.Basic)
            {
                PlayButton.ShowAnim();
                ChallengeButton.ShowAnim();
                ChallengeNewObj.gameObject.SetActive(!UserData.Instance.ChallengeOpened);

                // When the daily puzzle has just opened, the flag is consumed and the method
                // returns with isShow set. This skips the daily and lock buttons and
                // SetPlayButtonShine.
                if (DailyPuzzleManager.DailyPuzzleOpenNow)
                {
                    DailyPuzzleManager.DailyPuzzleOpenNow = false;
                    isShow = true;

                    return;
                }

                if (DailyPuzzleManager.IsDailyPuzzleOpen)
                {
                    DailyPuzzleButton.ShowAnim();
                }
                else
                {
                    // The lock button displays DailyPuzzleOpenClearCut as its unlock condition.
                    DailyPuzzleOpenConditionText.text = DailyPuzzleManager.DailyPuzzleOpenClearCut.ToString();
                    DailyPuzzleLockButton.ShowAnim();
                }
            }
            else if (info.mode == GameMode.Challenge)
            {
                ChallengeButton.ShowAnim();
                ChallengeNewObj.gameObject.SetActive(false);

                PlayButton.ShowAnim();

                if (DailyPuzzleManager.DailyPuzzleOpenNow)
                {
                    DailyPuzzleManager.DailyPuzzleOpenNow = false;
                    isShow = true;
                    return;
                }

                if (DailyPuzzleManager.IsDailyPuzzleOpen)
                {
                    DailyPuzzleButton.ShowAnim();
                }
                else
                {
                    DailyPuzzleOpenConditionText.text = DailyPuzzleManager.DailyPuzzleOpenClearCut.ToString();
                    DailyPuzzleLockButton.ShowAnim();
                }
            }

            SetPlayButtonShine();
        }
        else if (state == State.Daily)
        {
            // Daily layout is built by snapping DailyToChallenge to its start and Move_Daily to
            // its end. When the puzzle isn't possible, the "2" reset variants are used instead,
            // and the reset button's object is deactivated so that its ShowAnim plays the show
            // clip.
            if (DailyPuzzleManager.DailyPuzzlePossible)
            {
                anim[MOVE_DAILY_TO_CHALLENGE_ANIM].time = 0;
                anim.Play(MOVE_DAILY_TO_CHALLENGE_ANIM);
                anim.Sample();
                anim.Stop();
                anim[MOVE_DAILY_ANIM].time = anim[MOVE_DAILY_ANIM].length;
                anim.Play(MOVE_DAILY_ANIM);
                anim.Sample();
                anim.Stop();

                DailyPuzzleButton.ShowAnim();
                UpdateDailyPuzzleButtonYet();
            }
            else
            {
                anim[MOVE_DAILY_RESET_TO_CHALLENGE_ANIM].time = 0;
                anim.Play(MOVE_DAILY_RESET_TO_CHALLENGE_ANIM);
                anim.Sample();
                anim.Stop();
                anim[MOVE_DAILY_RESET_ANIM].time = anim[MOVE_DAILY_RESET_ANIM].length;
                anim.Play(MOVE_DAILY_RESET_ANIM);
                anim.Sample();
                anim.Stop();
                DailyResetButton.button.gameObject.SetActive(false);

                DailyResetButton.ShowAnim();
            }

            UpdateDailyResetButton();
            PlayButton.ShowAnim();
            ChallengeButton.ShowAnim();
            ChallengeNewObj.gameObject.SetActive(!UserData.Instance.ChallengeOpened);
        }

        isShow = true;
    }

    IEnumerator shineDailyAfter(float time)
    {
        yield return new WaitForSeconds(time);
        DailyPuzzleButton.SetShine(true);
    }

    /// <summary>
    /// Only the play, daily, lock and challenge buttons are hidden; DailyResetButton is left as is.
    /// </summary>
    public override void HideImmediatly()
    {
        PlayButton.HideImmediatly();
        DailyPuzzleButton.HideImmediatly();
        DailyPuzzleLockButton.HideImmediatly();
        ChallengeButton.HideImmediatly();

        isShow = false;
    }

    public override void HideAnim()
    {
        // Each button is hidden only when its component's object is active and its button object
        // is showing.
        if (PlayButton.gameObject.activeSelf && PlayButton.IsShow)
        {   
            PlayButton.HideAnim();
        }

        if (DailyPuzzleButton.gameObject.activeSelf && DailyPuzzleButton.IsShow)
        {
            DailyPuzzleButton.HideAnim();
        }

        if (DailyPuzzleLockButton.gameObject.activeSelf && DailyPuzzleLockButton.IsShow)
        {
            DailyPuzzleLockButton.HideAnim();
        }

        if (ChallengeButton.gameObject.activeSelf && ChallengeButton.IsShow)
        {
            ChallengeButton.HideAnim();
        }

        isShow = false;
    }

    /// <summary>
    /// Priority order: an open daily puzzle that hasn't been visited makes the daily button shine
    /// and leaves the play button untouched. Otherwise, a tutorial makes the play button shine. In
    /// basic mode, the play button shines only for an uncleared stage whose play icon is visible,
    /// meaning UpdatePlayButtonIcon found it Normal rather than Ad. This method needs info to be
    /// non-null.
    /// </summary>
    public void SetPlayButtonShine()
    {
        if (DailyPuzzleManager.IsDailyPuzzleOpen && !DailyPuzzleManager.DailyPuzzleVisit)
        {
            DailyPuzzleButton.SetShine(true);
        }
        else if (info.mode == GameMode.Tutorial)
        {
            PlayButton.SetShine(true);
        }
        else if (info.mode == GameMode.Basic)
        {
            if (!UserData.Instance.GetBasicClear(info.stage.name))
            {
                PlayButton.SetShine(PlayIcon.activeSelf);
            }
            else
            {
                PlayButton.SetShine(false);
            }
        }
        else if (info.mode == GameMode.Challenge)
        {
            PlayButton.SetShine(false);
        }
        else
        {
            PlayButton.SetShine(false);
        }
    }

    public void UpdatePlayButton()
    {
        SetPlayButtonShine();
    }

    /// <summary>
    /// For the current mode's button, a Normal stage shows the open icon and makes the button
    /// interactable, while an Ad stage shows the lock icon and disables it. Any other state leaves
    /// the icons and the interactable flag unchanged. The other mode's button is always made
    /// interactable.
    /// </summary>
    public void UpdatePlayButtonIcon(StageInfo info)
    {
        if (info.mode == GameMode.Basic)
        {
            StageSet set = StageManager.Instance.GetStageSet(info.SetName);
            StageManager.StageState state = StageManager.Instance.GetStageState(set, info.StageIdx);

            if (state == StageManager.StageState.Normal)
            {
                PlayIcon.SetActive(true);
                PlayLockIcon.SetActive(false);
                PlayButton.button.interactable = true;
            }
            else if (state == StageManager.StageState.Ad)
            {
                PlayIcon.SetActive(false);
                PlayLockIcon.SetActive(true);
                PlayButton.button.interactable = false;
            }

            ChallengeButton.button.interactable = true;
        }
        else if (info.mode == GameMode.Challenge)
        {
            StageSet set = StageManager.Instance.GetStageSet(info.SetName);
            StageManager.StageState state = StageManager.Instance.GetStageState(set, info.StageIdx);

            if (state == StageManager.StageState.Normal)
            {
                ChallengeOpenIcon.SetActive(true);
                ChallengeLockIcon.SetActive(false);
                ChallengeButton.button.interactable = true;
            }
            else if (state == StageManager.StageState.Ad)
            {
                ChallengeOpenIcon.SetActive(false);
                ChallengeLockIcon.SetActive(true);
                ChallengeButton.button.interactable = false;
            }
            PlayButton.button.interactable = true;
        }
        else
        {
            PlayButton.button.interactable = true;
            ChallengeButton.button.interactable = true;
        }
    }

    /// <summary>
    /// Clicks are ignored while the row or the daily button is animating.
    /// </summary>
    public void OnClickedDailyPuzzleButton()
    {
        if (anim.isPlaying)
            return;

        if (DailyPuzzleButton.buttonAnim.isPlaying)
            return;

        if (state == State.Basic)
        {
            // From Basic, the switch happens only if MainUI allows input and LoadDaily succeeds.
            // The Move_Daily clip then plays forward, or its reset variant when no puzzle is
            // possible, in which case the reset button's ad icon is also updated.
            if (!mainUI.IsButtonPossible)
                return;

            var loadSuc = GameManager.Instance.LoadDaily();

            if (loadSuc)
            {
                string animName;
                if (DailyPuzzleManager.DailyPuzzlePossible)
                {
                    animName = MOVE_DAILY_ANIM;
                }
                else
                {
                    animName = MOVE_DAILY_RESET_ANIM;
                    UpdateDailyResetButton();
                }
                anim[animName].speed = 1f;
                anim.Play(animName);
                PlayButton.SetShine(false);

                state = State.Daily;
                mainUI.TitleUI.HideAnim();
                mainUI.AddUIAnimation(mainUI.BasicUI, 0f, false, false);

                if (mainUI.BuyAllThemeButtonGame.IsShow)
                    mainUI.BuyAllThemeButtonGame.HideAnim();

                mainUI.ShowDailyPuzzleUI();

                AudioManager.Instance.PlayUIBGM(GameMode.Daily);
            }
        }
        else if (state == State.Daily)
        {
            // In Daily, the click starts the puzzle. The callback given to PlayDaily hides the
            // daily UI, queues the separator and hides this row.
            if (!anim.isPlaying)
            {
                GameManager.Instance.PlayDaily(() =>
                {
                    mainUI.DailyPuzzleUI.HideImmediatly();
                    mainUI.AddUIAnimation(mainUI.Separator, 0f, false, true);
                    HideAnim();
                });
            }
        }
        else if (state == State.Challenge)
        {
            if (!mainUI.IsButtonPossible)
                return;

            var loadSuc = GameManager.Instance.LoadDaily();

            if (loadSuc)
            {
                string animName;
                if (DailyPuzzleManager.DailyPuzzlePossible)
                {
                    animName = MOVE_DAILY_TO_CHALLENGE_ANIM;
                }
                else
                {
                    animName = MOVE_DAILY_RESET_TO_CHALLENGE_ANIM;
                    UpdateDailyResetButton();
                }
                // The DailyToChallenge clip runs from the challenge layout to the daily layout
                // when it is played backwards from its end.
                anim[animName].speed = -1;
                anim[animName].time = anim[animName].length;
                anim.Play(animName);

                state = State.Daily;
                mainUI.TitleUI.HideAnim();
                mainUI.AddUIAnimation(mainUI.ChallengeUI, 0f, false, false);

                if (mainUI.BuyAllThemeButtonGame.IsShow)
                    mainUI.BuyAllThemeButtonGame.HideAnim();

                mainUI.ShowDailyPuzzleUI();

                AudioManager.Instance.PlayUIBGM(GameMode.Daily);
            }
        }
    }

    /// <summary>
    /// Reuses the play-button handler to return to Basic. In Basic it does nothing, because in that
    /// state the handler would start a game.
    /// </summary>
    public void MoveToBasic()
    {
        if (state != State.Basic)
            OnClickedPlayButton();
    }

    public void OnClickedPlayButton()
    {
        // Unlike the other handlers, this one doesn't return while the row is moving. If a clip is
        // playing, the reversed clip keeps its current time and turns back mid-move; only when the
        // row is idle does it restart from the end.
        if (PlayButton.buttonAnim.isPlaying)
            return;

        if (state == State.Basic)
        {
            if (mainUI)
            {
                mainUI.Play();
            }
        }
        else if (state == State.Daily)
        {
            string animName;

            // When the reset button is showing, the reset clip is reversed, and the daily icon's
            // scale, position and play marker are restored directly.
            if (DailyResetButton.IsShow)
            {
                animName = MOVE_DAILY_RESET_ANIM;
                dailyIcon.localScale = Vector3.one;
                dailyIcon.anchoredPosition = Vector2.zero;
                dailyIconPlay.SetActive(false);
            }
            else
            {
                animName = MOVE_DAILY_ANIM;
            }

            anim[animName].speed = -1;
            if(!anim.isPlaying)
                anim[animName].time = anim[animName].length;
            anim.Play(animName);

            SetPlayButtonShine();

            mainUI.DailyPuzzleUI.HideImmediatly();
            // Basic is loaded with false when coming from Daily and with true when coming from
            // Challenge.
            GameManager.Instance.LoadBasic(false);

            state = State.Basic;
        }
        else if (state == State.Challenge)
        {
            anim[MOVE_CHALLENGE_ANIM].speed = -1;
            if (!anim.isPlaying)
                anim[MOVE_CHALLENGE_ANIM].time = anim[MOVE_CHALLENGE_ANIM].length;
            anim.Play(MOVE_CHALLENGE_ANIM);

            SetPlayButtonShine();

            GameManager.Instance.LoadBasic(true);

            state = State.Basic;
        }
    }

    public void OnClickedChallengeButton()
    {
        if (anim.isPlaying)
            return;
        if (ChallengeButton.buttonAnim.isPlaying)
            return;

        // In Challenge, the click plays the stage. From Basic, the challenge clip plays forward
        // and the "new" marker is cleared.
        if (state == State.Challenge)
        {
            mainUI.Play();
        }
        else if (state == State.Basic)
        {
            anim[MOVE_CHALLENGE_ANIM].speed = 1;
            anim.Play(MOVE_CHALLENGE_ANIM);
            PlayButton.SetShine(false);

            GameManager.Instance.LoadChallenge();

            ChallengeNewObj.SetActive(false);
            state = State.Challenge;
        }
        else if (state == State.Daily)
        {
            string animName;

            if (DailyResetButton.IsShow)
            {
                animName = MOVE_DAILY_RESET_TO_CHALLENGE_ANIM;
                dailyIcon.localScale = Vector3.one;
                dailyIcon.anchoredPosition = Vector2.zero;
                dailyIconPlay.SetActive(false);
            }
            else
            {
                animName = MOVE_DAILY_TO_CHALLENGE_ANIM;
            }

            // From Daily, the clip plays forward from time 0, moving from the daily layout to the
            // challenge layout.
            anim[animName].speed = 1;
            anim[animName].time = 0;
            anim.Play(animName);
            mainUI.DailyPuzzleUI.HideImmediatly();
            GameManager.Instance.LoadChallenge();

            ChallengeNewObj.SetActive(false);
            state = State.Challenge;
        }
    }
    public void OnClickedDailyResetButton()
    {
        if (anim.isPlaying)
            return;
        if (DailyResetButton.buttonAnim.isPlaying)
            return;

        // A reset needs synced time. Without it, an error popup is shown, and the row also returns
        // to Basic if a reset is pending.
        if(!TimeManager.Instance.IsSync)
        {
            MainUI.Instance.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.ErrorTimeSyncStrKey));

            if(TimeManager.Instance.NeedReset)
            {
                MoveToBasic();
            }
            
            return;
        }

        var now = TimeManager.Instance.SynchronizedTime;
        // The date is formatted as "yyyyMMdd" with the invariant culture, so the key doesn't
        // depend on the device's locale. It is captured before any ad plays.
        var dateStr = now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);

        // When a reset is pending, the manager is reset and the flag cleared, then the daily
        // puzzle is reloaded. On success the reset button becomes the daily button; on failure the
        // row returns to Basic. Both paths return here.
        if(TimeManager.Instance.NeedReset)
        {
            DailyPuzzleManager.Reset();
            TimeManager.Instance.NeedReset = false;

            var dailyLoadSuc = GameManager.Instance.LoadDaily();
            if(dailyLoadSuc)
            {
                DailyResetButtonToDailyButton();
            }
            else
            {
                MoveToBasic();
            }
            return;
        }
        
        // If a puzzle is still possible, the reset happens at once. Otherwise an analytics event
        // is logged when a stage is loaded, and ResetDaily is passed to the ad video as its
        // callback, carrying the earlier dateStr.
        if(DailyPuzzleManager.DailyPuzzlePossible)
        {
            DailyResetButtonToDailyButton();
            GameManager.Instance.ResetDaily();
        }
        else
        {
            var gameInfo = MainUI.Instance.Game.StageInfo;
            if (gameInfo != null)
            {
                AnalyticsManager.Instance.DailyResetEvent(gameInfo.dateStr, gameInfo.stage.move);
            }

            GameAdManager.Instance.ShowAdVideo(
                "RESET_DAILY",
                "DAILY",
                "daily_reset",
                string.Empty,
                string.Empty,
                () =>
            {
                ResetDaily(dateStr);
            }, true);
        }
    }

    /// <summary>
    /// Records the reset for the given date in UserData, swaps the reset button for the daily
    /// button, and resets the daily game.
    /// </summary>
    void ResetDaily(string dateStr)
    {
        UserData.Instance.GetDailyReset(dateStr);
        DailyResetButtonToDailyButton();
        GameManager.Instance.ResetDaily();
    }

    /// <summary>
    /// Snaps the row to the end of Move_Daily, swaps the reset button for the daily button with no
    /// animation, shows the marker and the time text whatever the open state, and reinitializes the
    /// daily puzzle UI.
    /// </summary>
    void DailyResetButtonToDailyButton()
    {
        anim[MOVE_DAILY_ANIM].time = anim[MOVE_DAILY_ANIM].length;
        anim.Play(MOVE_DAILY_ANIM);
        anim.Sample();
        anim.Stop();

        DailyResetButton.HideImmediatly();
        DailyPuzzleButton.ShowImmediatly();
        DailyPuzzleButtonYet.SetActive(true);
        TextTimeAttack.gameObject.SetActive(true);

        MainUI.Instance.DailyPuzzleUI.Init();
    }

    void UpdateDailyResetButton()
    {
        // The ad icon on the reset button is hidden for ad-free users.
        DailyResetButtonAdObj.SetActive(!GameIAPManager.IsAdFree);
    }
}
