/*
 * MainUI is a scene singleton that decides which screen panels are visible from the current
 * GamePlayer's stage, mode and play state, in response to button clicks, purchases and the Escape
 * key. Most visibility changes are not applied at once: they go through AddUIAnimation into the
 * uiAnims queue, which holds one pending entry per panel. UpdateUiAnimation runs from Update each
 * frame, counts down each entry's delay and then calls the panel's show or hide method. Awake
 * switches the panel objects on, and Start, which runs after it, wires the button delegates.
 * playLockTime and pending TitleUI entries briefly block Play and other title actions while a
 * screen change is still under way.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; holds the most recently awoken MainUI.
    /// </summary>
    public static MainUI Instance;
    /// <summary>
    /// Switches the panel objects on, leaving DailyPuzzleUI and IndicatorUI off; from then on this
    /// class changes visibility through the panels' show and hide methods rather than SetActive.
    /// </summary>
    void Awake()
    {
        Instance = this;
        CommonButtons.gameObject.SetActive(true);
        TitleText.gameObject.SetActive(true);
        CenterButtons.gameObject.SetActive(true);
        RestartButton.gameObject.SetActive(true);
        GameUI.gameObject.SetActive(true);
        resultUI.gameObject.SetActive(true);
        dailyResultUI.gameObject.SetActive(true);
        DailyPuzzleUI.gameObject.SetActive(false);
        TutorialUI.gameObject.SetActive(true);
        LeftRightUI.gameObject.SetActive(true);
        IndicatorUI.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // Calls through Instance after destruction then see null rather than a destroyed
        // component.
        Instance = null;
    }

    /// <summary>
    /// False while any queued entry, show or hide, targets TitleUI; the entry leaves the queue once
    /// its delay has run out in UpdateUiAnimation, and the property turns true again.
    /// </summary>
    public bool IsButtonPossible
    {
        get
        {
            for (int i = 0; i < uiAnims.Count; i++)
            {
                if (uiAnims[i].ui == TitleUI)
                    return false;
            }
            return true;
        }
    }

    public ButtonUI RestartButton;

    public CenterButtonsUI CenterButtons;
    public CommonButtonsUI CommonButtons;
    public SelectPuzzleUI SelectPuzzleUI;
    public TitleUI TitleUI;
    public TitleTextUI TitleText;
    public DailyPuzzleUI DailyPuzzleUI;
    public GameUI GameUI;
    public BasicUI BasicUI;
    public ChallengeUI ChallengeUI;
    public CommonPopupUI CommonPopupUI;
    public OptionUI OptionUI;
    public LanguageUI LanguageUI;
    public StoreUI StoreUI;
    public GiftUI GiftUI;
    public AROnOffUI AROnOffUI;
    public ResultUI resultUI;
    public DailyResultUI dailyResultUI;

    public SeparatorUI Separator;

    public TutorialUI TutorialUI;
    public LeftRightUI LeftRightUI;

    public IndicatorUI IndicatorUI;
    public LockedStageUI LockedStageUI;

    public IngameStoreUI HintStore;
    public IngameStoreUI UndoStore;

    public BuyAllThemeButtonUI BuyAllThemeButtonStageList;
    public BuyThemeButtonUI BuyThemeButton;
    public BuyAllThemeButtonUI BuyAllThemeButtonGame;

    public DailyUnlockPopupUI DailyUnlockPopupUI;

    /// <summary>
    /// Filled lazily by the Game property; read directly only by methods that run after Game has
    /// been accessed.
    /// </summary>
    private GamePlayer game;

    /// <summary>
    /// -1 means unlocked; ShowUIs sets 0.1 seconds, UpdateUiAnimation counts it down each frame,
    /// and Play refuses to start while it is above zero.
    /// </summary>
    private float playLockTime = -1f;

    /// <summary>
    /// A pending visibility change for one panel: seconds left before it applies, the target state,
    /// and whether to animate or switch at once.
    /// </summary>
    private class UiAnimation
    {
        public BaseUI ui;
        public float delay;
        public bool isShow;
        public bool isAnim;

        public UiAnimation(BaseUI ui, float delay, bool isShow, bool isAnim)
        {
            this.ui = ui;
            this.delay = delay;
            this.isShow = isShow;
            this.isAnim = isAnim;
        }
    }
    /// <summary>
    /// AddUIAnimation replaces or cancels an existing entry for the same panel, so the list holds
    /// at most one entry per panel.
    /// </summary>
    private List<UiAnimation> uiAnims = new List<UiAnimation>();

    /// <summary>
    /// Finds the GamePlayer with FindObjectOfType on first use and caches it; if none exists the
    /// result is null and the search repeats on the next access.
    /// </summary>
    public GamePlayer Game
    {
        get
        {
            if (game == null)
            {
                game = FindObjectOfType<GamePlayer>();
            }
            return game;
        }
    }

    /// <summary>
    /// Runs after every Awake, so the referenced panels exist before their buttons get delegates.
    /// </summary>
    void Start()
    {
        RestartButton.SetDel(OnClickedRestartButton);
        TitleUI.listButton.SetDel(OnClickedStageListButton);
        TitleUI.backButton.SetDel(OnClickedStageBackButton);
        GameUI.DailyPuzzleBackButton.SetDel(OnClickedDailyBackButton);
        
        BuyAllThemeButtonGame.Init();
        BuyAllThemeButtonStageList.Init();
    }

    /// <summary>
    /// Allows a daily reset only on the main stage screen: center buttons visible, with neither the
    /// daily panel nor the game panel shown.
    /// </summary>
    public bool IsPossibleResetDaily()
    {
        if (this.DailyPuzzleUI.IsShow || this.GameUI.IsShow || !CenterButtons.IsShow)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Queues immediate hides of the center buttons, the in-game buy-all-theme button and the title
    /// text; LockedStageUI is hidden directly instead of through the queue.
    /// </summary>
    public void ClearMainUIs()
    {
        AddUIAnimation(CenterButtons, 0f, false, true);
        LockedStageUI.HideAnim();

        AddUIAnimation(BuyAllThemeButtonGame, 0f, false, true);
        AddUIAnimation(TitleText, 0f, false, true);
    }

    public void HideCommonButtons()
    {
        AddUIAnimation(CommonButtons, 0f, false, true);
        AddUIAnimation(Separator, 0f, false, true);
    }

    /// <summary>
    /// Starts the current stage only when no title transition, overlay panel or play lock is
    /// active.
    /// </summary>
    public void Play()
    {
        if (!IsButtonPossible) return;

        if (this.OptionUI.IsShow || this.StoreUI.IsShow || this.SelectPuzzleUI.IsShow
            || this.DailyUnlockPopupUI.IsShow || this.GiftUI.IsShow || this.LanguageUI.IsShow) return;

        if (playLockTime > 0) return;

        if (Game)
        {
            // Only a Normal stage is started; an Ad stage returns here, and any other state does
            // nothing.
            StageManager.StageState stageState = StageManager.Instance.GetStageState(Game.StageInfo);
            if (stageState == StageManager.StageState.Normal)
            {
                // Panels change only when Game.Play returns true; on a false result the screen
                // stays as it is.
                bool playFirst = Game.Play();
                
                if (playFirst)
                {
                    ClearMainUIs();
                    
                    AddUIAnimation(CommonButtons, 0f, false, true);
                    AddUIAnimation(Separator, 0f, false, true);
                    AddUIAnimation(this.LeftRightUI, 0f, false, true);
                    // The tutorial gets no restart button.
                    if (Game.StageInfo.mode != GameMode.Tutorial)
                    {
                        RestartButton.ShowAnim();
                    }

                    this.TitleUI.ToGame();
                }
            }
            else if (stageState == StageManager.StageState.Ad)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Ignores the click while the title, the game or the result panel is animating, then closes
    /// the result panel and main controls before opening the stage list.
    /// </summary>
    public void OnClickedStageListButton()
    {
        if (!IsButtonPossible || this.TitleUI.nowAnim) return;
        if (Game.IsAnimation) return;
        if (resultUI.IsAnim) return;

        resultUI.HideAnim();

        ClearMainUIs();

        StageSet stageSet = null;
        if (Game != null && Game.StageInfo != null)
        {
            // Plays the menu music that matches the current stage's mode.
            AudioManager.Instance.PlayUIBGM(Game.StageInfo.mode);
            stageSet = StageManager.Instance.GetStageSet(Game.StageInfo.SetName);
        }

        AnalyticsManager.Instance.StageListEvent();

        ShowSelectPuzzleUI(true);
    }

    /// <summary>
    /// Returns early if the list is already shown or animating, so a double click cannot open it
    /// twice.
    /// </summary>
    public void ShowSelectPuzzleUI(bool openTheme = true)
    {
        if (this.SelectPuzzleUI.IsShow || this.SelectPuzzleUI.IsAnim) return;
        
        StageSet stageSet = null;
        // Opens on the current stage's theme only when asked and a stage is loaded; otherwise
        // stageSet stays null.
        if (openTheme && Game && Game.StageInfo != null)
        {
            stageSet = StageManager.Instance.GetStageSet(Game.StageInfo.SetName);
        }
        // With no loaded stage the list opens in Basic mode.
        this.SelectPuzzleUI.ShowUI(Game && Game.StageInfo != null ? Game.StageInfo.mode : GameMode.Basic, IsTuto, stageSet);

        // The back button, and the hiding of the mode panels, only apply when there is a stage to
        // return to.
        if (Game && Game.StageInfo != null)
        {
            this.TitleUI.ShowBackButton();

            AddUIAnimation(this.ChallengeUI, 0f, false, true);
            AddUIAnimation(this.BasicUI, 0f, false, true);
        }

        AddUIAnimation(CommonButtons, 0f, false, true);
        AddUIAnimation(Separator, 0f, false, true);
        AddUIAnimation(this.LeftRightUI, 0f, false, true);
        AddUIAnimation(this.AROnOffUI, 0f, false, true);
    }


    /// <summary>
    /// After a full-screen panel closes, returns to the result panel if the game has finished, else
    /// to the stage screen after the given delay; with no stage it does nothing.
    /// </summary>
    public void AfterHideScreenUI(float delay)
    {
        if (Game && Game.StageInfo != null && Game.IsFinish)
        {
            resultUI.ShowAnim(game.StageInfo, delay);
        }
        else if (Game && Game.StageInfo != null)
        {
            ShowUIs(Game.StageInfo, delay);
        }
    }

    /// <summary>
    /// Shared by the title back button and the Escape key, which Update routes here; the first open
    /// panel in the order below handles the press.
    /// </summary>
    private void OnClickedStageBackButton()
    {
        // Ignored while AR is detecting a surface or placing the board.
        if (ARManager.Instance.state == ARManager.State.SurfaceDetection
            || ARManager.Instance.state == ARManager.State.SetPosition)
        {
            return;
        }

        if (!IsButtonPossible || this.TitleUI.nowAnim) return;

        if (this.SelectPuzzleUI.IsShow)
        {
            if (this.SelectPuzzleUI.IsAnim)
                return;

            if (Game.StageInfo == null)
                return;

            // A tutorial cannot leave the stage list with back.
            if (Game != null && Game.StageInfo != null && Game.StageInfo.mode == GameMode.Tutorial)
            {
                return;
            }

            this.SelectPuzzleUI.HideUI();

            this.TitleUI.ShowListbutton();

            // The 0.5 second delay lets the list hide before the stage screen reappears.
            AfterHideScreenUI(0.5f);
        }
        else if (this.OptionUI.IsShow)
        {
            if (this.OptionUI.IsAnim)
                return;

            HideOption();
            AfterHideScreenUI(0.5f);
        }
        else if (this.LanguageUI.IsShow)
        {
            if (this.LanguageUI.IsAnim)
                return;

            this.LanguageUI.HideAnim();
        }
        else if (this.StoreUI.IsShow)
        {
            if (this.StoreUI.IsAnim)
                return;

            HideStore();
            AfterHideScreenUI(0.5f);
        }
        else if (this.GiftUI.IsShow)
        {
            if (this.GiftUI.IsAnim)
                return;

            this.GiftUI.HidePopup();
        }
        else if (Game.IsPlay)
        {
            if (Game.StageInfo.mode == GameMode.Tutorial)
            {
                this.CommonPopupUI.ShowPopup(
                    LanguageManager.Instance.GetText(CommonPopupUI.MessageQuitStrKey), () => { Application.Quit(); });
                return;
            }

            if (game.StageInfo.mode == GameMode.Daily)
            {
                OnClickedDailyBackButton();
                return;
            }

            if (HintStore.IsShow)
            {
                HintStore.HideAnim();
                return;
            }
            if (UndoStore.IsShow)
            {
                UndoStore.HideAnim();
                return;
            }

            Game.Pause();
            RestartButton.HideAnim();

            this.TitleUI.FromGame();

            // The default zero delay queues the stage screen right away.
            ShowUIs(Game.StageInfo);

            this.GameUI.HideAnim();
        }
        else
        {
            // Not playing: the unlock popup blocks the key, and a result screen offers to quit the
            // app.
            if (this.DailyUnlockPopupUI.IsShow) return;
            
            if (resultUI.IsShow || dailyResultUI.IsShow)
            {
                this.CommonPopupUI.ShowPopup(
                    LanguageManager.Instance.GetText(CommonPopupUI.MessageQuitStrKey), () => { Application.Quit(); });
            }
            else if (DailyPuzzleUI.IsShow && CenterButtons.IsStateDaily)
            {
                // On the daily top screen, back returns the center buttons to the basic state, but
                // only before play, while paused or after finishing.
                if (Game.IsBeforePlay || Game.IsPause || game.IsFinish)
                {
                    CenterButtons.MoveToBasic();
                    return;
                }
            }
            else
            {
                // Elsewhere the quit popup appears only before play or while paused.
                if (Game.IsBeforePlay || Game.IsPause)
                {
                    this.CommonPopupUI.ShowPopup(
                        LanguageManager.Instance.GetText(CommonPopupUI.MessageQuitStrKey),
                        () => { Application.Quit(); });
                }
            }
        }
    }

    /// <summary>
    /// Asks for confirmation; confirming runs BackToDailyMain.
    /// </summary>
    private void OnClickedDailyBackButton()
    {
        this.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.MessageDailyGiveupStrKey), BackToDailyMain);
    }

    /// <summary>
    /// Needs a loaded stage; if GameManager.LoadDaily fails, the stage list stays as it is.
    /// </summary>
    public void OnClickedSelectPuzzleDailyButton()
    {
        if (this.SelectPuzzleUI.IsAnim) return;

        if (!Game || Game.StageInfo == null) return;
        
        bool isSuccess = GameManager.Instance.LoadDaily();
        if (isSuccess)
        {
            this.SelectPuzzleUI.HideUI();

            CenterButtons.SetStateDaily();
            CenterButtons.ShowAnim();

            this.DailyPuzzleUI.Init();
            
            AnalyticsManager.Instance.ScreenEvent("daily_top", game.StageInfo.dateStr, string.Empty);
            AnalyticsManager.Instance.DailyShowEvent(game.StageInfo.dateStr, game.StageInfo.stage.move);

            // The first-daily state moves from Not_Shown to Ignored once the daily screen opens;
            // any other state is left unchanged.
            if (UserData.Instance.FirstDailyState == FirstDailyState.Not_Shown)
            {
                UserData.Instance.SetDailyFirstState(FirstDailyState.Ignored);
            }

            // The 0.5 second delay lets the stage list finish hiding first.
            AddUIAnimation(Separator, 0.5f, true, true);
            AddUIAnimation(this.DailyPuzzleUI, 0.5f, true, true);

            this.TitleUI.HideBackButton();
        }
    }

    private void OnClickedRestartButton()
    {
        if (Game)
        {
            Game.Restart();
        }
    }

    /// <summary>
    /// Switches the title to its non-game layout before the result panel shows.
    /// </summary>
    public void ShowResult(StageInfo info, int fromStar, int moveCount)
    {
        this.TitleUI.FromGame();

        resultUI.ShowResult(info, fromStar, moveCount);
    }

    /// <summary>
    /// Hides the in-game controls directly instead of queuing them.
    /// </summary>
    public void HideForFinish()
    {
        RestartButton.HideAnim();
        GameUI.HideAnim();
        BasicUI.HideAnim();
        ChallengeUI.HideAnim();
        AROnOffUI.HideAnim();
    }

    public void ShowResultDaily(float clearTime)
    {
        dailyResultUI.ShowResult(clearTime);
    }

    /// <summary>
    /// Leaves a daily puzzle: pauses it if running, saves its current board for its date, and
    /// returns to the daily top screen.
    /// </summary>
    public void BackToDailyMain()
    {
        if (Game.IsPlay)
        {
            game.Pause();
        }

        // A finished puzzle is saved as not continuable; an unfinished one can be resumed.
        bool canContinue = game.IsFinish ? false : true;
        string stageText = game.CurrentStateStageData(canContinue).Save();
        StageManager.SaveDailyPuzzleRemainStage(game.StageInfo.dateStr, stageText);
        GameUI.HideAnim();

        DailyPuzzleUI.Init();
        DailyPuzzleUI.ShowAnim();

        AnalyticsManager.Instance.ScreenEvent("daily_top", game.StageInfo.dateStr, string.Empty);
        // Elapsed time is cut to whole seconds, so 12.8 is reported as 12.
        AnalyticsManager.Instance.DailyGiveupEvent(game.StageInfo.dateStr, game.StageInfo.stage.move, (int) game.ElapsedTime);

        // Refreshes the center buttons and locked-stage view from the current stage before queuing
        // them to show.
        CenterButtons.SetInfo(Game.StageInfo);
        LockedStageUI.SetInfo(Game.StageInfo);
        
        AddUIAnimation(CenterButtons, 0f, true, true);
        AddUIAnimation(Separator, 0f, true, true);
    }

    /// <summary>
    /// Reads the field game, not Game, so it is false until Game has been accessed once.
    /// </summary>
    private bool IsTuto
    {
        get { return game != null && game.StageInfo != null && game.StageInfo.mode == GameMode.Tutorial; }
    }

    /// <summary>
    /// Refreshes the stars (Challenge) or the clear mark (Basic) from saved data, then queues the
    /// matching mode panel to show and the other to hide; other modes hide both.
    /// </summary>
    public void SetModeUI(StageInfo stageInfo)
    {
        if (stageInfo.mode == GameMode.Challenge)
        {
            string stageName = stageInfo.stage.name;
            // Stars come from the stored best move count for this stage, turned into a star count
            // by StageManager.GetStar.
            int puzzlesMove = UserData.Instance.GetChallengeMove(stageName);
            int star = StageManager.Instance.GetStar(stageName, puzzlesMove);
            ChallengeUI.SetStar(star);

            AddUIAnimation(this.ChallengeUI, 0f, true, true);
            AddUIAnimation(this.BasicUI, 0f, false, true);
        }
        else if (stageInfo.mode == GameMode.Basic)
        {
            string stageName = stageInfo.stage.name;
            bool isClear = UserData.Instance.GetBasicClear(stageName);
            BasicUI.SetClear(isClear);

            AddUIAnimation(this.BasicUI, 0f, true, true);
            AddUIAnimation(this.ChallengeUI, 0f, false, true);
        }
        else
        {
            AddUIAnimation(this.BasicUI, 0f, false, true);
            AddUIAnimation(this.ChallengeUI, 0f, false, true);
        }
    }

    /// <summary>
    /// Same panel swap as SetModeUI without refreshing the stored stars or clear mark, plus the
    /// mode's menu music.
    /// </summary>
    public void ShowModeUI(StageInfo stageInfo)
    {
        if (stageInfo.mode == GameMode.Challenge)
        {
            AddUIAnimation(this.BasicUI, 0f, false, true);
            AddUIAnimation(this.ChallengeUI, 0f, true, true);
        }
        else if (stageInfo.mode == GameMode.Basic)
        {
            AddUIAnimation(this.BasicUI, 0f, true, true);
            AddUIAnimation(this.ChallengeUI, 0f, false, true);
        }
        else
        {
            AddUIAnimation(this.BasicUI, 0f, false, true);
            AddUIAnimation(this.ChallengeUI, 0f, false, true);
        }
            
        AudioManager.Instance.PlayUIBGM(stageInfo.mode);
    }
    
    /// <summary>
    /// Builds the stage screen as a cascade of queued shows. Example: delay 0, showTitleText true,
    /// Challenge, center buttons hidden: title text at 0, center buttons at 0.5, title, common
    /// buttons, separator, arrows, buy button and AR toggle at 1.0, mode panels at 1.2.
    /// </summary>
    public void ShowUIs(StageInfo info, float delay = 0f, bool showTitleText = false)
    {
        // A tutorial gets only the center buttons, plus the optional title text, and returns
        // without setting the play lock.
        if (info.mode == GameMode.Tutorial)
        {
            CenterButtons.SetInfo(info);
            
            if (showTitleText)
            {
                AddUIAnimation(this.TitleText, delay, true, true);
                delay += 0.5f;
            }
            AddUIAnimation(this.CenterButtons, delay, true, true);
            AudioManager.Instance.PlayUIBGM(info.mode);
            return;
        }

        if (showTitleText)
        {
            AddUIAnimation(this.TitleText, delay, true, true);
            delay += 0.5f;
        }
        if (info.mode == GameMode.Challenge || info.mode == GameMode.Basic)
        {
            CenterButtons.SetInfo(info);
            // If the center buttons are already visible, both their queue entry and the 0.5 second
            // step are skipped.
            if (!CenterButtons.IsShow)
            {
                AddUIAnimation(this.CenterButtons, delay, true, true);
                delay += 0.5f;
            }
        }
        
        AddUIAnimation(this.TitleUI, delay, true, true);
        AddUIAnimation(CommonButtons, delay, true, true);
        AddUIAnimation(Separator, delay, true, true);
        AddUIAnimation(this.LeftRightUI, delay, true, true);

        // For an unbought theme the buy button shows and the AR toggle moves down; otherwise the
        // buy button hides and the toggle moves up.
        if (!StageManager.Instance.IsThemePurchasedOrFree(info.SetName))
        {
            BuyAllThemeButtonGame.Init();

            AddUIAnimation(this.BuyAllThemeButtonGame, delay, true, true);
            AROnOffUI.SetPositionDown();
        }
        else
        {
            // The IsShow guard leaves in place a show that is queued for this button but has not
            // yet run.
            if (BuyAllThemeButtonGame.IsShow)
            {
                AddUIAnimation(this.BuyAllThemeButtonGame, 0f, false, true);
            }
            AROnOffUI.SetPositionUp();
        }
        AddUIAnimation(this.AROnOffUI, delay, true, true);

        // The mode panels arrive 0.2 seconds after the main controls.
        delay += 0.2f;
        
        if (info.mode == GameMode.Challenge)
        {
            string stageName = info.stage.name;
            int puzzlesMove = UserData.Instance.GetChallengeMove(stageName);
            int star = StageManager.Instance.GetStar(stageName, puzzlesMove);
            ChallengeUI.SetStar(star);
            
            AddUIAnimation(this.BasicUI, delay, false, true);
            AddUIAnimation(this.ChallengeUI, delay, true, true);
        }
        else if (info.mode == GameMode.Basic)
        {
            string stageName = info.stage.name;
            bool isClear = UserData.Instance.GetBasicClear(stageName);
            BasicUI.SetClear(isClear);
            
            AddUIAnimation(this.BasicUI, delay, true, true);
            AddUIAnimation(this.ChallengeUI, delay, false, true);
        }
        else
        {
            AddUIAnimation(this.BasicUI, delay, false, true);
            AddUIAnimation(this.ChallengeUI, delay, false, true);
        }
        
        LeftRightUI.Init(info);
        LockedStageUI.SetInfo(info);
        AudioManager.Instance.PlayUIBGM(info.mode);

        // When the daily puzzle has just opened, the unlock popup replaces the stage_top screen
        // event.
        if (DailyPuzzleManager.DailyPuzzleOpenNow)
        {
            DailyUnlockPopupUI.ShowPopup();
            
            AnalyticsManager.Instance.DailyUnlockedEvent();
        }
        else
        {
            AnalyticsManager.Instance.ScreenEvent("stage_top", info.analyticsKey, string.Empty);
        }

        // Blocks Play for about 0.1 seconds so the same input cannot start the stage while the
        // screen is still appearing.
        playLockTime = 0.1f;
    }

    public void SetTitle(string title)
    {
        this.TitleUI.SetTitle(title);
    }

    /// <summary>
    /// Switches to the daily top screen. The AR toggle and the daily panel are shown directly; the
    /// other panels are hidden through the queue.
    /// </summary>
    public void ShowDailyPuzzleUI()
    {
        AddUIAnimation(this.TitleText, 0f, false, true);
        AddUIAnimation(CommonButtons, 0f, false, true);
        AddUIAnimation(LeftRightUI, 0f, false, true);

        MainUI.Instance.AROnOffUI.SetPositionUp();
        MainUI.Instance.AROnOffUI.ShowAnim();

        LockedStageUI.HideAnim();

        this.DailyPuzzleUI.Init();
        this.DailyPuzzleUI.ShowAnim();

        // Uses the field game, which assumes Game has already been accessed.
        AnalyticsManager.Instance.ScreenEvent("daily_top", game.StageInfo.dateStr, string.Empty);
        AnalyticsManager.Instance.DailyShowEvent(game.StageInfo.dateStr, game.StageInfo.stage.move);
        if (UserData.Instance.FirstDailyState == FirstDailyState.Not_Shown)
        {
            UserData.Instance.SetDailyFirstState(FirstDailyState.Ignored);
        }
    }

    /// <summary>
    /// Opens the gift popup only when no title, game, stage-list, option or language animation is
    /// running and neither option nor language is open.
    /// </summary>
    public void ShowGift()
    {
        if (!IsButtonPossible || this.TitleUI.nowAnim) return;
        if (Game.IsAnimation) return;
        if (this.SelectPuzzleUI.IsAnim) return;
        if (this.OptionUI.IsShow || this.OptionUI.IsAnim) return;
        if (this.LanguageUI.IsShow || this.LanguageUI.IsAnim) return;

        this.GiftUI.InitBox();
        this.GiftUI.ShowPopup();
        
        AnalyticsManager.Instance.ScreenEvent("gift_top", true);
    }

    /// <summary>
    /// Replaces the stage screen with the options panel: closes the stage list, hides the mode
    /// panels, main controls and result panel, and keeps the back button available.
    /// </summary>
    public void ShowOption()
    {
        if (!IsButtonPossible || this.TitleUI.nowAnim) return;
        if (Game.IsAnimation) return;
        if (this.SelectPuzzleUI.IsAnim) return;
        if (this.OptionUI.IsShow || this.OptionUI.IsAnim) return;
        if (this.LanguageUI.IsShow || this.LanguageUI.IsAnim) return;

        if (this.SelectPuzzleUI.IsShow)
            this.SelectPuzzleUI.HideUI();

        this.TitleUI.ShowBackButton();

        AddUIAnimation(this.ChallengeUI, 0f, false, true);
        AddUIAnimation(this.BasicUI, 0f, false, true);

        AddUIAnimation(CommonButtons, 0f, false, true);
        AddUIAnimation(this.LeftRightUI, 0f, false, true);
        AddUIAnimation(Separator, 0f, false, true);
        AddUIAnimation(this.AROnOffUI, 0f, false, true);
        resultUI.HideAnim();

        if (Game != null && Game.StageInfo != null)
        {
            AudioManager.Instance.PlayUIBGM(Game.StageInfo.mode);
        }

        ClearMainUIs();
        
        OptionUI.ShowAnim();
        
        AnalyticsManager.Instance.ScreenEvent("setting_top", true);
    }

    /// <summary>
    /// Acts only when the panel is fully shown and not animating; callers follow it with
    /// AfterHideScreenUI to rebuild the screen.
    /// </summary>
    public void HideOption()
    {
        if (!OptionUI.IsShow || OptionUI.IsAnim) return;

        this.TitleUI.ShowListbutton();

        OptionUI.HideAnim();
    }

    /// <summary>
    /// Same transition as ShowOption but opens the store, with its own open-or-animating guard.
    /// </summary>
    public void ShowStore()
    {
        if (!IsButtonPossible || this.TitleUI.nowAnim) return;
        if (Game.IsAnimation) return;
        if (this.SelectPuzzleUI.IsAnim) return;
        if (this.StoreUI.IsShow || this.StoreUI.IsAnim) return;

        this.TitleUI.ShowBackButton();

        AddUIAnimation(this.ChallengeUI, 0f, false, true);
        AddUIAnimation(this.BasicUI, 0f, false, true);

        AddUIAnimation(CommonButtons, 0f, false, true);
        AddUIAnimation(this.LeftRightUI, 0f, false, true);
        AddUIAnimation(Separator, 0f, false, true);
        AddUIAnimation(this.AROnOffUI, 0f, false, true);
        resultUI.HideAnim();

        if (Game != null && Game.StageInfo != null)
        {
            AudioManager.Instance.PlayUIBGM(Game.StageInfo.mode);
        }

        ClearMainUIs();
        
        StoreUI.ShowAnim();
        
        AnalyticsManager.Instance.ScreenEvent("store_top", true);
    }

    /// <summary>
    /// Acts only when the store is fully shown and not animating; callers follow it with
    /// AfterHideScreenUI.
    /// </summary>
    public void HideStore()
    {
        if (!StoreUI.IsShow || StoreUI.IsAnim) return;

        this.TitleUI.ShowListbutton();

        StoreUI.HideAnim();
    }

    /// <summary>
    /// Merges a request with any pending entry for the same panel. The same direction only updates
    /// the delay and animation flag. The opposite direction removes the pending entry, and a new
    /// entry is added only if the panel's current state differs from the target. Example: a hidden
    /// panel with a pending show gets a hide request: the show is removed and nothing is added.
    /// </summary>
    public void AddUIAnimation(BaseUI ui, float delay, bool isShow, bool isAnim)
    {
        for (int i = 0; i < uiAnims.Count; i++)
        {
            if (uiAnims[i].ui == ui)
            {
                if (uiAnims[i].isShow != isShow)
                {
                    uiAnims.RemoveAt(i);
                    // Falls through to the state check below, so a cancel can still queue the new
                    // direction.
                    break;
                }

                uiAnims[i].delay = delay;
                uiAnims[i].isAnim = isAnim;
                return;
            }
        }

        if (ui.IsShow != isShow)
            uiAnims.Add(new UiAnimation(ui, delay, isShow, isAnim));
    }

    /// <summary>
    /// Removing an entry keeps the index in place, so the next entry is not skipped. A zero-delay
    /// entry applies on the next frame; at 60 fps a 0.5 second delay takes about 30 frames.
    /// </summary>
    void UpdateUiAnimation()
    {
        float dt = Time.deltaTime;

        for (int i = 0; i < uiAnims.Count;)
        {
            uiAnims[i].delay -= dt;
            if (uiAnims[i].delay <= 0)
            {
                BaseUI ui = uiAnims[i].ui;
                // When the entry applies, the panel may already be in the target state; it is
                // dropped without any call.
                if (ui.IsShow != uiAnims[i].isShow)
                {
                    if (uiAnims[i].isShow)
                    {
                        if (uiAnims[i].isAnim)
                            ui.ShowAnim();
                        else
                            ui.ShowImmediatly();
                    }
                    else
                    {
                        if (uiAnims[i].isAnim)
                            ui.HideAnim();
                        else
                            ui.HideImmediatly();
                    }
                }

                uiAnims.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        // Counts down until it goes below zero, then stops; for example 0.1 reaches about -0.007
        // after seven 60 fps frames.
        if (playLockTime >= 0)
            playLockTime -= Time.deltaTime;
    }

    /// <summary>
    /// The queue is processed before input, so changes queued this frame start next frame.
    /// </summary>
    void Update()
    {
        UpdateUiAnimation();
        
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // A popup with no cancel delegate is simply closed; any other case goes to the back
            // handler.
            if (CommonPopupUI.IsShow && CommonPopupUI.HasCancelDel == false)
            {
                CommonPopupUI.ClosePopup();
            }
            else
            {
                OnClickedStageBackButton();
            }
        }
    }

    /// <summary>
    /// If all themes are already owned, the button just hides; otherwise a successful purchase
    /// hides both buy buttons and refreshes an open stage list, and a failure shows the fail popup.
    /// </summary>
    public void OnClickedBuyAllThemeStageListButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        if (GameIAPManager.IsAllTheme)
        {
            AddUIAnimation(this.BuyAllThemeButtonStageList, 0f, false, true);
            return;
        }

        GameIAPManager.BuyAllTheme(() =>
        {
            AddUIAnimation(this.BuyAllThemeButtonStageList, 0f, false, true);
            AddUIAnimation(this.BuyThemeButton, 0f, false, true);

            if (this.SelectPuzzleUI.IsShow)
            {
                this.SelectPuzzleUI.UpdateData();
            }
        }, GameIAPManager.ShowPurchaseFailPopup);
    }

    /// <summary>
    /// On success the in-game buy button hides and the AR toggle moves up, matching ShowUIs' layout
    /// for an owned theme.
    /// </summary>
    public void OnClickedBuyAllThemeGameButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        if (GameIAPManager.IsAllTheme)
        {
            AddUIAnimation(this.BuyAllThemeButtonGame, 0f, false, true);
            return;
        }

        GameIAPManager.BuyAllTheme(() =>
        {
            AddUIAnimation(this.BuyAllThemeButtonGame, 0f, false, true);
            AROnOffUI.SetPositionUp();
        }, GameIAPManager.ShowPurchaseFailPopup);
    }

    /// <summary>
    /// After an ad-free purchase both buy-all-theme buttons are set up again through Init.
    /// </summary>
    public void OnClickedBuyAdFreeButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        if (GameIAPManager.IsAdFree)
        {
            return;
        }

        GameIAPManager.BuyAdFree(() =>
        {
            InitAllThemeButtonForAdFree();
        }, GameIAPManager.ShowPurchaseFailPopup);
    }

    public void InitAllThemeButtonForAdFree()
    {
        this.BuyAllThemeButtonStageList.Init();
        this.BuyAllThemeButtonGame.Init();
    }

    /// <summary>
    /// Works only while the stage list shows a theme; an owned theme just hides the button, and a
    /// purchase refreshes the list and its purchase buttons.
    /// </summary>
    public void OnClickedBuyThemeButton()
    {
        AudioManager.Instance.PlayButtonSound(ButtonSound.OK);

        if (!this.SelectPuzzleUI.IsShow) return;
        StageSet currentStageSet = this.SelectPuzzleUI.StageSet;
        if (currentStageSet == null) return;

        if (GameIAPManager.GetPurchased(currentStageSet.key))
        {
            AddUIAnimation(this.BuyThemeButton, 0f, false, true);
            return;
        }

        GameIAPManager.BuyStage(currentStageSet.key, () =>
        {
            this.SelectPuzzleUI.UpdateData();
            this.SelectPuzzleUI.UpdatePurchaseButtons(this.SelectPuzzleUI.StageSet);
        }, GameIAPManager.ShowPurchaseFailPopup);
    }

    public void OnClickedLockedStagePlayAdButton()
    {
        var stageSet = StageManager.Instance.GetStageSet(Game.StageInfo.SetName);
        // Integer division gives the first stage of the current row, counted from 1 and padded to
        // three digits: if StageInRow were 5, StageIdx 7 gives 7/5*5+1 = 6, so "key/006".
        var analyticsStageStr = string.Format("{0}/{1:000}", stageSet.analyticsKey,
            Game.StageInfo.StageIdx / StageManager.StageInRow * StageManager.StageInRow + 1);

        AnalyticsManager.Instance.UnlockStageEvent(stageSet.analyticsKey, Game.StageInfo.StageIdx);
        // OpenStage is passed as the callback of the ad video.
        GameAdManager.Instance.ShowAdVideo("OPEN_STAGE2", "UNLOCK", "free_stage",
            analyticsStageStr, string.Empty, OpenStage, true);
    }

    /// <summary>
    /// Records the watched ad for this stage in user data, refreshes the center buttons and
    /// locked-stage view, and highlights the play button.
    /// </summary>
    private void OpenStage()
    {
        StageSet stageSet = StageManager.Instance.GetStageSet(Game.StageInfo.SetName);
        UserData.Instance.ShowStageAd(stageSet, Game.StageInfo.StageIdx);
        CenterButtons.SetInfo(Game.StageInfo);
        LockedStageUI.SetInfo(Game.StageInfo);
        
        CenterButtons.SetPlayButtonShine();
    }

    /// <summary>
    /// Rebuilds the title from the current stage; with no stage loaded the title stays as it is.
    /// </summary>
    public void UpdateTitleText()
    {
        if (Game && Game.StageInfo != null)
        {
            string newTitle = Game.StageInfo.GetTitleStr();
            SetTitle(newTitle);
        }
    }
}
