/*
 * Drives the in-game HUD for one stage. Init records the stage mode and picks which panel is
 * visible, ShowAnim and HideAnim play the entry and exit animations for that mode, and Update
 * polls the GamePlayer every frame. In Challenge mode Update mirrors the move count and counts
 * down to the next free undo; in Basic and Challenge it counts down to the next free hint; in
 * Daily it shows elapsed time. The hint and undo buttons either spend an item through GamePlayer
 * or, when none is available, log an analytics event and open the matching store. Coroutines show
 * the row of hint glows, consume it one glow at a time and hide it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GameUI : BaseUI {
    
    #region UI Elements

    // Main
    public GameObject MainGameUI;

    public GameObject DailyPuzzleUI;

    // Bottom
    public ButtonUI HintButton;

    public TextMeshProUGUI HintCountText;
    /// <summary>
    /// These labels show either the localized item name or an mm:ss countdown while the item is out
    /// of stock.
    /// </summary>
    public TextMeshProUGUI HintDescText;
    public TextMeshProUGUI UndoDescText;

    public GameObject HintInfiniteObj;
    public GameObject HintShopObj;

    public ButtonUI UndoButton;

    public TextMeshProUGUI UndoCountText;
    public GameObject UndoInfiniteObj;
    public GameObject UndoShopObj;
    public GameObject UndoAttach;

    public GameObject MoveObj;
    public TextMeshProUGUI MoveCountText;
    public TextMeshProUGUI BestMoveText;

    public Animation HintButtonAnim;
    public Animation UndoButtonAnim;
    public Animation MoveIconAnim;

    public Animation DailyBackButtonAnim;
    public Animation DailyTimeAnim;

    public GameObject HintUI;
    /// <summary>
    /// One glow per hint. UseHint indexes this array by remaining count, and the hide coroutine
    /// waits on its last element.
    /// </summary>
    public Animation[] HintGlows;

    // Daily

    public TextMeshProUGUI DailyTimeText;
    public ButtonUI DailyPuzzleBackButton;
    #endregion

    #region Private Members
    // Value
    private static readonly string HintStrKey = "GAME_HINT";
    /// <summary>
    /// Localization keys passed to LanguageManager for the idle hint and undo labels.
    /// </summary>
    private static readonly string UndoStrKey = "GAME_UNDO";
    private static readonly string ButtonShowAnimName = "Button_Show";
    private static readonly string ButtonHideAnimName = "Button_Hide";
    private static readonly string MoveShowAnimName = "Move_Show";
    private static readonly string MoveHideAnimName = "Move_Hide";
    private static readonly string DailyTimeShowAnimName = "DailyTime_Show";
    private static readonly string DailyTimeHideAnimName = "DailyTime_Hide";

    /// <summary>
    /// Two-digit minutes and seconds, so 600 seconds prints as 10:00; minutes above 99 print in
    /// full.
    /// </summary>
    private static readonly string timeFormat = "{0:00}:{1:00}";

    /// <summary>
    /// Set by Init before any Show call; ShowAnim, HideAnimEnum, UpdateUndoButton and Update all
    /// branch on it.
    /// </summary>
    private GameMode mode;

    // State
    private GamePlayer game;
    private MainUI mainUI;
    /// <summary>
    /// Set at once by ShowAnim and HideAnim so that repeated calls are ignored; the hide coroutine
    /// checks it again before deactivating.
    /// </summary>
    private bool isShow;

    // Value
    private int prevMoveCount = -1;
    /// <summary>
    /// Last values written to the labels, so a label is rewritten only when its whole-second value
    /// changes. -1 never matches a real count, so the first update always writes, and the
    /// Update*Button methods reset these to -1 to force a rewrite.
    /// </summary>
    private int prevHintSecond = -1;
    private int prevUndoSecond = -1;
    private int prevDailySecond;

    // Additional Value
    private bool shineHintButton;
    #endregion
    
    #region Life Cycle
    /// <summary>
    /// Registers the click handlers on the custom button components when Unity first starts this
    /// object.
    /// </summary>
    public void Start() {
        UndoButton.SetDel(OnClickedUndoButton);
        HintButton.SetDel(OnClickedHintButton);
    }
    #endregion

    #region GUI State
    #region --- Show ---

    public override bool IsShow => isShow;

    /// <summary>
    /// Activates the object and plays only the clips that belong to the current mode. Tutorial
    /// shows nothing extra, Challenge adds the move icon to the Basic set, and Daily hides the AR
    /// toggle and shows the back button and timer instead.
    /// </summary>
    public override void ShowAnim() {
        if (IsShow) return;
        isShow = true;

        gameObject.SetActive(true);
        if (mode == GameMode.Tutorial) {

        } else if (mode == GameMode.Basic) {
            HintButtonAnim.Play(ButtonShowAnimName);
            UndoButtonAnim.Play(ButtonShowAnimName);
            // The shared AR toggle is moved to its lower position before it animates in.
            MainUI.Instance.AROnOffUI.SetPositionDown();
            MainUI.Instance.AROnOffUI.ShowAnim();
        } else if (mode == GameMode.Challenge) {
            HintButtonAnim.Play(ButtonShowAnimName);
            UndoButtonAnim.Play(ButtonShowAnimName);
            MainUI.Instance.AROnOffUI.SetPositionDown();
            MainUI.Instance.AROnOffUI.ShowAnim();
            MoveIconAnim.Play(MoveShowAnimName);
        } else if (mode == GameMode.Daily) {
            MainUI.Instance.AROnOffUI.HideAnim();
            DailyBackButtonAnim.Play(ButtonShowAnimName);
            DailyTimeAnim.Play(DailyTimeShowAnimName);
        }
    }
    #endregion

    #region --- Hide ---
    public override void HideAnim() {
        if (!IsShow) return;

        // Unshining has to happen before isShow is cleared, because ShineHintButton does nothing
        // while the UI is hidden.
        ShineHintButton(false);
        isShow = false;

        // Hiding runs as a coroutine so the object stays active until its exit clips end.
        StartCoroutine(HideAnimEnum());
    }

    IEnumerator HideAnimEnum() {
        if (mode == GameMode.Tutorial) {
            gameObject.SetActive(false);
        } else if (mode == GameMode.Basic) {

            HintButtonAnim.Play(ButtonHideAnimName);
            UndoButtonAnim.Play(ButtonHideAnimName);
            
            // Polls once per frame until both hide clips have finished.
            while (HintButtonAnim.IsPlaying(ButtonHideAnimName) || UndoButtonAnim.IsPlaying(ButtonHideAnimName)) {
                yield return null;
            }
            // If ShowAnim ran again while the clips were playing, isShow is true and the object is
            // left active.
            if(!isShow)
                gameObject.SetActive(false);
        } else if (mode == GameMode.Challenge) {

            HintButtonAnim.Play(ButtonHideAnimName);
            UndoButtonAnim.Play(ButtonHideAnimName);
            MoveIconAnim.Play(MoveHideAnimName);

            while (HintButtonAnim.IsPlaying(ButtonHideAnimName) || 
                    UndoButtonAnim.IsPlaying(ButtonHideAnimName) ||
                    MoveIconAnim.IsPlaying(MoveHideAnimName)) {
                yield return null;
            }
            if (!isShow)
                gameObject.SetActive(false);
        } else if (mode == GameMode.Daily) {
            DailyBackButtonAnim.Play(ButtonHideAnimName);
            DailyTimeAnim.Play(DailyTimeHideAnimName);
            
            while (DailyBackButtonAnim.IsPlaying(ButtonHideAnimName) || DailyTimeAnim.IsPlaying(DailyTimeHideAnimName)) {
                yield return null;
            }
            if (!isShow)
                gameObject.SetActive(false);
        } else {
            // Any other mode has no exit animation and is deactivated at once.
            gameObject.SetActive(false);
            yield return null;
        }
    }
    #endregion
    #endregion

    #region Initial Settings

    /// <summary>
    /// Assigns mode first because the Show* methods call UpdateUndoButton, which reads it. The
    /// GamePlayer and MainUI are looked up only once and then reused; the hint row starts hidden
    /// for each stage.
    /// </summary>
    public void Init(StageInfo info) {

        mode = info.mode;
        if (mode == GameMode.Tutorial) {
            ShowTutorial();
        } else if (mode == GameMode.Basic) {
            ShowBasic(info);
        } else if (mode == GameMode.Challenge) {
            ShowChallenge(info);
        } else if (mode == GameMode.Daily) {
            ShowDaily();
        }

        if (game == null)
            game = FindObjectOfType<GamePlayer>();
        if (mainUI == null)
            mainUI = FindObjectOfType<MainUI>();

        HintUI.SetActive(false);
    }

    /// <summary>
    /// Refreshes both item buttons from the current free flags and stored counts.
    /// </summary>
    public void UpdateUI() {
        UpdateUndoButton();
        UpdateHintButton();
    }
    #endregion

    #region Mode Settings

    public void ShowTutorial() {
        MainGameUI.SetActive(false);
        DailyPuzzleUI.SetActive(false);
    }
    /// <summary>
    /// Basic mode hides the move counter but uses the same hint and undo buttons.
    /// </summary>
    public void ShowBasic(StageInfo info) {
        MainGameUI.SetActive(true);
        DailyPuzzleUI.SetActive(false);

        // 챌린지 전용 UI
        MoveObj.gameObject.SetActive(false);
        UpdateUndoButton();
        UpdateHintButton();
    }
    /// <summary>
    /// Shows the move counter with a "/ N" suffix taken from the stage's move value. prevMoveCount
    /// is reset so that Update writes the current count on the next frame, even when it equals the
    /// last stage's value.
    /// </summary>
    public void ShowChallenge(StageInfo info) {
        MainGameUI.SetActive(true);
        DailyPuzzleUI.SetActive(false);

        // 챌린지 전용 UI
        MoveObj.gameObject.SetActive(true);
        UpdateUndoButton();
        UpdateHintButton();

        // 최고점 표시
        int bestMove = UserData.Instance.GetChallengeMove(info.stage.name);
        prevMoveCount = -1;
        BestMoveText.gameObject.SetActive(true);
        BestMoveText.text = $"/ {info.stage.move}";
    }

    #region -Update UI Setting-
    /// <summary>
    /// Picks one of four layouts. Basic mode hides the count attachment and always shows the label,
    /// which matches OnClickedUndoButton letting Basic undo without spending items. Otherwise a
    /// free undo shows the infinity badge, a positive count shows the number, and zero shows the
    /// shop badge.
    /// </summary>
    public void UpdateUndoButton() {
        if (mode == GameMode.Basic) {
            UndoAttach.gameObject.SetActive(false);
            UndoDescText.text = LanguageManager.Instance.GetText(UndoStrKey);
        } else if (GameIAPManager.IsUndoFree) {
            UndoAttach.gameObject.SetActive(true);
            UndoCountText.gameObject.SetActive(false);
            UndoInfiniteObj.gameObject.SetActive(true);
            UndoShopObj.gameObject.SetActive(false);
            UndoDescText.text = LanguageManager.Instance.GetText(UndoStrKey);

        } else if (UserData.Instance.UndoCount > 0) {
            UndoAttach.gameObject.SetActive(true);
            UndoCountText.text = UserData.Instance.UndoCount.ToString();
            UndoCountText.gameObject.SetActive(true);
            UndoInfiniteObj.gameObject.SetActive(false);
            UndoShopObj.gameObject.SetActive(false);
            UndoDescText.text = LanguageManager.Instance.GetText(UndoStrKey);
            
        } else {
            UndoAttach.gameObject.SetActive(true);
            UndoCountText.gameObject.SetActive(false);
            UndoInfiniteObj.gameObject.SetActive(false);
            UndoShopObj.gameObject.SetActive(true);
            // The label is left for Update's countdown; clearing the cache makes the next
            // SetUndoRemainTime call write even if the seconds match the last value shown.
            prevUndoSecond = -1;
        }
    }

    /// <summary>
    /// Makes the same three-way choice as the undo button but has no per-mode case, so Basic mode
    /// also spends hints and can run out of them.
    /// </summary>
    public void UpdateHintButton() {
        if (GameIAPManager.IsHintFree) {
            HintCountText.gameObject.SetActive(false);
            HintInfiniteObj.gameObject.SetActive(true);
            HintShopObj.gameObject.SetActive(false);
            HintDescText.text = LanguageManager.Instance.GetText(HintStrKey);
        } else if (UserData.Instance.HintCount > 0) {
            HintCountText.text = UserData.Instance.HintCount.ToString();
            HintCountText.gameObject.SetActive(true);
            HintInfiniteObj.gameObject.SetActive(false);
            HintShopObj.gameObject.SetActive(false);
            HintDescText.text = LanguageManager.Instance.GetText(HintStrKey);
        } else {
            HintCountText.gameObject.SetActive(false);
            HintInfiniteObj.gameObject.SetActive(false);
            HintShopObj.gameObject.SetActive(true);
            // Forces the next hint countdown to be written, as with the undo button.
            prevHintSecond = -1;
        }
    }
    
    #endregion

    #endregion

    #region Button Settings


    // 되돌아 가기 버튼
    public void OnClickedUndoButton() {
        // Taps are ignored when the game is not playing or while either store popup is open.
        if (!game.IsPlay) return;
        if (MainUI.Instance.UndoStore.IsShow || MainUI.Instance.HintStore.IsShow) return;

        // A Basic stage, a free undo or a positive stored count lets the undo through; the button
        // is then refreshed so a changed count shows at once.
        if (game.StageInfo.mode == GameMode.Basic || GameIAPManager.IsUndoFree || UserData.Instance.UndoCount > 0) {
            if (game) {
                game.UndoBlock();
                UpdateUndoButton();
            }
        } else {
            //파이어베이스 이벤트
            if (game.StageInfo.mode == GameMode.Basic) {
                AnalyticsManager.Instance.StageUndoNookay(true, (int)game.ElapsedTime, game.IsFirstPlay);
            } else if (game.StageInfo.mode == GameMode.Challenge) {
                AnalyticsManager.Instance.StageUndoNookay(false, (int)game.ElapsedTime, game.IsFirstPlay);
            }

            // With nothing to spend, an analytics event records the mode, the elapsed whole
            // seconds and the first-play flag, and then the undo store opens.
            MainUI.Instance.UndoStore.ShowAnim();
        }
    }

    // 팁 보기 버튼
    public void OnClickedHintButton() {
        if (!game.IsPlay) return;
        // A tap while a hint is already running is dropped.
        if (game.IsHintNow) return;
        if (MainUI.Instance.UndoStore.IsShow || MainUI.Instance.HintStore.IsShow) return;

        // Unlike undo, Basic mode gets no exemption here, and the button is not refreshed after
        // GamePlayer.Hint.
        if (GameIAPManager.IsHintFree || UserData.Instance.HintCount > 0) {
            if (game) {
                game.Hint();
            }
        } else {
            //파이어베이스 이벤트
            if (game.StageInfo.mode == GameMode.Basic) {
                AnalyticsManager.Instance.StageHintNookay(true, (int)game.ElapsedTime, game.IsFirstPlay);
            } else if (game.StageInfo.mode == GameMode.Challenge) {
                AnalyticsManager.Instance.StageHintNookay(false, (int)game.ElapsedTime, game.IsFirstPlay);
            }
            
            MainUI.Instance.HintStore.ShowAnim();
        }
    }

    #endregion

    #region Daily Setting

    public void ShowDaily() {
        MainGameUI.SetActive(false);
        DailyPuzzleUI.SetActive(true);
    }

    #endregion

    /// <summary>
    /// Polls the GamePlayer every frame; nothing runs until Init has found it.
    /// </summary>
    private void Update() {
        
        if (game) {
            if (mode == GameMode.Challenge) {
                // Rewrites the move text only when the count changes, instead of reassigning it
                // every frame.
                if (prevMoveCount != game.MoveCount) {
                    MoveCountText.text = $"{game.MoveCount}";
                    prevMoveCount = game.MoveCount;
                }
                
                // The undo countdown runs only in Challenge mode and only while no undo is
                // available.
                if (!GameIAPManager.IsUndoFree && UserData.Instance.UndoCount == 0) {
                    if (TimeManager.Instance.IsSync && UserData.Instance.HasUndoZeroTime) {
                        // Remaining time is the zero time plus the give interval minus now. With a
                        // 600 second interval and the count reaching zero 200 seconds ago, 400
                        // seconds remain and the label reads 06:40.
                        var timespan = UserData.Instance.UndoZeroTime - TimeManager.Instance.SynchronizedTime + TimeSpan.FromSeconds(UserData.UndoGiveTimeSec);
                        
                        // Once the interval has passed, UserData refills the item and the button
                        // switches back to its count layout.
                        if (timespan < TimeSpan.FromSeconds(0)) {
                            UserData.Instance.CheckRefillUndo();
                            UpdateUndoButton();
                        } else {
                            SetUndoRemainTime((int)timespan.TotalSeconds);
                        }
                        
                    } else {
                        // Without synchronized time or a recorded zero time, the full interval is
                        // shown.
                        SetUndoRemainTime((int)UserData.UndoGiveTimeSec);
                    }
                }
                
                
            }

            // The hint countdown uses the same arithmetic and runs in both Basic and Challenge
            // modes.
            if (mode == GameMode.Basic || mode == GameMode.Challenge) {
                if (!GameIAPManager.IsHintFree && UserData.Instance.HintCount == 0) {
                    if (TimeManager.Instance.IsSync && UserData.Instance.HasHintZeroTime) {
                        var timespan = UserData.Instance.HintZeroTime - TimeManager.Instance.SynchronizedTime + TimeSpan.FromSeconds(UserData.HintGiveTimeSec);
                        if (timespan < TimeSpan.FromSeconds(0)) {
                            UserData.Instance.CheckRefillHint();
                            UpdateHintButton();
                        } else {
                            SetHintRemainTime((int)timespan.TotalSeconds);
                        }
                    } else {
                        SetHintRemainTime((int)UserData.HintGiveTimeSec);
                    }
                    
                }
            }

            if (mode == GameMode.Daily) {
                // Daily mode shows elapsed play time cut down to whole seconds.
                SetDailyTime((int)game.ElapsedTime);
            }
        } 
    }

    /// <summary>
    /// Splits the seconds into minutes and seconds, so 125 becomes 2 and 5 and prints as 02:05; the
    /// cache skips a value that is already shown.
    /// </summary>
    private void SetHintRemainTime(int remainSecond) {
        if (prevHintSecond != remainSecond) {
            prevHintSecond = remainSecond;
            int min = remainSecond / 60;
            int sec = remainSecond % 60;
            HintDescText.text = string.Format(GameUI.timeFormat, min, sec);
        }
    }
    private void SetUndoRemainTime(int remainSecond) {
        if (prevUndoSecond != remainSecond) {
            prevUndoSecond = remainSecond;
            int min = remainSecond / 60;
            int sec = remainSecond % 60;
            UndoDescText.text = string.Format(GameUI.timeFormat, min, sec);
        }
    }

    /// <summary>
    /// Also sends the formatted time to GifManager when it is on, so both displays show the same
    /// value.
    /// </summary>
    private void SetDailyTime(int dailySecond) {
        
        if (prevDailySecond != dailySecond) {
            prevDailySecond = dailySecond;
            int min = dailySecond/ 60;
            int sec = dailySecond % 60;
            var str = string.Format(GameUI.timeFormat, min, sec);
            DailyTimeText.text = str;

            if (GifManager.IsOn) {
                GifManager.Instance.setDailyTimeText(str);
            }
        }
    }

    #region Hint Function

    public void ShowHint() {
        StartCoroutine(ShowHintEnum());
    }

    /// <summary>
    /// The first pass poses each glow at the first frame of its show clip and stops it, so none
    /// appear early. The second pass starts them one after another, 1/6 second apart.
    /// </summary>
    IEnumerator ShowHintEnum() {
        HintUI.SetActive(true);
        
        for (int i = 0; i < HintGlows.Length; i++) {
            HintGlows[i].Play("Hint_Show01");
            HintGlows[i].Sample();
            HintGlows[i].Stop();
        }

        for (int i = 0; i < HintGlows.Length; i++) {
            HintGlows[i].Play("Hint_Show01");
            yield return new WaitForSeconds(1.0f/6.0f);
        }
    }

    /// <summary>
    /// Unity cannot start a coroutine on an inactive GameObject, so hiding is skipped while this UI
    /// is inactive.
    /// </summary>
    public void HideHints() {
        if (gameObject.activeSelf) {
            StartCoroutine(HideHintEnum());
        }
    }

    /// <summary>
    /// remainCount must be a valid index into HintGlows; the glow at that index plays its disappear
    /// clip.
    /// </summary>
    public void UseHint(int remainCount) {
        HintGlows[remainCount].Play("Hint_Glow_Disappear");
    }

    /// <summary>
    /// Waits for each glow to finish whatever it is playing, such as a disappear clip, then plays
    /// the hide clip on all of them. It waits on the last glow only before deactivating the row.
    /// </summary>
    IEnumerator HideHintEnum() {
        for (int i = 0; i < HintGlows.Length; i++) {
            while (HintGlows[i].isPlaying) {
                yield return null;
            }
        }

        for (int i = 0; i < HintGlows.Length; i++) {
            HintGlows[i].Play("Hint_Hide01");
        }

        while (HintGlows[HintGlows.Length-1].IsPlaying("Hint_Hide01")) {
            yield return null;
        }
        HintUI.SetActive(false);
    }
    
    /// <summary>
    /// Changes the button only while the UI is shown and only when the requested state differs, so
    /// repeated calls do not call SetHintShine again.
    /// </summary>
    public void ShineHintButton(bool shine) {
        if (IsShow) {
            if (shine != shineHintButton) {
                shineHintButton = shine;
                HintButton.SetHintShine(shine);
            }
        }
    }
    #endregion
}
