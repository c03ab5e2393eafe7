using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The jobs around play (J23-J26, J28, J32): sharing a GIF, the rate-us popup, the gift box, the
// options, local notifications and analytics, from the player's side through the host.
public class JobsExtrasTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "jobs-extras-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        HostRunner.Stop();
        Directory.Delete(folder, true);
        // The record is static: leave a fresh player's record to the tests that follow.
        EngineHost.PlayerFolder = folder;
        UserDataSaveLoad.Load();
    }

    static string Run(string command) { return HostRunner.Run(command); }

    static string Text(string key) { return LanguageManager.Instance.GetText(key); }

    static GamePlayer Game { get { return Object.FindObjectOfType<GamePlayer>(); } }

    // A saved player state made before the start; prefs hold the PlayerPrefs to set.
    string StartWith(int clears = -1, Dictionary<string, string> prefs = null)
    {
        Directory.CreateDirectory(folder);
        EngineHost.PlayerFolder = folder;
        foreach (var p in prefs ?? new Dictionary<string, string>()) PlayerPrefs.SetString(p.Key, p.Value);
        UserDataSaveLoad.Load();
        if (clears >= 0)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "Data");
            Func<string, JsonArray> stages = file => JsonNode.Parse(File.ReadAllText(file))["stages"].AsArray();
            UserData.Instance.SetTutorialStep(stages(Path.Combine(data, "Tutorial.json")).Count);
            foreach (string name in Directory.GetFiles(Path.Combine(data, "Sets"), "*.json").OrderBy(f => f, StringComparer.Ordinal)
                .SelectMany(f => stages(f).Select(s => (string)s["name"])).Skip(1).Take(clears))
                UserData.Instance.ClearBasic(name);
        }
        return HostRunner.Start(folder);
    }

    // Plays moves as a player does (as in JobsDailyTests): each block is taken where it shows, the
    // board turned by a drag beside it while the block is hidden, and dragged as far as the move needs.
    static void Drag(IEnumerable<Move> moves)
    {
        Camera cam = Camera.main;
        foreach (Move m in moves)
        {
            Block b = Object.FindObjectsOfType<Block>().First(x => x.Index == m.index);
            RaycastHit hit = default;
            Func<Vector3, bool> shows = p => Physics.Raycast(cam.ScreenPointToRay(p), out hit, float.MaxValue, 1 << LayerMask.NameToLayer("Block")) && hit.collider.gameObject == b.gameObject;
            Vector3 grab = Vector3.zero;
            for (int turn = 0; !shows(grab); turn++)
            {
                if (turn > 0) Run("drag 100 300 300 300");
                Vector3 centre = cam.WorldToScreenPoint(b.transform.position);
                grab = Enumerable.Range(0, 25 * 25).Select(i => centre + new Vector3(i % 25 - 12, i / 25 - 12, 0) * 8)
                    .OrderBy(p => (p - centre).sqrMagnitude).FirstOrDefault(shows);
                Assert.True(turn < 8);
            }
            Vector3 axis = Vector3.ProjectOnPlane(b.transform.TransformDirection(b.Direction.ToVec3()).normalized, cam.transform.forward);
            float length = m.delta * GamePlayer.BlockScale * b.transform.parent.lossyScale.x / Mathf.Clamp(1 / axis.magnitude, 1, 2.5f);
            Vector3 drop = cam.WorldToScreenPoint(hit.point + axis.normalized * length);
            Run(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0} {2:0} {3:0}", grab.x, grab.y, drop.x, drop.y));
        }
    }

    // A click on the board starts the stage on it: a touch on its first block as the screen lists
    // it ("block 0 ... touch 520 790").
    static string ClickBoard()
    {
        string[] w = Run("screen").Split('\n').First(l => l.StartsWith("block ")).Trim().Split(' ');
        string at = string.Join(" ", w.Skip(Array.IndexOf(w, "touch") + 1).Take(2));
        return Run("drag " + at + " " + at);
    }

    [Fact]
    public void J23_ADailyClearSavesItsGifWhichTheResultAndTheDailyScreenShare()
    {
        StartWith(DailyPuzzleManager.DailyPuzzleOpenClearCut);
        Run("tap CenterButtons/DailyPuzzleButton");
        Run("wait 2");
        Run("tap CenterButtons/DailyPuzzleButton");
        Run("wait 1");
        string date = Game.StageInfo.dateStr;
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        string gif = Path.Combine(folder, "gif", "DAILY_" + date + ".gif");
        Assert.True(File.Exists(gif));

        string shared = "[gif] share DAILY_" + date + ".gif: "
            + string.Format(Text("DAILY_SHARE_COMMENT"), DailyPuzzleManager.ScoreToTimeStrSimple(DailyPuzzleManager.Score));
        Assert.Contains(shared, Run("tap dailyResultUI/ShareButton"));
        Assert.Contains(PlatformDependent.ACHIEVEMENT_DAILY_SHARE, Run("wait 5.5"));

        Run("tap dailyResultUI/CheckButton");
        Run("wait 2");
        Assert.True(MainUI.Instance.DailyPuzzleUI.IsShow);
        // Its share button is shown by its clip, which the engine stand-in does not play: the
        // handler the button calls.
        Assert.Contains(shared, Run("tap DailyPuzzleUI.OnClickedShareButton"));
    }

    [Fact]
    public void J24_TheRateUsPopupShowsOnceAtItsClearCount()
    {
        // The 9th clear, by drags; the popup comes with the next stage, which starts at once.
        StartWith(8);
        string popup = "[popup] " + Text("REVIEW_POPUP_TITLE") + ": " + Text("REVIEW_POPUP_BODY");
        Assert.DoesNotContain("[popup]", ClickBoard());
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        Assert.Equal(9, UserData.Instance.TotalClear);
        string first = Run("tap resultUI/NextButton") + Run("wait 2");
        Assert.Equal((GameMode.Basic, 1), (Game.StageInfo.mode, Game.StageInfo.StageIdx));
        Assert.Contains(popup, first);
        Assert.Contains("screen=/review_top", first);
        Assert.Equal(1, PlayerPrefs.GetInt("REVIEW_POPUP_0"));

        // The next start at the same count: no second popup.
        HostRunner.Stop();
        HostRunner.Start(folder);
        string again = ClickBoard();
        Assert.Contains("stage_play_basic", again);
        Assert.DoesNotContain("[popup]", again);
    }

    [Fact]
    public void J25_TheGiftBoxGivesHintsOrUndosMoreAfterAnAdThenWaitsSixHours()
    {
        StartWith();
        int items = UserData.Instance.HintCount + UserData.Instance.UndoCount;
        Assert.Contains("PresentButton/TimeText: " + Text("PRESENT_BUTTON_GET"), Run("screen"));
        Run("tap PresentButtonUI.OnButtonClicked");
        Assert.Contains("GiftUI/BoxDescText: " + Text("PRESENT_POPUP_DESC"), Run("screen"));
        Run("tap GiftUI.OnClickedBoxButton");
        Run("wait 2");
        int opened = UserData.Instance.HintCount + UserData.Instance.UndoCount;
        Assert.InRange(opened - items, 2, 20);
        Assert.True(PlayerPrefs.HasKey("REWARD_OPEN_TIME"));

        // More after an ad (the popup's buttons are shown by clips the engine stand-in does not
        // play: the handlers they call), then the box waits its period.
        Assert.Contains("[ad] rewarded video shown", Run("tap GiftUI.OnClickedRewardAdButton"));
        Run("wait 2");
        Assert.InRange(UserData.Instance.HintCount + UserData.Instance.UndoCount - opened, 2, 20);
        Run("tap GiftUI.OnClickedRewardOKButton");
        Run("wait 1");
        Assert.Contains("PresentButton/TimeText: 5:5", Run("screen"));
        Run("tap PresentButtonUI.OnButtonClicked");
        int before = UserData.Instance.HintCount;
        Run("tap GiftUI.OnClickedBoxButton");
        Run("wait 1");
        Assert.False(MainUI.Instance.GiftUI.IsShow);
        Assert.Equal(before, UserData.Instance.HintCount);

        // Six hours on (by the device clock), the box is full again.
        HostRunner.Stop();
        string sixHoursAgo = DateTime.Now.AddHours(-6).AddSeconds(-1).ToString("yyyy/MM/dd-HH:mm:ss", CultureInfo.InvariantCulture);
        StartWith(prefs: new Dictionary<string, string> { { "REWARD_OPEN_TIME", sixHoursAgo } });
        Assert.Contains("PresentButton/TimeText: " + Text("PRESENT_BUTTON_GET"), Run("screen"));
    }

    [Fact]
    public void J26_TheLanguageOfTheOptionsChangesTheTexts()
    {
        StartWith();
        Run("tap OptionButton");
        Run("wait 2");
        Run("tap OptionUI.OnClickedLanguageButton");
        Run("wait 2");
        Assert.True(MainUI.Instance.LanguageUI.IsShow);
        Run("tap LanguageUI/KO");
        Run("wait 2");

        Assert.Equal("KO", PlayerPrefs.GetString("SELECTED_LANGUAGE"));
        Assert.True(MainUI.Instance.OptionUI.IsShow);
        string get = "PresentButton/TimeText: " + LanguageManager.Instance.GetText(Language.KO, "PRESENT_BUTTON_GET");
        Assert.Contains(get, Run("screen"));

        // The next start keeps the language.
        HostRunner.Stop();
        HostRunner.Start(folder);
        Assert.Equal(Language.KO, LanguageManager.Instance.Language);
        Assert.Contains(get, Run("screen"));
    }

    [Fact]
    public void J28_NotificationsAreScheduledAndCancelledWhenSwitchedOff()
    {
        string start = StartWith();
        // A "come back" reminder in about five days (moved into the day's 10:00-22:00 window).
        Assert.Contains("[notification] in ", start);
        ScheduledNotification back = Assert.Single(NotificationManager.Scheduled);
        Assert.Equal(Text("PUSH_RETURN_TITLE"), back.Title);
        Assert.InRange(back.Delay.TotalDays, 4, 6);

        // The gift box: a reminder when it is full again.
        Run("tap PresentButtonUI.OnButtonClicked");
        Run("tap GiftUI.OnClickedBoxButton");
        Assert.Contains(NotificationManager.Scheduled, n => n.Title == Text("PUSH_GIFT_TITLE") && n.Delay > TimeSpan.FromHours(5.9));
        Run("tap GiftUI.OnClickedRewardOKButton");
        Run("wait 1");

        Run("tap OptionButton");
        Run("wait 2");
        Run("tap NotificationToggle");
        Assert.Equal(0, PlayerPrefs.GetInt("PUSH_ON", 1));
        Assert.Empty(NotificationManager.Scheduled);
        Run("tap NotificationToggle");
        Assert.Equal(2, NotificationManager.Scheduled.Count);
    }

    [Fact]
    public void J32_AnalyticsEventsArePrintedToEachService()
    {
        string start = StartWith();
        Assert.Equal("1.24.5", PlayerPrefs.GetString("FIRST_VERSION"));
        Assert.Contains("[analytics] google screen screen=/loading", start);

        string play = ClickBoard();
        Assert.Contains("[analytics] toast STAGE_START STAGE_START_TUTORIAL", play);
        Assert.Contains("[analytics] design tutorial:stage_001:start", play);
        Assert.Contains("[analytics] google event category=stage action=play", play);
        Assert.Contains("[analytics] firebase tutorial1_start", play);
    }
}
