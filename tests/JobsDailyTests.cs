using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Leaderboard;
using Xunit;

// The daily puzzle from the player's side (jobs J19-J22, J27): unlocked by clears, played on the
// clock against the ranking stand-in, given up, replayed after an ad, and kept to the synced day.
public class JobsDailyTests : HostFixture
{
    string Today { get { return TimeManager.Instance.SynchronizedTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture); } }

    [Fact]
    public void J19_TheDailyUnlocksOnThe45thClearAndOpensWithItsInfo()
    {
        StartWith(AfterTutorial, DailyPuzzleManager.DailyPuzzleOpenClearCut - 1);
        Assert.Contains("DailyPuzzleLockButton/button/DailyPuzzleOpenConditionText: 45", Screen());
        Assert.False(DailyPuzzleManager.IsDailyPuzzleOpen);
        // Locked: only the lock shows, in the preview and in the list; the unlock popup is hidden.
        Assert.Contains("no active button", Run("tap CenterButtons/DailyPuzzleButton"));
        Assert.Contains("no active button", Run("tap DailyUnlockPopupUI/OKButton"));
        Tap("listButton");
        Assert.Contains("no active button", Run("tap SelectPuzzleUI/DailyPuzzleButton"));
        Tap("TitleUI/backButton");

        // The 45th clear, by drags; the unlock popup comes with the next stage.
        Run("tap CenterButtons/PlayButton");
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        Assert.False(MainUI.Instance.DailyUnlockPopupUI.IsShow);
        Tap("resultUI/NextButton");
        Assert.True(MainUI.Instance.DailyUnlockPopupUI.IsShow);
        Tap("DailyUnlockPopupUI/OKButton", 1);
        Assert.False(MainUI.Instance.DailyUnlockPopupUI.IsShow);
        Assert.DoesNotContain("OpenConditionText", Screen());

        Run("tap CenterButtons/DailyPuzzleButton");
        string screen = Screen();
        Assert.Equal(GameMode.Daily, Game.StageInfo.mode);
        Assert.Equal(Today, Game.StageInfo.dateStr);
        Assert.True(DailyPuzzleManager.DailyPuzzleVisit);
        string difficulty = Shown("DIFFICULTY_" + DailyPuzzleManager.GetDifficulty(Game.StageInfo.stage.move).ToString().ToUpper());
        Assert.Contains("DailyPuzzleUI/InfoDifficultyText: " + difficulty, screen);
        Assert.Contains("DailyPuzzleUI/TimeText: -", screen);
        // No record yet: no rank, and nothing to share.
        Assert.DoesNotContain("WorldRankText", screen);
        Assert.Contains("no active button", Run("tap DailyShareButton"));
        Assert.Contains("UI_DAILY_INFO", Run("tap DailyPuzzleUI.OnClickedDailyInfoButton"));
    }

    [Fact]
    public void J20_ADailyPlayedOnTheClockGetsItsTimeRankAndPercent()
    {
        StartWith(AfterTutorial, DailyPuzzleManager.DailyPuzzleOpenClearCut);
        OpenAndPlayDaily();
        Assert.True(Game.IsPlay);
        Assert.Equal(1, StageManager.DailyPuzzlePlayCount(Today));

        Assert.Contains("[analytics] firebase daily_complete ", Drag(Game.StageInfo.stage.solution) + Run("wait 3"));
        string screen = Screen();
        int score = DailyPuzzleManager.TimeToScore(Game.ElapsedTime);
        Assert.True(Game.IsFinish && score > 0);
        Assert.Contains("dailyResultUI/CompleteTimeText: " + DailyPuzzleManager.ScoreToTimeStr(score, MainUI.Instance.dailyResultUI.CompleteTimeText.fontSize * 5 / 6), screen);
        // The ranking holds this score and the dummy entry sent at start-up.
        Assert.Equal((score, 1, 2), (DailyPuzzleManager.Score, DailyPuzzleManager.Rank, DailyPuzzleManager.TotalCount));
        Assert.Contains("dailyResultUI/WorldRankText: 1", screen);
        Assert.Contains("dailyResultUI/PercentageText: 0.1%", screen);
        Assert.Equal(1, UserData.Instance.DailyPuzzleClearCount);

        // A second start the same day: the ranking kept the score, so the daily screen shows it.
        HostRunner.Stop();
        HostRunner.Start(folder);
        Tap("CenterButtons/DailyPuzzleButton");
        screen = Screen();
        Assert.Contains("DailyPuzzleUI/RecordObj/WorldRankText: 1", screen);
        Assert.Contains("TimeText: " + DailyPuzzleManager.ScoreToTimeStr(score, MainUI.Instance.DailyPuzzleUI.TimeText.fontSize * 5 / 6), screen);
    }

    [Fact]
    public void J21_GivingUpKeepsThePartialBoardForTheNextVisit()
    {
        StartWith(AfterTutorial, DailyPuzzleManager.DailyPuzzleOpenClearCut);
        OpenAndPlayDaily();
        Move first = Game.StageInfo.stage.solution[0];
        string[] fresh = Board();
        Drag(new[] { first });
        string[] board = Board();

        Run("tap GameUI/DailyPuzzleBackButton");
        Assert.Contains(Shown(CommonPopupUI.MessageDailyGiveupStrKey), Screen());
        Run("tap CommonPopupUI/OKButton");
        Assert.False(Game.IsPlay);
        Assert.NotEmpty(StageManager.DailyPuzzleRemainStage(Today));

        // Back to Basic, then to the daily again from the list: the board is where it was left.
        Tap("CenterButtons/PlayButton");
        Assert.Equal(GameMode.Basic, Game.StageInfo.mode);
        Tap("listButton");
        Tap("SelectPuzzleUI/DailyPuzzleButton");
        Assert.Equal(GameMode.Daily, Game.StageInfo.mode);
        Assert.Equal(board, Board());
        Assert.NotEqual(fresh, board);
    }

    [Fact]
    public void J22_ADailyAlreadyPlayedIsPlayedAgainAfterAnAd()
    {
        StartWith(AfterTutorial, DailyPuzzleManager.DailyPuzzleOpenClearCut);
        OpenAndPlayDaily();
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");

        // A later start the same day: a second play needs a reset token, so the daily screen shows the
        // reset button (with its ad mark) in the daily button's place; Play goes back without it.
        HostRunner.Stop();
        HostRunner.Start(folder);
        CenterButtonsUI center = MainUI.Instance.CenterButtons;
        Tap("CenterButtons/DailyPuzzleButton");
        Assert.Contains("DailyResetButton/button/DailyResetButtonAdObj", Screen());
        Assert.False(center.DailyPuzzleButton.IsShow);
        Tap("CenterButtons/PlayButton");
        Assert.Equal((true, false), (center.DailyPuzzleButton.IsShow, center.DailyResetButton.IsShow));
        Tap("CenterButtons/DailyPuzzleButton");
        Tap("CenterButtons/DailyResetButton", 3);
        Assert.True(UserData.Instance.IsDailyReset(Today));
        Run("tap CenterButtons/DailyPuzzleButton");
        Assert.True(Game.IsPlay);
        Assert.Equal(2, StageManager.DailyPuzzlePlayCount(Today));
        Assert.False(UserData.Instance.IsDailyReset(Today));
    }

    // A time server of the test's own: its Date runs at the given offset from the clock.
    sealed class TimeServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public TimeServer(TimeSpan offset)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext c = listener.GetContext();
                        c.Response.AddHeader("Date", (DateTime.UtcNow + offset).ToString("r"));
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }
    }

    // The app comes back to the foreground: the engine's message, which makes the time sync again.
    static void Resume()
    {
        typeof(TimeManager).GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TimeManager.Instance, new object[] { false });
    }

    [Fact]
    public void J27_TheTimeFollowsTheServerTheDayRollsOverAndNoServerShowsTheSyncError()
    {
        StartWith(AfterTutorial, DailyPuzzleManager.DailyPuzzleOpenClearCut);
        Assert.True(TimeManager.Instance.IsSync);
        Assert.InRange((TimeManager.Instance.SynchronizedTime - DateTime.Now).TotalSeconds, -2, 2);

        // The server's clock stands two seconds before its midnight: the day rolls over on the
        // stage screen, and the daily's record is fetched again for the new day's board.
        DateTime now = DateTime.Now;
        using (TimeServer server = new TimeServer(now.Date.AddDays(1).AddSeconds(-2) - now))
        {
            TimeManager.timeURL = server.Url;
            Resume();
            string before = Today, output = "";
            DateTime until = DateTime.UtcNow.AddSeconds(6);
            while (!output.Contains("[Send Dummy] success") && DateTime.UtcNow < until) output += Run("wait 0.5");
            Assert.Contains("[Send Dummy] success", output);
            Assert.NotEqual(before, Today);
            Assert.False(TimeManager.Instance.NeedReset);
        }

        // No time server: the daily does not open.
        Resume();
        Run("wait 0.2");
        Assert.False(TimeManager.Instance.IsSync);
        Run("tap CenterButtons/DailyPuzzleButton");
        Assert.Contains(Shown(CommonPopupUI.ErrorTimeSyncStrKey), Screen());
        Assert.NotEqual(GameMode.Daily, Game.StageInfo.mode);

        // A device on another calendar (Arabic, Saudi Arabia): the server's date is still read, and
        // the daily is the one of the Gregorian date.
        HostRunner.Stop();
        InCulture("ar-SA", () =>
        {
            HostRunner.Start(folder);
            Assert.True(TimeManager.Instance.IsSync);
            OpenAndPlayDaily();
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture), Game.StageInfo.dateStr);
        });
    }

    [Fact]
    public void ADailyScoreSendRetriesAfterAFailureAndComesBackAsARank()
    {
        StartWith(AfterTutorial, DailyPuzzleManager.DailyPuzzleOpenClearCut);
        string live = DailyPuzzleManager.leaderboardAPIURL;
        LeaderboardServer stopped = new LeaderboardServer();
        stopped.Dispose();
        DailyPuzzleManager.leaderboardAPIURL = stopped.Url.TrimEnd('/');

        int sent = 0, cancelled = 0;
        DayOfWeek day = TimeManager.Instance.SynchronizedTime.DayOfWeek;
        DailyPuzzleManager.SendRankAndUpdateRank(day, 1234, () => sent++, () => cancelled++);
        Run("wait 0.2");
        Assert.Contains(Shown(CommonPopupUI.ErrorFailSendRecordStrKey), Screen());

        // Retry once the server answers again.
        DailyPuzzleManager.leaderboardAPIURL = live;
        Run("tap CommonPopupUI/OKButton");
        Run("wait 0.2");
        Assert.Equal((1, 0), (sent, cancelled));
        Assert.Equal((1234, 1, 2), (DailyPuzzleManager.Score, DailyPuzzleManager.Rank, DailyPuzzleManager.TotalCount));
    }
}
