/*
 * Persistent coordinator that initializes game services and moves the player between stages,
 * connecting StageManager lookups to GamePlayer loading and MainUI display. Init spreads setup
 * over several frames and ends by loading the current stage or the puzzle selection screen.
 * Navigation methods (next, restart, left, right, select, daily) find a StageInfo, update music,
 * mode UI and title, then ask GamePlayer to load it. Several of them decide in the load callback
 * whether play starts at once. Daily play counts and resets are tracked per date string, and
 * callbacks queued in AdSuccessActions run on the next Update.
 */
using SoldeFen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the object survives scene loads after Start.
    /// </summary>
    public static GameManager Instance { get; private set; } = null;

    bool isInit = false;
    StageManager stageManager;
    UserData userData;

    GamePlayer game;
    MainUI ui;

    #region Local method
    static GamePlayer.voidDelNoArg changeDelegateNoArg;
    static GamePlayer.voidDelNoArg restartDelegateNoArg;
    static GamePlayer.voidDelNoArg prevDelegateNoArg;
    static GamePlayer.voidDelNoArg nextDelegateNoArg;
    static GamePlayer.voidDelNoArg selectDelegateNoArg;
    static GamePlayer.voidDelNoArg dailyDelegateNoArg;
    static GamePlayer.voidDelNoArg currentDelegateNoArg;
    static GamePlayer.voidDelNoArg leftDelegateNoArg;
    static GamePlayer.voidDelNoArg rightDelegateNoArg;
    static GamePlayer.voidDelNoArg resetDailyDelegateNoArg;

    /// <summary>
    /// Set when Init passes its guard; CheckTime measures from here.
    /// </summary>
    System.DateTime startTime = new System.DateTime();

    #endregion Local method
    #region Unity_Override

    private void Awake()
    {
        GameManager.Instance = this;
    }

    private void OnDestroy()
    {
        GameManager.Instance = null;
    }

    private void Start()
    {
        StartCoroutine(Init());
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Duration is logged in ticks of 100 nanoseconds, so 10,000 ticks is one millisecond.
    /// </summary>
    public void CheckTime(int tag)
    {
        System.DateTime endTime = System.DateTime.Now;
        System.TimeSpan duration = endTime - startTime;
        Debug.Log(tag + " : " + duration.Ticks);
    }

    private IEnumerator Init()
    {
        // Init's body runs at most once per instance; isInit is set after the first frame of
        // lookups.
        if(this.isInit == true)
        {
            yield break;
        }

        this.ui = GameObject.FindObjectOfType<MainUI>();
        this.game = GameObject.FindObjectOfType<GamePlayer>();
        // Yields split setup across frames; user data, quality, time and daily data come before
        // platform login and purchases, and notifications before the first stage loads.
        yield return null;

        isInit = true;

		startTime = System.DateTime.Now;
        
        this.userData = UserData.Instance;
        QualityManager.Init();
        TimeManager.Instance.Init();
        DailyPuzzleManager.Init();
        yield return null;

        
        PlatformDependent.Init();
        PlatformDependent.Login();
        GameIAPManager.Init();
        yield return null;

        
        LocalPushManager.StartGame();
        yield return null;

        this.LoadFirst();
        yield return null;
    }

    /// <summary>
    /// Waits frame end-of-frame ticks before hiding the loading indicator; zero or a negative count
    /// hides it without waiting.
    /// </summary>
    private IEnumerator HideLoadingAfterFrame(int frame)
    {
        while(frame > 0)
        {
            yield return new WaitForEndOfFrame();
            --frame;
        }

        ui.IndicatorUI.HideUI();
    }

    private void LoadFirst()
    {
        // The tutorial analytics name uses the one-based index padded to three digits, so StageIdx
        // 0 gives stage_001; the banner is shown only after loading and never during the tutorial.
        var infoNow = StageManager.Instance.FindCurrentStage();
        if (infoNow != null)
        {
            if (infoNow.mode == GameMode.Tutorial)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("tutorial:stage_{0:000}:load", infoNow.StageIdx + 1));
                if (GameIAPManager.IsAdFree == false)
                {
                    var sizeScreen = GameObject.FindObjectOfType<ScreenSizeByBanner>();
                    if (sizeScreen)
                    {
                        sizeScreen.SetSize(false);
                    }
                }
            }

            game.LoadFirst(infoNow, () =>
            {
                ui.ShowUIs(infoNow, 0, infoNow.mode != GameMode.Challenge);
                if (infoNow.mode != GameMode.Tutorial)
                {
                    if (GameIAPManager.IsAdFree == false)
                    {
                        SoldeFen.AdMob.Instance.ShowBanner();
                    }
                }                
            });

            if (infoNow.mode != GameMode.Tutorial)
            {
                ui.SetTitle(infoNow.GetTitleStr());
            }
        }
        else
        {
            // With no current stage the selection screen opens, with a banner unless ad-free.
            AudioManager.Instance.PlayUIBGM(GameMode.Basic);
            ui.ShowSelectPuzzleUI(true);
            if (GameIAPManager.IsAdFree == false)
            {
                SoldeFen.AdMob.Instance.ShowBanner();
            }
        }
    }

    public void NextStage()
    {
        StageInfo nextStageInfo = null;
        if (game)
        {
            if (game.StageInfo != null)
            {
                nextStageInfo = StageManager.Instance.FindNextStage(game.StageInfo);
            }

            if (nextStageInfo != null)
            {
                // Leaving the tutorial for a regular stage turns on the banner and its screen
                // size, unless ad-free.
                if (((game.StageInfo.mode == GameMode.Tutorial) && (nextStageInfo.mode != GameMode.Tutorial)))
                {
                    if (GameIAPManager.IsAdFree == false)
                    {
                        SoldeFen.AdMob.Instance.ShowBanner();
                        var sizeScreen = GameObject.FindObjectOfType<ScreenSizeByBanner>();
                        if (sizeScreen)
                        {
                            sizeScreen.SetSize(true);
                        }
                    }
                }

                var stageState = StageManager.Instance.GetStageState(nextStageInfo);

                // Daily Puzzle loss play
                if(DailyPuzzleManager.DailyPuzzleOpenNow == true)
                {
                    AudioManager.Instance.PlayUIBGM(nextStageInfo.mode);
                    ui.SetModeUI(nextStageInfo);
                    ui.SetTitle(nextStageInfo.GetTitleStr());

                    ui.ShowModeUI(nextStageInfo);                    
                    game.ChangeStage(nextStageInfo, () =>
                    {
                        MainUI.Instance.ShowUIs(nextStageInfo, 0f, false);
                    });
                }
                else
                {
                    // Normal stages start play inside the load callback; a failed Play is logged,
                    // and the restart button animates only outside the tutorial.
                    if (stageState == StageManager.StageState.Normal)
                    {
                        AudioManager.Instance.PlayUIBGM(nextStageInfo.mode);
                        ui.SetModeUI(nextStageInfo);
                        ui.HideCommonButtons();
                        if (((game.StageInfo.mode == GameMode.Tutorial) && (nextStageInfo.mode != GameMode.Tutorial)))
                        {
                            ui.TitleUI.ShowAnim();
                        }
                        ui.TitleUI.ToGame();
                        if (nextStageInfo.mode != GameMode.Tutorial)
                        {
                            ui.SetTitle(nextStageInfo.GetTitleStr());
                        }

                        ui.ShowModeUI(nextStageInfo);
                        game.ChangeStage(nextStageInfo, () =>
                        {
                            if (game.Play())
                            {
                                if (game.StageInfo.mode != GameMode.Tutorial)
                                {
                                    ui.RestartButton.ShowAnim();
                                }
                            }
                            else
                            {
                                Debug.LogError("play error");
                            }
                        });
                    }
                    else if (stageState == StageManager.StageState.Ad)
                    {
                        AudioManager.Instance.PlayUIBGM(nextStageInfo.mode);
                        ui.SetModeUI(nextStageInfo);
                        ui.SetTitle(nextStageInfo.GetTitleStr());

                        ui.ShowModeUI(nextStageInfo);
                        game.ChangeStage(nextStageInfo, () =>
                        {
                            MainUI.Instance.ShowUIs(nextStageInfo, 0f, false);
                        });
                    }
                }                
            }
            else
            {
                // With no next stage the selection screen opens, with clearSetName set to the
                // finished set.
                AudioManager.Instance.PlayUIBGM(game.StageInfo.mode);
                SelectPuzzleUI.clearSetName = game.StageInfo.SetName;
                ui.ShowSelectPuzzleUI(false);
            }
        }
    }

    /// <summary>
    /// StageManager.RestartStage picks the stage; while the daily puzzle is open it is shown
    /// without play, otherwise play starts once loaded, and null goes to selection.
    /// </summary>
    public void RestartGame()
    {
        StageInfo restartStageInfo = null;
        if (game)
        {
            if (game.StageInfo != null)
            {
                restartStageInfo = StageManager.Instance.RestartStage(game.StageInfo);
            }

            if (restartStageInfo != null)
            {
                AudioManager.Instance.PlayUIBGM(restartStageInfo.mode);
                this.ui.SetModeUI(restartStageInfo);

                if (DailyPuzzleManager.DailyPuzzleOpenNow == true)
                {
                    ui.SetTitle(restartStageInfo.GetTitleStr());
                    ui.ShowModeUI(restartStageInfo);
                    game.LoadRestart(restartStageInfo, () =>
                    {
                        MainUI.Instance.ShowUIs(restartStageInfo, 0f, false);
                    });
                }
                else
                {
                    ui.HideCommonButtons();
                    ui.TitleUI.ToGame();
                    game.LoadRestart(restartStageInfo, () =>
                    {
                        ui.ShowModeUI(restartStageInfo);
                        if (game.Play())
                        {
                            if (game.StageInfo.mode != GameMode.Tutorial)
                            {
                                ui.RestartButton.ShowAnim();
                            }
                        }
                        else
                        {
                            Debug.LogError("play error");
                        }
                    });
                }
            }
            else
            {
                AudioManager.Instance.PlayUIBGM(game.StageInfo.mode);
                ui.ShowSelectPuzzleUI(true);
            }
        }
    }

    /// <summary>
    /// UIs are shown right away, not in the empty load callback, so they do not wait for loading to
    /// finish.
    /// </summary>
    public void LoadCurrent()
    {
        var info = StageManager.Instance.FindCurrentStage();
        if (info != null)
        {
            game.LoadPrev(info, () =>
            {
            });
            ui.ShowUIs(info, 0f, false);

            if (info.mode != GameMode.Tutorial)
            {
                ui.SetTitle(info.GetTitleStr());
            }
        }
        else
        {
            ui.ShowSelectPuzzleUI(true);
        }
    }

    public void LoadChallenge()
    {
        var info = StageManager.Instance.FindLastChallengeStage();
        if (info != null)
        {
            game.LoadPrev(info, () =>
            {
            });
            ui.ShowUIs(info, 0f, false);

            ui.AddUIAnimation(ui.TitleText, 0f ,false, true);
            ui.SetTitle(info.GetTitleStr());
        }
        else
        {
            ui.ShowSelectPuzzleUI(true);
        }
    }

    /// <summary>
    /// direction only picks the load animation: true uses LoadNext, false LoadPrev.
    /// </summary>
    public void LoadBasic(bool direction)
    {
        var info = StageManager.Instance.FindLastBasicStage();
        if (info != null)
        {
            if (direction)
            {
                game.LoadNext(info, () =>
                {
                });
            }
            else
            {
                game.LoadPrev(info, () =>
                {
                });
            }
            ui.ShowUIs(info, 0f, false);

            ui.SetTitle(info.GetTitleStr());
        }
        else
        {
            ui.ShowSelectPuzzleUI(true);
        }
    }

    /// <summary>
    /// Returns null and changes nothing when there is no stage to the left; otherwise the UI is set
    /// before loading and the stage is returned to the caller.
    /// </summary>
    public StageInfo MoveLeft()
    {
        StageInfo left = StageManager.Instance.LeftStage(game.StageInfo);
        if(left == null)
        {
            return null;
        }
        
        ui.SetModeUI(left);
        ui.ShowModeUI(left);
        ui.SetTitle(left.GetTitleStr());
        game.LoadPrev(left, ()=> {
        });        

        return left;
    }

    public StageInfo MoveRight()
    {
        StageInfo right = StageManager.Instance.RightStage(game.StageInfo);
        if(right == null)
        {
            return null;
        }

        ui.SetModeUI(right);
        ui.ShowModeUI(right);
        ui.SetTitle(right.GetTitleStr());
        game.LoadNext(right, () => {
        });

        return right;
    }
                
    /// <summary>
    /// Only reloads when the current stage is in Daily mode.
    /// </summary>
    public void ResetDaily()
    {
        if(this.game != null)
        {
            if(this.game.StageInfo != null)
            {
                if(this.game.StageInfo.mode == GameMode.Daily)
                {
                    this.game.LoadRestart(this.game.StageInfo, () =>
                    {
                    });
                }                
            }
        }
    }

	/// <summary>
	/// If stage name and mode match the current unfinished stage, the game is kept and only the UI
	/// is shown again; otherwise the stage changes and UI appears after loading.
	/// </summary>
	public void SelectStage(StageInfo stageInfo)
	{
        if (stageInfo != null)
        {
            if (this.game.StageInfo != null && this.game.StageInfo.stage.name == stageInfo.stage.name && this.game.StageInfo.mode == stageInfo.mode && this.game.IsFinish == false)
            {
                ui.ShowUIs(stageInfo, 0f, false);
            }
            else
            {
                ui.SetModeUI(stageInfo);

                game.ChangeStage(stageInfo, () =>
                {
                    ui.ShowUIs(stageInfo, 0f, false);
                });
            }

            if (stageInfo.mode != GameMode.Tutorial)
            {
                ui.SetTitle(stageInfo.GetTitleStr());
                ui.TitleUI.ShowListbutton();
            }
            
        }
	}    

    /// <summary>
    /// Returns false after a popup when time is not synced, or when no daily StageInfo can be
    /// built; the invariant culture keeps the yyyyMMdd digits independent of locale.
    /// </summary>
    public bool LoadDaily()
    {
        if (!TimeManager.Instance.IsSync)
        {
            ui.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.ErrorTimeSyncStrKey));
            return false;
        }
        var time = TimeManager.Instance.SynchronizedTime;

		string dateStr = time.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);

        StageInfo dailyStageInfo = StageInfo.CreateDailyStageInfo(dateStr, time);
        if (dailyStageInfo == null)
        {
            return false;
        }

        MainUI.Instance.CenterButtons.SetInfo(dailyStageInfo);

        // 일퍼즐일 때
        if (DailyPuzzleManager.DailyPuzzlePossible == true)
        {
            game.ChangeStage(dailyStageInfo, () =>
            {
                
			});
        }
        else
        {
            string remainStr = StageManager.DailyPuzzleRemainStage(dateStr);
            StageData prevData = new StageData();
            prevData.Load(remainStr);

            if (!string.IsNullOrEmpty(remainStr))
            {
                this.game.LoadDailyRemain(dailyStageInfo, prevData, () => {
                });
            }
            else
            {
                this.game.LoadNext(dailyStageInfo, () => {
                });
            }
        }

        // The visit flag and analytics event are set only when the daily stage was built.
        DailyPuzzleManager.DailyPuzzleVisit = true;
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("daily:stage_{0:000}:load", dailyStageInfo.StageIdx + 1));
        return true;
    }

    /// <summary>
    /// playDelegate runs only after Play succeeds; the not-clear score is sent on every successful
    /// start.
    /// </summary>
    public void PlayDaily(voidDelNoArg playDelegate)
    {
        StageInfo stageInfo = this.game.StageInfo;

        string dateStr = stageInfo.dateStr;
        System.DateTime dateTime = stageInfo.dailyPuzzleDateTime;

        int playCount = StageManager.DailyPuzzlePlayCount(dateStr);
        // 광고를 봐서 다시 플레이 할 수 있는 지 판단하기 위해서 필요
        if(playCount > 0 || DailyPuzzleManager.TodayPlayedYet == false)
        {
            bool dailyReset = UserData.Instance.IsDailyReset(dateStr);
            if (dailyReset == true)
            {
                bool isPlayed = this.game.Play();
                if (isPlayed == true)
                {
                    StageManager.SetDailyPuzzlePlayCount(dateStr, playCount + 1);
                    UserData.Instance.UseDailyReset(dateStr);
                    DailyPuzzleManager.SendRank(dateTime.DayOfWeek, DailyPuzzleManager.DailyPuzzleNotClearScore);

                    if(playDelegate != null)
                    {
                        playDelegate.Invoke();
                    }
                }
            }
            else
            {
                MainUI.Instance.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.ErrorDailyPlayedStrKey));
            }
        }
        else
        {
            bool isPlayed = this.game.Play();
            if (isPlayed == true)
            {
                LocalPushManager.PlayDailyFirst();

                StageManager.SetDailyPuzzlePlayCount(dateStr, 1);
                DailyPuzzleManager.SendRank(dateTime.DayOfWeek, DailyPuzzleManager.DailyPuzzleNotClearScore);

                if(playDelegate != null)
                {
                    playDelegate.Invoke();
                }
            }
        }
    }

    private void GoToDailyPuzzle(string dateStr, System.DateTime dateTime)
    {
    }

    /// <summary>
    /// Runs queued actions in order and removes each after it runs; actions queued by a running
    /// action run in the same Update, and one that throws stays first and runs again next frame.
    /// </summary>
    private void Update()
    {
        if (this.AdSuccessActions.Count > 0)
        {
            while(this.AdSuccessActions.Count > 0)
            {
                this.AdSuccessActions[0].Invoke();
                this.AdSuccessActions.RemoveAt(0);
            }
        }
    }
    
    public static void LoadGameScene()
    {
    }

    #endregion Unity_Override

    /// <summary>
    /// UI is cleared even without a game; with one, tutorial progress returns to step 0 before
    /// LoadFirst picks the stage again.
    /// </summary>
    public void ResetTutorial()
    {
        this.ui.HideOption();
        this.ui.ClearMainUIs();
        this.ui.CommonButtons.HideAnim();
        this.ui.Separator.HideAnim();
        this.ui.TitleUI.HideAnim();

        if (this.game)
        {
            this.game.ClearAll();
            UserData.Instance.SetTutorialStep(0);
            this.LoadFirst();
        }
    }

    /// <summary>
    /// False when the main camera has no ambient occlusion component.
    /// </summary>
    public bool IsAOEnable
    {
        get
        {
            var ao = UnityEngine.Camera.main.GetComponent<UnityStandardAssets.CinematicEffects.AmbientOcclusion>();
            if (ao)
            {
                return ao.enabled;
            }

            return false;
        }
    }

    public void ZoomOut(float time)
    {
        if (this.game)
        {
            game.ZoomOut(time);
        }
    }

    public void BanishDown()
    {
        if (game)
        {
            game.DoBanishDown();
        }
    }

    public delegate void voidDelNoArg();
    public delegate void voidDelArgInfo(StageInfo info);

    public List<voidDelNoArg> AdSuccessActions = new List<voidDelNoArg>();

    #region utility
    /// <summary>
    /// del is called after delay seconds of scaled time; a null del throws when the timer ends.
    /// </summary>
    public void DoAfterSecond(float delay, voidDelNoArg del)
    {
        StartCoroutine(DoAfterSecondEnum(delay, del));
    }

    IEnumerator DoAfterSecondEnum(float delay, voidDelNoArg del)
    {
        yield return new WaitForSeconds(delay);

        del();
    }
    #endregion
}
