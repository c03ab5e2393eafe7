using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Leaderboard;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The daily puzzle from the player's side (jobs J19-J22, J27): unlocked by clears, played on the
// clock against the ranking stand-in, given up, replayed after an ad, and kept to the synced day.
public class JobsDailyTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "jobs-daily-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        HostRunner.Stop();
        Directory.Delete(folder, true);
        // The record is static: leave a fresh player's record to the tests that follow.
        EngineHost.PlayerFolder = folder;
        UserDataSaveLoad.Load();
    }

    // A player past the tutorial with the given number of Basic clears (the first stage of the
    // first theme, where the board starts, is cleared last).
    void StartWithClears(int clears)
    {
        string data = Path.Combine(AppContext.BaseDirectory, "Data");
        Func<string, JsonArray> stages = file => JsonNode.Parse(File.ReadAllText(file))["stages"].AsArray();
        string[] names = Directory.GetFiles(Path.Combine(data, "Sets"), "*.json").OrderBy(f => f, StringComparer.Ordinal)
            .SelectMany(f => stages(f).Select(s => (string)s["name"])).ToArray();
        Directory.CreateDirectory(folder);
        EngineHost.PlayerFolder = folder;
        UserDataSaveLoad.Load();
        UserData.Instance.SetTutorialStep(stages(Path.Combine(data, "Tutorial.json")).Count);
        foreach (string name in names.Skip(1).Take(clears))
            UserData.Instance.ClearBasic(name);
        HostRunner.Start(folder);
    }

    static string Run(string command) { return HostRunner.Run(command); }

    static GamePlayer Game { get { return Object.FindObjectOfType<GamePlayer>(); } }

    // A text as the screen lists it, on one line.
    static string Text(string key) { return LanguageManager.Instance.GetText(key).Replace("\n", "\\n"); }

    // The blocks as the screen lists them, by their cells ("target cells (0,1,2) (1,1,2)").
    static string[] Board()
    {
        return HostRunner.Run("screen").Split('\n').Where(l => l.StartsWith("block "))
            .Select(l => l.Substring(l.IndexOf(' ', 6) + 1, l.IndexOf(" centre") - l.IndexOf(' ', 6) - 1)).OrderBy(x => x).ToArray();
    }

    // Plays moves as a player does: each block is taken where it shows (not behind another) and
    // dragged as far as the move needs. The controller moves a block by the drag on the plane that
    // faces the camera through the grabbed point, along the block's axis as seen on that plane.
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
                // Hidden behind other blocks: a drag beside the board turns it.
                if (turn > 0) Run("drag 100 300 300 300");
                Vector3 c = cam.WorldToScreenPoint(b.transform.position), centre = new Vector3((float)Math.Round(c.x), (float)Math.Round(c.y), 0);
                grab = Enumerable.Range(0, 25 * 25).Select(i => centre + new Vector3(i % 25 - 12, i / 25 - 12, 0) * 8)
                    .OrderBy(p => (p - centre).sqrMagnitude).FirstOrDefault(p => new[] { p, p + Vector3.right * 6, p + Vector3.left * 6, p + Vector3.up * 6, p + Vector3.down * 6 }.All(shows));
                Assert.True(turn < 8);
            }
            Vector3 axis = Vector3.ProjectOnPlane(b.transform.TransformDirection(b.Direction.ToVec3()).normalized, cam.transform.forward);
            float length = m.delta * GamePlayer.BlockScale * b.transform.parent.lossyScale.x / Mathf.Clamp(1 / axis.magnitude, 1, 2.5f);
            Vector3 drop = cam.WorldToScreenPoint(hit.point + axis.normalized * length);
            Run(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0} {2:0} {3:0}", grab.x, grab.y, drop.x, drop.y));
        }
    }

    static void OpenAndPlayDaily()
    {
        Run("tap CenterButtons/DailyPuzzleButton");
        Run("wait 2");
        Run("tap CenterButtons/DailyPuzzleButton");
        Run("wait 1");
    }

    string Today { get { return TimeManager.Instance.SynchronizedTime.ToString("yyyyMMdd"); } }

    [Fact]
    public void J19_TheDailyUnlocksOnThe45thClearAndOpensWithItsInfo()
    {
        StartWithClears(DailyPuzzleManager.DailyPuzzleOpenClearCut - 1);
        Assert.Contains("CenterButtons/DailyPuzzleOpenConditionText: 45", Run("screen"));
        Assert.False(DailyPuzzleManager.IsDailyPuzzleOpen);

        // The 45th clear, by drags; the unlock popup comes with the next stage.
        Run("tap CenterButtons/PlayButton");
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        Assert.False(MainUI.Instance.DailyUnlockPopupUI.IsShow);
        Run("tap resultUI/NextButton");
        Run("wait 2");
        Assert.True(MainUI.Instance.DailyUnlockPopupUI.IsShow);
        Run("tap DailyUnlockPopupUI/OKButton");
        Run("wait 1");
        Assert.False(MainUI.Instance.DailyUnlockPopupUI.IsShow);

        Run("tap CenterButtons/DailyPuzzleButton");
        string screen = Run("screen");
        Assert.Equal(GameMode.Daily, Game.StageInfo.mode);
        Assert.Equal(Today, Game.StageInfo.dateStr);
        Assert.True(DailyPuzzleManager.DailyPuzzleVisit);
        string difficulty = Text("DIFFICULTY_" + DailyPuzzleManager.GetDifficulty(Game.StageInfo.stage.move).ToString().ToUpper());
        Assert.Contains("DailyPuzzleUI/InfoDifficultyText: " + difficulty, screen);
        Assert.Contains("DailyPuzzleUI/TimeText: -", screen);
        Assert.Contains("UI_DAILY_INFO", Run("tap DailyPuzzleUI.OnClickedDailyInfoButton"));
    }

    [Fact]
    public void J20_ADailyPlayedOnTheClockGetsItsTimeRankAndPercent()
    {
        StartWithClears(DailyPuzzleManager.DailyPuzzleOpenClearCut);
        OpenAndPlayDaily();
        Assert.True(Game.IsPlay);
        Assert.Equal(1, StageManager.DailyPuzzlePlayCount(Today));

        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        string screen = Run("screen");
        int score = DailyPuzzleManager.TimeToScore(Game.ElapsedTime);
        Assert.True(Game.IsFinish && score > 0);
        Assert.Contains("dailyResultUI/CompleteTimeText: " + DailyPuzzleManager.ScoreToTimeStr(score, MainUI.Instance.dailyResultUI.CompleteTimeText.fontSize * 5 / 6), screen);
        // The ranking holds this score and the dummy entry sent at start-up.
        Assert.Equal((score, 1, 2), (DailyPuzzleManager.Score, DailyPuzzleManager.Rank, DailyPuzzleManager.TotalCount));
        Assert.Contains("dailyResultUI/WorldRankText: 1", screen);
        Assert.Contains("dailyResultUI/PercentageText: 0.1%", screen);
        Assert.Equal(1, UserData.Instance.DailyPuzzleClearCount);
    }

    [Fact]
    public void J21_GivingUpKeepsThePartialBoardForTheNextVisit()
    {
        StartWithClears(DailyPuzzleManager.DailyPuzzleOpenClearCut);
        OpenAndPlayDaily();
        Move first = Game.StageInfo.stage.solution[0];
        string[] fresh = Board();
        Drag(new[] { first });
        string[] board = Board();

        Run("tap GameUI/DailyPuzzleBackButton");
        Assert.Contains(Text(CommonPopupUI.MessageDailyGiveupStrKey), Run("screen"));
        Run("tap CommonPopupUI/OKButton");
        Assert.False(Game.IsPlay);
        Assert.NotEmpty(StageManager.DailyPuzzleRemainStage(Today));

        // Back to Basic, then to the daily again: the board is where it was left.
        Run("tap CenterButtons/PlayButton");
        Run("wait 2");
        Assert.Equal(GameMode.Basic, Game.StageInfo.mode);
        Run("tap CenterButtons/DailyPuzzleButton");
        Run("wait 2");
        Assert.Equal(GameMode.Daily, Game.StageInfo.mode);
        Assert.Equal(board, Board());
        Assert.NotEqual(fresh, board);
    }

    [Fact]
    public void J22_ADailyAlreadyPlayedIsPlayedAgainAfterAnAd()
    {
        StartWithClears(DailyPuzzleManager.DailyPuzzleOpenClearCut);
        OpenAndPlayDaily();
        Run("tap GameUI/DailyPuzzleBackButton");
        Run("tap CommonPopupUI/OKButton");

        // A second play needs a reset token.
        Run("tap CenterButtons/DailyPuzzleButton");
        Assert.Contains(Text(CommonPopupUI.ErrorDailyPlayedStrKey), Run("screen"));
        Assert.False(Game.IsPlay);
        Run("tap CommonPopupUI/SingleOKButton");

        // The reset button's own show animation is not played by the host: its handler is called.
        Run("tap CenterButtonsUI.OnClickedDailyResetButton");
        Run("wait 3");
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
        StartWithClears(DailyPuzzleManager.DailyPuzzleOpenClearCut);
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
        Assert.Contains(Text(CommonPopupUI.ErrorTimeSyncStrKey), Run("screen"));
        Assert.NotEqual(GameMode.Daily, Game.StageInfo.mode);
    }

    [Fact]
    public void ADailyScoreSendRetriesAfterAFailureAndComesBackAsARank()
    {
        StartWithClears(DailyPuzzleManager.DailyPuzzleOpenClearCut);
        string live = DailyPuzzleManager.leaderboardAPIURL;
        LeaderboardServer stopped = new LeaderboardServer();
        stopped.Dispose();
        DailyPuzzleManager.leaderboardAPIURL = stopped.Url.TrimEnd('/');

        int sent = 0, cancelled = 0;
        DayOfWeek day = TimeManager.Instance.SynchronizedTime.DayOfWeek;
        DailyPuzzleManager.SendRankAndUpdateRank(day, 1234, () => sent++, () => cancelled++);
        Run("wait 0.2");
        Assert.Contains(Text(CommonPopupUI.ErrorFailSendRecordStrKey), Run("screen"));

        // Retry once the server answers again.
        DailyPuzzleManager.leaderboardAPIURL = live;
        Run("tap CommonPopupUI/OKButton");
        Run("wait 0.2");
        Assert.Equal((1, 0), (sent, cancelled));
        Assert.Equal((1234, 1, 2), (DailyPuzzleManager.Score, DailyPuzzleManager.Rank, DailyPuzzleManager.TotalCount));
    }
}
