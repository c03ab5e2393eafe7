/*
 * Sends every gameplay and UI event to up to four analytics back ends: the unqualified
 * GameAnalytics class (called "the tracer" below), GameAnalyticsSDK, the googleAnalytics component
 * and Firebase. Each public method formats the same facts into each service's own naming scheme.
 * One component survives scene loads and is reached through the static Instance, which Awake sets
 * and OnDestroy clears. Awake starts the tracer and the Google Analytics session before any hit is
 * sent, then records the current and first-run versions. Screen views update currentScreen in
 * place; StackCurrentScreen saves a copy, and PopScreenStack later re-reports it to each service
 * whose screen has changed.
 */
using Firebase.Analytics;
using LoginBonus.Home.Daily;
using System;
using System.Collections;
using System.Collections.Generic;
using Toast.Analytics;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Snapshot of the screen last reported to each service. The _fb pair mirrors the Firebase call
    /// and the _ga pair the Google Analytics call. They are kept apart because ScreenEventFirebase
    /// and ScreenEventGoogleAnalytics each update only their own pair.
    /// </summary>
    public class ScreenState
    {
        public string screen_fb = string.Empty;
        public string screen_ga = string.Empty;
        public string detail_fb = string.Empty;
        public string detail_ga = string.Empty;

        /// <summary>
        /// Copies all four strings into a new object. StackCurrentScreen needs this because the
        /// ScreenEvent methods overwrite currentScreen's fields in place, so pushing the live
        /// object would make every stack entry change with it.
        /// </summary>
        public ScreenState Clone()
        {
            return new ScreenState
            {
                screen_fb = screen_fb,
                screen_ga = screen_ga,
                detail_fb = detail_fb,
                detail_ga = detail_ga
            };
        }
    }

    /// <summary>
    /// Passed to initializeSdk together with appKey, in the order appKey then companyId; neither is
    /// read anywhere else.
    /// </summary>
    private static readonly string companyId = "YOUR_COMPANY_ID";
    private static readonly string appKey = "YOUR_APP_KEY";
    /// <summary>
    /// Set by Awake and cleared by OnDestroy, so Instance reads null before the component wakes and
    /// after it is destroyed.
    /// </summary>
    private static AnalyticsManager instance;
    public static AnalyticsManager Instance { get { return instance; } }
    /// <summary>
    /// Last screen reported to each service; PopScreenStack compares popped entries against it so
    /// it sends no view for a screen that is already current.
    /// </summary>
    private ScreenState currentScreen = new ScreenState();
    /// <summary>
    /// Saved screens in last-in-first-out order; entries are pushed only by StackCurrentScreen and
    /// popped only by PopScreenStack.
    /// </summary>
    private Stack<ScreenState> screenStack = new Stack<ScreenState>();

    /// <summary>
    /// Every Google Analytics hit goes through this component, so it must be assigned before Awake
    /// runs Init; an unassigned reference makes InitGoogleAnalytics and each event method throw.
    /// </summary>
    public GoogleAnalyticsV4 googleAnalytics;

    /// <summary>
    /// Debug mode is switched off before initialisation. A nonzero return from initializeSdk counts
    /// as failure and skips attaching the user ID, with no retry.
    /// </summary>
    private void InitGameAnalytics()
    {
        GameAnalytics.setDebugMode(false);

        int ret = GameAnalytics.initializeSdk(appKey, companyId, Application.version, true);

        if (ret != 0)
            return;

        GameAnalytics.setUserId(UserData.UserId, false);
    }
    private void InitGoogleAnalytics()
    {
        // The session is started first so that the ad-free dimension hit that follows is sent
        // inside it; dimension 1 gets the lowercase "true" or "false" from
        // GameIAPManager.IsAdFree.
        googleAnalytics.StartSession();
        if (GameIAPManager.IsAdFree)
            SetAdFreeDimension("true");
        else
            SetAdFreeDimension("false");
    }
    /// <summary>
    /// Pass-through for callers outside this class; the property name and value reach Firebase
    /// unchanged.
    /// </summary>
    public void Firebase_UserProperties(string name, string property)
    {
        FirebaseAnalytics.SetUserProperty(name, property);
    }

    /// <summary>
    /// DontDestroyOnLoad keeps this object alive across scene loads. Init must run before
    /// CheckVersion, because CheckVersion ends in SetVersionDimension, a Google Analytics hit that
    /// needs the session InitGoogleAnalytics starts.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        instance = this;

        Init();
        CheckVersion();
    }
    /// <summary>
    /// Works out the first version the player ran and stores it once under FirstVersionKey. When
    /// nothing is stored yet, an existing saved user-data key yields "old"; otherwise the current
    /// Application.version is stored. Example: a fresh install of 1.4 stores "1.4"; after an update
    /// to 1.5, dimension 8 reports "1.5" and dimension 9 still reports "1.4".
    /// </summary>
    private void CheckVersion()
    {
        string firstVersion = string.Empty;
        if (!PlayerPrefs.HasKey(FirstVersionKey))
        {
            if(PlayerPrefs.HasKey(UserDataSaveLoad.UserDataKey))
            {
                firstVersion = "old";
            }
            else
            {
                firstVersion = Application.version;
            }
            PlayerPrefs.SetString(FirstVersionKey, firstVersion);
        }
        else
        {
            firstVersion = PlayerPrefs.GetString(FirstVersionKey);
        }

        SetVersionDimension(Application.version, firstVersion);
    }
    /// <summary>
    /// Static, so it is already initialised when CheckVersion reads it from Awake, even though it
    /// is declared further down.
    /// </summary>
    private static string FirstVersionKey = "FIRST_VERSION";

    private void OnDestroy()
    {
        // Clears the static reference so Instance never hands out a destroyed component; code
        // reaching Instance after this gets null.
        instance = null;
    }
  
    
    private void Init()
    {
        InitGameAnalytics();
        InitGoogleAnalytics();
    }
    /// <summary>
    /// Mirrors Unity's pause callback onto the tracer: pausing reports deactivation and resuming
    /// reports activation.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused)
            GameAnalytics.traceDeactivation();
        else
            GameAnalytics.traceActivation();
    }

    /// <summary>
    /// Records a purchase with the tracer and as a Google Analytics item hit. The item name doubles
    /// as the SKU, the category is empty and the quantity is fixed at 1. Metrics 3 and 4 are set by
    /// hand because GACommonCustom has no ItemHitBuilder overload, so this hit carries no AR
    /// dimension 7.
    /// </summary>
    public void PurchaseEvent(string transactionID, string itemName, float price, string currency)
    {
        GameAnalytics.tracePurchase(itemName, price, price, currency, UserData.Instance.LevelForAnalytics);

        googleAnalytics.LogItem(new ItemHitBuilder()
            .SetTransactionID(transactionID)
            .SetName(itemName)
            .SetSKU(itemName)
            .SetCategory(string.Empty)
            .SetPrice(price)
            .SetQuantity(1)
            .SetCurrencyCode(currency)
            .SetCustomMetric(3, (float)UserData.Instance.BasicLevel)
            .SetCustomMetric(4, (float)UserData.Instance.ChallengeLevel));
    }

    /// <summary>
    /// Pushes a copy of currentScreen. Pair each call with a later PopScreenStack so the screen
    /// shown now can be reported again when the player returns to it.
    /// </summary>
    public void StackCurrentScreen()
    {
        screenStack.Push(currentScreen.Clone());
    }
    /// <summary>
    /// Restores the most recently saved screen; an empty stack returns without sending anything.
    /// Each service is re-reported only if its screen or detail differs from what it shows now, and
    /// those report calls set currentScreen to the popped values. Example: with saved {fb "shop",
    /// ga "shop"} and current {fb "popup", ga "shop"}, only Firebase gets a new screen view.
    /// </summary>
    public void PopScreenStack()
    {
        // empty
        if (screenStack.Count == 0)
            return;

        var pop = screenStack.Pop();
        if(currentScreen.screen_fb != pop.screen_fb || currentScreen.detail_fb != pop.detail_fb)
            ScreenEventFirebase(pop.screen_fb, pop.detail_fb);
        if (currentScreen.screen_ga != pop.screen_ga || currentScreen.detail_ga != pop.detail_ga)
            ScreenEventGoogleAnalytics(pop.screen_ga, pop.detail_ga);
    }

    /// <summary>
    /// Adds the fields that ordinary Google Analytics hits share: metric 3 is BasicLevel, metric 4
    /// is ChallengeLevel, and dimension 7 is IsOnAR as "true" or "false" (bool.ToString gives
    /// "True", which is lowered). The values are read while the hit is built, so they reflect the
    /// state at the moment of the event.
    /// </summary>
    AppViewHitBuilder GACommonCustom(AppViewHitBuilder builder)
    {
        return builder
            .SetCustomMetric(3, (float)UserData.Instance.BasicLevel)
            .SetCustomMetric(4, (float)UserData.Instance.ChallengeLevel)
            .SetCustomDimension(7, ARManager.Instance.IsOnAR.ToString().ToLower());
    }

    /// <summary>
    /// Adds the same three fields as the AppViewHitBuilder overload, for event hits.
    /// </summary>
    EventHitBuilder GACommonCustom(EventHitBuilder builder)
    {
        return builder
            .SetCustomMetric(3, (float)UserData.Instance.BasicLevel)
            .SetCustomMetric(4, (float)UserData.Instance.ChallengeLevel)
            .SetCustomDimension(7, ARManager.Instance.IsOnAR.ToString().ToLower());
    }

    /// <summary>
    /// Reports a plain screen to both services and clears both detail fields, so a later
    /// PopScreenStack compares against a screen with no detail. The Google Analytics name is the
    /// screen with a "/" prefix, so "home" becomes "/home"; passing usingMetric as false leaves out
    /// the GACommonCustom fields. Firebase gets the literal "null" as its screen name and the
    /// screen as its class.
    /// </summary>
    public void ScreenEvent(string screen, bool usingMetric = true)
    {
        if (usingMetric)
            googleAnalytics.LogScreen(GACommonCustom(new AppViewHitBuilder().SetScreenName("/" + screen)));
        else
            googleAnalytics.LogScreen(new AppViewHitBuilder().SetScreenName("/" + screen));
        FirebaseAnalytics.SetCurrentScreen("null", screen);

        currentScreen.screen_fb = screen;
        currentScreen.screen_ga = screen;
        currentScreen.detail_fb = string.Empty;
        currentScreen.detail_ga = string.Empty;
    }
    /// <summary>
    /// Updates only the Firebase half of currentScreen. The detail becomes Firebase's screen name
    /// and the screen becomes its class, and an empty or null detail is sent as the string "null".
    /// The Google Analytics half is left alone, which is what lets PopScreenStack re-report the two
    /// services separately.
    /// </summary>
    public void ScreenEventFirebase(string screen, string detail_fb)
    {
        FirebaseAnalytics.SetCurrentScreen(string.IsNullOrEmpty(detail_fb) ? "null" : detail_fb, screen);

        currentScreen.screen_fb = screen;
        currentScreen.detail_fb = detail_fb;
    }
    /// <summary>
    /// Google Analytics-only counterpart. The detail is appended straight to the screen name, so
    /// screen "stage" with detail "/basic" gives "/stage/basic"; any separator must already be part
    /// of detail_ga.
    /// </summary>
    public void ScreenEventGoogleAnalytics(string screen, string detail_ga)
    {
        googleAnalytics.LogScreen(GACommonCustom(new AppViewHitBuilder().SetScreenName("/" + screen + detail_ga)));

        currentScreen.screen_ga = screen;
        currentScreen.detail_ga = detail_ga;
    }

    /// <summary>
    /// Like ScreenEventGoogleAnalytics, but adds one custom dimension to this hit. That dimension
    /// is not stored in currentScreen, so a later PopScreenStack re-report sends the screen without
    /// it.
    /// </summary>
    public void ScreenEventGoogleAnalyticsWithDimension(string screen, string detail_ga, int dimension_id, string dimension_desc)
    {
        googleAnalytics.LogScreen(GACommonCustom(new AppViewHitBuilder().SetScreenName("/" + screen + detail_ga).SetCustomDimension(dimension_id, dimension_desc)));

        currentScreen.screen_ga = screen;
        currentScreen.detail_ga = detail_ga;
    }

    /// <summary>
    /// Reports one screen to both services with separate details and overwrites all four fields of
    /// currentScreen, so afterward neither service differs from it.
    /// </summary>
    public void ScreenEvent(string screen, string detail_fb, string detail_ga)
    {
        googleAnalytics.LogScreen(GACommonCustom(new AppViewHitBuilder().SetScreenName("/" + screen + detail_ga)));
        FirebaseAnalytics.SetCurrentScreen(string.IsNullOrEmpty(detail_fb) ? "null" : detail_fb, screen);

        currentScreen.screen_fb = screen;
        currentScreen.screen_ga = screen;
        currentScreen.detail_fb = detail_fb;
        currentScreen.detail_ga = detail_ga;
    }

    /// <summary>
    /// Tutorial starts share the "stage" Google Analytics category with challenge starts and differ
    /// only in their label. The label joins analyticsKey and a three-digit index, so key "forest"
    /// with index 7 gives "forest/007". The Firebase event name embeds the index, so index 2 logs
    /// "tutorial2_start".
    /// </summary>
    public void StageStartTutorialEvent(string themeName, string analyticsKey, int stageIdx)
    {
        // The tracer value is 0 for starts; clear events pass a count in this position.
        GameAnalytics.traceEvent("STAGE_START", "STAGE_START_TUTORIAL", themeName, stageIdx.ToString(), 0, UserData.Instance.LevelForAnalytics);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("tutorial:stage_{0:000}:start", stageIdx));
        string action = string.Format("{0}/{1:000}", analyticsKey, stageIdx);
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("stage").SetEventAction("play").SetEventLabel(action)));

        FirebaseAnalytics.LogEvent(string.Format("tutorial{0}_start", stageIdx));
    }
    /// <summary>
    /// For GameAnalyticsSDK, spaces in the theme name become underscores and the name is lowered,
    /// so "Deep Sea" becomes progression "theme_deep_sea_basic" with stage "stage_007" for index 7.
    /// Google Analytics uses category "stage_basic" and Firebase uses "stage_start_basic", keeping
    /// basic starts apart from challenge starts in every service.
    /// </summary>
    public void StageStartBasicEvent(string themeName, string analyticsKey, int stageIdx)
    {
        GameAnalytics.traceEvent("STAGE_START", "STAGE_START_BASIC", themeName, stageIdx.ToString(), 0, UserData.Instance.LevelForAnalytics);

        string theme = themeName.Replace(' ', '_').ToLower();
        string themeforAnalytics = string.Format("theme_{0}_basic", theme);
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, themeforAnalytics, string.Format("stage_{0:000}", stageIdx), 0);
        string action = string.Format("{0}/{1:000}", analyticsKey, stageIdx);
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("stage_basic").SetEventAction("play").SetEventLabel(action)));
        FirebaseAnalytics.LogEvent("stage_start_basic", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
        });
    }
    /// <summary>
    /// Challenge counterpart of StageStartBasicEvent: the formatting is the same but without the
    /// _basic suffix, and the tracer subcategory is STAGE_START_MAIN.
    /// </summary>
    public void StageStartChallengeEvent(string themeName, string analyticsKey, int stageIdx)
    {
        GameAnalytics.traceEvent("STAGE_START", "STAGE_START_MAIN", themeName, stageIdx.ToString(), 0, UserData.Instance.LevelForAnalytics);
        string theme = themeName.Replace(' ', '_').ToLower();
        string themeforAnalytics = string.Format("theme_{0}", theme);
        // Builds the same theme and stage strings as StageCompleteChallengeEvent, so the start and
        // complete progression events carry matching names.
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, themeforAnalytics, string.Format("stage_{0:000}", stageIdx), 0);
        string action = string.Format("{0}/{1:000}", analyticsKey, stageIdx);
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("stage").SetEventAction("play").SetEventLabel(action)));
        FirebaseAnalytics.LogEvent("stage_start", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
        });
    }

    /// <summary>
    /// Restarts reach Firebase only; the tracer, GameAnalyticsSDK and Google Analytics receive
    /// nothing.
    /// </summary>
    public void StageRestartBasicEvent(string analyticsKey, int stageIdx)
    {
        FirebaseAnalytics.LogEvent("stage_restart_basic", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
        });
    }
    public void StageRestartChallengeEvent(string analyticsKey, int stageIdx)
    {
        FirebaseAnalytics.LogEvent("stage_restart", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
        });
    }

    /// <summary>
    /// Daily starts are labelled by date rather than by stage. dateStr is both the Google Analytics
    /// label and the Firebase date parameter, and difficulty goes only to Firebase. The design
    /// event has the form daily:stage_NNN:start, for example "daily:stage_012:start" for index 12.
    /// </summary>
    public void StageStartDailyEvent(string themeName, int stageIdx, string dateStr, int difficulty)
    {
        GameAnalytics.traceEvent("STAGE_START", "STAGE_START_DAILY", themeName, stageIdx.ToString(), 0, UserData.Instance.LevelForAnalytics);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("daily:stage_{0:000}:start", stageIdx));
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("daily").SetEventAction("play").SetEventLabel(dateStr)));

        FirebaseAnalytics.LogEvent("daily_start", new Parameter[]
        {
            new Parameter("date", dateStr),
            new Parameter("difficulty", difficulty),
        });
    }

    /// <summary>
    /// The tracer gets moveCount as its value, and Google Analytics gets the time in category
    /// "in-stage". rotateCount reaches only Firebase. Firebase events exist only for indexes 1 and
    /// 2; any other tutorial index still reaches the other services but not Firebase.
    /// </summary>
    public void StageCompleteTutorialEvent(string themeName, string analyticsKey, int stageIdx, int moveCount, int rotateCount, int time)
    {
        GameAnalytics.traceEvent("STAGE_CLEAR", "STAGE_CLEAR_TUTORIAL", themeName, stageIdx.ToString(), moveCount, UserData.Instance.LevelForAnalytics);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("tutorial:stage_{0:000}:complete", stageIdx));
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("in-stage").SetEventAction("complete").SetEventValue(time)));

        if(stageIdx == 1)
        {
            FirebaseAnalytics.LogEvent("tutorial1_complete", new Parameter[]
            {
                new Parameter("value", time),
            });
        }
        else if(stageIdx == 2)
        {
            FirebaseAnalytics.LogEvent("tutorial2_complete", new Parameter[]
            {
                    new Parameter("num_rotate", rotateCount),
                    new Parameter("value", time),
            });
        }
    }
    /// <summary>
    /// Uses the same theme and stage names as StageStartBasicEvent. The time becomes both the
    /// progression score and the Google Analytics event value. Dimension 3 carries isFirstPlay as
    /// "true" or "false", and metric 1 carries the move count.
    /// </summary>
    public void StageCompleteBasicEvent(string themeName, string analyticsKey, int stageIdx, int moveCount, int time, bool isFirstPlay, string averageStarTier)
    {
        GameAnalytics.traceEvent("STAGE_CLAER", "STAGE_CLAER_BASIC", themeName, stageIdx.ToString(), moveCount, UserData.Instance.LevelForAnalytics);

        string theme = themeName.Replace(' ', '_').ToLower();
        string themeforAnalytics = string.Format("theme_{0}_basic", theme);
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, themeforAnalytics, string.Format("stage_{0:000}", stageIdx), time);
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory("in-stage_basic")
            .SetEventAction("complete")
            .SetEventValue(time)
            .SetCustomDimension(3, isFirstPlay.ToString().ToLower())
            .SetCustomMetric(1,  (float)moveCount)));
        FirebaseAnalytics.LogEvent("stage_complete_basic", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
            new Parameter("move", moveCount),
            new Parameter("value", time),
        });
    }
    /// <summary>
    /// Adds star data to the challenge completion. Dimensions 4 and 5 hold the star counts before
    /// and after as text, and metric 2 repeats the after-count as a number.
    /// </summary>
    public void StageCompleteChallengeEvent(string themeName, string analyticsKey, int stageIdx, int moveCount, int starCountBefore, int starCountNow, int time, bool isFirstPlay, string averageStarTier)
    {
        GameAnalytics.traceEvent("STAGE_CLAER", "STAGE_CLAER_MAIN", themeName, stageIdx.ToString(), moveCount, UserData.Instance.LevelForAnalytics);

        string theme = themeName.Replace(' ', '_').ToLower();
        string themeforAnalytics = string.Format("theme_{0}", theme);
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, themeforAnalytics, string.Format("stage_{0:000}", stageIdx), time);
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory("in-stage")
            .SetEventAction("complete")
            .SetEventValue(time)
            .SetCustomDimension(3, isFirstPlay.ToString().ToLower())
            .SetCustomDimension(4, starCountBefore.ToString())
            .SetCustomDimension(5, starCountNow.ToString())
            .SetCustomMetric(1,  (float)moveCount)
            .SetCustomMetric(2,  (float)starCountNow)));
        FirebaseAnalytics.LogEvent("stage_complete", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
            new Parameter("move", moveCount),
            new Parameter("value", time),
        });
    }
    /// <summary>
    /// The tracer value here is score, and the design event carries time as its value. In the
    /// Firebase event the difficulty parameter is filled from stageMove, alongside the move count
    /// and the time.
    /// </summary>
    public void StageCompleteDailyEvent(string themeName, int stageIdx, int stageMove, string dateStr, int score, int moveCount, int time)
    {
        GameAnalytics.traceEvent("STAGE_CLAER", "STAGE_CLAER_DAILY", themeName, stageIdx.ToString(), score, UserData.Instance.LevelForAnalytics);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("daily:stage_{0:000}:complete", stageIdx), time);
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory("in-daily")
            .SetEventAction("complete")
            .SetEventValue(time)
            .SetCustomMetric(1,  (float)moveCount)));
        FirebaseAnalytics.LogEvent("daily_complete", new Parameter[]
        {
            new Parameter("date", dateStr),
            new Parameter("difficulty", stageMove),
            new Parameter("move", moveCount),
            new Parameter("value", time),
        });
    }

    /// <summary>
    /// Resets send the tracer a value of 0 and send Google Analytics the elapsed time; the move
    /// count goes only to Firebase.
    /// </summary>
    public void StageResetBasicEvent(string themeName, string analyticsKey, int stageIdx, int moveCount, int time, bool isFirstPlay)
    {
        GameAnalytics.traceEvent("STAGE_RETRY", "STAGE_RETRY_BASIC", themeName, stageIdx.ToString(), 0, UserData.Instance.LevelForAnalytics);

        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory("in-stage_basic")
            .SetEventAction("reset")
            .SetEventValue(time)
            .SetCustomDimension(3, isFirstPlay.ToString().ToLower())));
        FirebaseAnalytics.LogEvent("stage_reset_basic", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
            new Parameter("move", moveCount),
            new Parameter("value", time),
        });
    }
    /// <summary>
    /// Challenge counterpart of StageResetBasicEvent, with subcategory STAGE_RETRY_MAIN and
    /// unsuffixed names.
    /// </summary>
    public void StageResetChallengeEvent(string themeName, string analyticsKey, int stageIdx, int moveCount, int time, bool isFirstPlay)
    {
        GameAnalytics.traceEvent("STAGE_RETRY", "STAGE_RETRY_MAIN", themeName, stageIdx.ToString(), 0, UserData.Instance.LevelForAnalytics);

        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory("in-stage")
            .SetEventAction("reset")
            .SetEventValue(time)
            .SetCustomDimension(3, isFirstPlay.ToString().ToLower())));
        FirebaseAnalytics.LogEvent("stage_reset", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
            new Parameter("move", moveCount),
            new Parameter("value", time),
        });
    }

    /// <summary>
    /// The Nookay case reaches only Google Analytics, labelled "nookay"; StageUndoOkay below also
    /// informs the tracer and Firebase. isBasic picks the category so the hit is grouped with the
    /// other events of the same mode.
    /// </summary>
    public void StageUndoNookay(bool isBasic, int time, bool isFirstPlay)
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory(isBasic ? "in-stage_basic" : "in-stage")
            .SetEventAction("undo")
            .SetEventLabel("nookay")
            .SetEventValue(time)
            .SetCustomDimension(3, isFirstPlay.ToString().ToLower())));
    }
    /// <summary>
    /// isBasic selects the basic or challenge name in all three services at once. For example,
    /// false gives USE_ITEM_UNDO, "in-stage" and "stage_undo".
    /// </summary>
    public void StageUndoOkay(bool isBasic, string themeName, string analyticsKey, int stageIdx, int moveCount, int time, bool isFirstPlay)
    {
        GameAnalytics.traceEvent("USE_ITEM", isBasic ? "USE_ITEM_UNDO_BASIC" : "USE_ITEM_UNDO", themeName, stageIdx.ToString(), 0, UserData.Instance.LevelForAnalytics);

        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory(isBasic ? "in-stage_basic" : "in-stage")
            .SetEventAction("undo")
            .SetEventLabel("okay")
            .SetEventValue(time)
            .SetCustomDimension(3, isFirstPlay.ToString().ToLower())));
        FirebaseAnalytics.LogEvent(isBasic ? "stage_undo_basic" : "stage_undo", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
            new Parameter("move", moveCount),
            new Parameter("value", time),
        });
    }
    /// <summary>
    /// Same pattern as StageUndoNookay, with action "hint".
    /// </summary>
    public void StageHintNookay(bool isBasic, int time, bool isFirstPlay)
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory(isBasic ? "in-stage_basic" : "in-stage")
            .SetEventAction("hint")
            .SetEventLabel("nookay")
            .SetEventValue(time)
            .SetCustomDimension(3, isFirstPlay.ToString().ToLower())));
    }
    /// <summary>
    /// Same layout as StageUndoOkay; only the action and the item names differ.
    /// </summary>
    public void StageHintOkay(bool isBasic, string themeName, string analyticsKey, int stageIdx, int moveCount, int time, bool isFirstPlay)
    {
        GameAnalytics.traceEvent("USE_ITEM", isBasic ? "USE_ITEM_HINT_BASIC" : "USE_ITEM_HINT", themeName, stageIdx.ToString(), 0, UserData.Instance.LevelForAnalytics);

        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder()
            .SetEventCategory(isBasic ? "in-stage_basic" : "in-stage")
            .SetEventAction("hint")
            .SetEventLabel("okay")
            .SetEventValue(time)
            .SetCustomDimension(3, isFirstPlay.ToString().ToLower())));
        FirebaseAnalytics.LogEvent(isBasic ? "stage_hint_basic" : "stage_hint", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
            new Parameter("move", moveCount),
            new Parameter("value", time),
        });
    }

    /// <summary>
    /// Unlocks go to Firebase alone, using the same id and theme_name parameters as the stage
    /// events.
    /// </summary>
    public void UnlockStageEvent(string analyticsKey, int stageIdx)
    {
        FirebaseAnalytics.LogEvent("stage_unlock", new Parameter[]
        {
            new Parameter("id", stageIdx),
            new Parameter("theme_name", analyticsKey),
        });
    }

    /// <summary>
    /// Each service gets its own name from the caller: str_toast is the tracer label,
    /// str_gameAnalytics goes inside "video_ads:{0}:start", and action_google is the Google
    /// Analytics action. An empty label_google leaves the label unset, and an empty name_firebase
    /// skips Firebase entirely.
    /// </summary>
    public void AdVideoEvent(string str_toast, string str_gameAnalytics, string action_google, string label_google, string name_firebase)
    {
        GameAnalytics.traceEvent("AD", "AD_SHOW", str_toast, string.Empty, 0, UserData.Instance.LevelForAnalytics);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("video_ads:{0}:start", str_gameAnalytics));

        EventHitBuilder builder = GACommonCustom(new EventHitBuilder().SetEventCategory("ads").SetEventAction(action_google));
        if (!string.IsNullOrEmpty(label_google))
            builder = builder.SetEventLabel(label_google);

        googleAnalytics.LogEvent(builder);

        if (!string.IsNullOrEmpty(name_firebase))
            FirebaseAnalytics.LogEvent(name_firebase);
    }
    /// <summary>
    /// Completion goes only to the tracer and GameAnalyticsSDK. Pass the same str_toast and
    /// str_gameAnalytics as the matching AdVideoEvent so that the show and success events share a
    /// name.
    /// </summary>
    public void AdVideoSuccessEvent(string str_toast, string str_gameAnalytics)
    {
        GameAnalytics.traceEvent("AD", "AD_SUCCESS", str_toast, string.Empty, 0, UserData.Instance.LevelForAnalytics);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("video_ads:{0}:complete", str_gameAnalytics));
    }

    public void DailyUnlockedEvent()
    {
        FirebaseAnalytics.LogEvent("daily_unlocked");
    }
    /// <summary>
    /// Showing the daily screen is reported to the tracer, GameAnalyticsSDK and Firebase, but not
    /// to Google Analytics.
    /// </summary>
    public void DailyShowEvent(string date, int difficulty)
    {
        GameAnalytics.traceEvent("UI", "UI_DAILY_SHOW", string.Empty, string.Empty, 0, UserData.Instance.LevelForAnalytics);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ui:daily:show");
        FirebaseAnalytics.LogEvent("daily_screen", new Parameter[]
        {
            new Parameter("date", date),
            new Parameter("difficulty", difficulty),        
        });
    }
    public void DailyResetEvent(string dateStr, int difficulty)
    {
        FirebaseAnalytics.LogEvent("daily_reset", new Parameter[]
        {
            new Parameter("date", dateStr),
            new Parameter("difficulty", difficulty),
        });
    }
    /// <summary>
    /// Pairs with CloseDailyInfoEvent. In Google Analytics, expand and collapse share category
    /// "daily" and label "info"; closing is reported only there.
    /// </summary>
    public void OpenDailyInfoEvent(string dateStr, int difficulty)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ui:daily:info");
        GameAnalytics.traceEvent("UI", "UI_DAILY_INFO", string.Empty, string.Empty, 0, UserData.Instance.LevelForAnalytics);
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("daily").SetEventAction("expand").SetEventLabel("info")));

        FirebaseAnalytics.LogEvent("daily_info", new Parameter[]
        {
            new Parameter("date", dateStr),
            new Parameter("difficulty", difficulty),
        });
    }
    public void CloseDailyInfoEvent()
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("daily").SetEventAction("collapse").SetEventLabel("info")));
    }
    /// <summary>
    /// str_toast and str_gameAnalytics name the share target for each service, so "mail" becomes
    /// design event "ui:daily:share:mail". The Google Analytics hit has no label, so the target is
    /// not sent there.
    /// </summary>
    public void DailyShareEvent(string dateStr, int difficulty, string str_toast, string str_gameAnalytics)
    {
        GameAnalytics.traceEvent("UI", "UI_DAILY_SHARE", str_toast, string.Empty, 0, UserData.Instance.LevelForAnalytics);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("ui:daily:share:{0}", str_gameAnalytics));
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("daily").SetEventAction("share")));

        FirebaseAnalytics.LogEvent("daily_share", new Parameter[]
        {
            new Parameter("date", dateStr),
            new Parameter("difficulty", difficulty),
        });
    }

    /// <summary>
    /// Giving up is reported only to Google Analytics and Firebase, and the time goes to Firebase
    /// alone.
    /// </summary>
    public void DailyGiveupEvent(string dateStr, int difficulty, int time)
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("in-daily").SetEventAction("giveup")));

        FirebaseAnalytics.LogEvent("daily_giveup", new Parameter[]
        {
            new Parameter("date", dateStr),
            new Parameter("difficulty", difficulty),
            new Parameter("value", time),
        });
    }

    public void ReviewAppearEvent()
    {
        FirebaseAnalytics.LogEvent("review_appear");
    }
    /// <summary>
    /// answer feeds every name. It is upper-cased as the tracer subcategory and used raw as the
    /// Google Analytics action and inside the design and Firebase names, so "later" gives "LATER"
    /// and "review_later". A null answer throws at ToUpper. The tracer takes the totalClear
    /// argument, while the design event reads UserData.Instance.TotalClear.
    /// </summary>
    public void ReviewPopupButtonEvent(string answer, int totalClear)
    {
        GameAnalytics.traceEvent("REVIEW_POPUP", answer.ToUpper(), totalClear.ToString(), string.Empty, 0, UserData.Instance.LevelForAnalytics);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("reivew_popup:{0}:{1}", answer, UserData.Instance.TotalClear));
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("review").SetEventAction(answer)));

        FirebaseAnalytics.LogEvent(string.Format("review_{0}", answer));
    }

    /// <summary>
    /// gift_popup is logged on every click, and gift_available is logged as well only when isFull
    /// is true; Google Analytics labels the same split "okay" and "nookay".
    /// </summary>
    public void GiftClickEvent(bool isFull)
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("gift").SetEventAction("click").SetEventLabel(isFull ? "okay" : "nookay")));

        FirebaseAnalytics.LogEvent("gift_popup");
        if (isFull)
        {
            FirebaseAnalytics.LogEvent("gift_available");
        }
    }
    /// <summary>
    /// Sets metrics 3 and 4 directly instead of using GACommonCustom, so this hit has no AR
    /// dimension 7.
    /// </summary>
    public void StageListEvent()
    {
        googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("ui").SetEventAction("stage_list").SetCustomMetric(3, (float)UserData.Instance.BasicLevel).SetCustomMetric(4, (float)UserData.Instance.ChallengeLevel));
    }
    /// <summary>
    /// Only calls with isOneMore false reach the tracer and GameAnalyticsSDK; Google Analytics and
    /// Firebase log every call. The Firebase value is the reward total, so 2 hints and 1 undo give
    /// 3.
    /// </summary>
    public void GiftOpenEvent(bool isOneMore, int hint, int undo, string rewardStr)
    {
        if(!isOneMore)
        {
            GameAnalytics.traceEvent("UI", "UI_GIFT_OPEN", string.Empty, string.Empty, 0, UserData.Instance.LevelForAnalytics);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ui:gift:open");
        }
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("gift").SetEventAction("claim").SetEventLabel(rewardStr)));
        FirebaseAnalytics.LogEvent("gift_open", new Parameter[]
        {
            new Parameter("hint", hint),
            new Parameter("undo", undo),
            new Parameter("value", (hint + undo))
        });
    }
    public void GiftMoreEvent()
    {
        FirebaseAnalytics.LogEvent("gift_more");
    }

    /// <summary>
    /// AR events go only to Google Analytics. Dimension 7 is read from ARManager when the hit is
    /// built, so the on and off hits carry whatever AR state is set at that moment.
    /// </summary>
    public void AROnEvent()
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("ar").SetEventAction("on")));
    }
    public void ARErrorEvent(string label)
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("ar").SetEventAction("error").SetEventLabel(label)));
    }
    public void ARInitSurfaceEvent()
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("ar").SetEventAction("init_surface")));
    }
    public void ARInitPositionEvent()
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("ar").SetEventAction("init_position")));
    }
    public void AROffEvent()
    {
        googleAnalytics.LogEvent(GACommonCustom(new EventHitBuilder().SetEventCategory("ar").SetEventAction("off")));
    }

    /// <summary>
    /// Dimension-setting hits are events with category "set_dimension" and action "null"; the value
    /// travels in the custom dimension, here dimension 1.
    /// </summary>
    public void SetAdFreeDimension(string value)
    {
        googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(1, value));
    }

    /// <summary>
    /// Maps step onto dimension 2: zero or below gives "null", 1 gives "false", and anything higher
    /// gives "true", so step 3 sends "true". SetFirstDailyState writes the same dimension 2.
    /// </summary>
    public void SetDailySuccessDimension(int step)
    {
        if (step <= 0)
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "null"));
        else if (step == 1)
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "false"));
        else
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "true"));
    }

    /// <summary>
    /// Dimension 8 carries the running version and dimension 9 the first version that CheckVersion
    /// recorded.
    /// </summary>
    public void SetVersionDimension(string currentVersion, string firstVersion)
    {
        googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null")
            .SetCustomDimension(8, currentVersion)
            .SetCustomDimension(9, firstVersion));
    }

    /// <summary>
    /// Sets dimension 2 and the Firebase first_daily property together. Google Analytics folds
    /// Not_Shown and Ignored into "null", Failed into "false", Cleared into "true" and Null into
    /// "undefined", while Firebase keeps a separate word for each state. Any other enum value falls
    /// to the last branch and reports "undefined" to both.
    /// </summary>
    public void SetFirstDailyState(FirstDailyState firstDailyState)
    {
        if(firstDailyState == FirstDailyState.Null)
        {
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "undefined"));
            FirebaseAnalytics.SetUserProperty("first_daily", "undefined");
        }           
        else if(firstDailyState == FirstDailyState.Not_Shown)
        {
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "null"));
            FirebaseAnalytics.SetUserProperty("first_daily", "not_shown");
        }

        else if (firstDailyState == FirstDailyState.Ignored)
        {
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "null"));
            FirebaseAnalytics.SetUserProperty("first_daily", "ignored");
        }           
        else if (firstDailyState == FirstDailyState.Failed)
        {
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "false"));
            FirebaseAnalytics.SetUserProperty("first_daily", "failed");
        }           
        else if (firstDailyState == FirstDailyState.Cleared)
        {
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "true"));
            FirebaseAnalytics.SetUserProperty("first_daily", "cleared");
        }
           
        else
        {
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("set_dimension").SetEventAction("null").SetCustomDimension(2, "undefined"));
            FirebaseAnalytics.SetUserProperty("first_daily", "undefined");
        }
            
    }
}
