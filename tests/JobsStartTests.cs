using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Jobs J1-J3, J17 and J18 from the host, as a player types them: start and resume, the tutorial,
// its replay, browsing stages in the preview, and back, pause and quit.
public class JobsStartTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "jobs-start-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        HostRunner.Stop();
        Directory.Delete(folder, true);
    }

    static GamePlayer Game { get { return Object.FindObjectOfType<GamePlayer>(); } }

    static string Screen() { return HostRunner.Run("screen"); }

    // A player who has finished the tutorial starts again: the first theme's first stage.
    void StartAfterTutorial()
    {
        HostRunner.Start(folder);
        UserData.Instance.SetTutorialStep(StageManager.Instance.TutorialMax);
        HostRunner.Stop();
        HostRunner.Start(folder);
    }

    // A drag from the first block's centre by (dx, dy); a click on a block starts the stage.
    static void DragFirstBlock(int dx, int dy)
    {
        string[] w = Screen().Split('\n').First(l => l.StartsWith("block ")).Split(' ');
        int c = Array.IndexOf(w, "centre"), x = int.Parse(w[c + 1]), y = int.Parse(w[c + 2]);
        HostRunner.Run(string.Format("drag {0} {1} {2} {3}", x, y, x + dx, y + dy));
        HostRunner.Run("wait 1");
    }

    // The stage's own solution, played by dragging each block along its axis on the screen, from a
    // point of it that no other block hides.
    static void PlayBySolution()
    {
        int blockLayer = 1 << LayerMask.NameToLayer("Block");
        foreach (Move move in Game.StageInfo.stage.solution)
        {
            string line = Screen().Split('\n').First(l => l.StartsWith("block " + move.index + " "));
            string[] w = line.Split(' ');
            int c = Array.IndexOf(w, "centre");
            Func<int, float> num = i => float.Parse(w[i], CultureInfo.InvariantCulture);
            Vector3 centre = new Vector3(num(c + 1), num(c + 2), 0), axis = new Vector3(num(c + 4), num(c + 5), 0);
            Vector3 from = new[] { 0f, 30f, -30f, 60f, -60f }.Select(t => centre + axis * t).First(p =>
                Physics.Raycast(Camera.main.ScreenPointToRay(p), out RaycastHit hit, float.MaxValue, blockLayer)
                && hit.collider.GetComponent<Block>().Index == move.index);
            Vector3 to = from + axis * Math.Sign(move.delta) * (line.Contains("target") ? 600 : 150 * Math.Abs(move.delta));
            HostRunner.Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", from.x, from.y, to.x, to.y));
        }
        HostRunner.Run("wait 3");
    }

    [Fact]
    public void J1_AFirstStartShowsTheTutorialAndASecondStartResumesTheLastStage()
    {
        HostRunner.Start(folder);
        Assert.Equal((GameMode.Tutorial, 0), (Game.StageInfo.mode, Game.StageInfo.StageIdx));
        UserData.Instance.SetTutorialStep(StageManager.Instance.TutorialMax);
        HostRunner.Stop();

        HostRunner.Start(folder);
        Assert.Contains("titleText: THE EARTH 1", Screen());
        HostRunner.Run("tap listButton");
        HostRunner.Run("wait 3");
        HostRunner.Run("tap Stage4");
        HostRunner.Run("wait 3");
        HostRunner.Stop();

        HostRunner.Start(folder);
        Assert.Contains("titleText: THE EARTH 4", Screen());
        Assert.Equal((GameMode.Basic, 3), (Game.StageInfo.mode, Game.StageInfo.StageIdx));
    }

    [Fact]
    public void J2_TheTutorialStagesLeadThroughTheStageListIntoTheFirstTheme()
    {
        HostRunner.Start(folder);
        DragFirstBlock(0, 0);
        Assert.Contains("StepDragText", Screen());
        PlayBySolution();
        Assert.Contains("ClearText: ", Screen());
        Assert.Equal(1, UserData.Instance.TutorialStep);

        HostRunner.Run("tap TutoNextButton");
        HostRunner.Run("wait 3");
        Assert.Contains("StepCameraText", Screen());
        // While the camera step shows, a block does not move; turning the board past 45 degrees ends
        // the step and the hint shows the way.
        string before = Screen();
        DragFirstBlock(0, 250);
        Assert.Equal(before, Screen());
        Assert.False(Game.IsHintNow);
        HostRunner.Run("drag 100 300 450 300");
        Assert.DoesNotContain("StepCameraText", Screen());
        Assert.True(Game.IsHintNow);
        PlayBySolution();
        Assert.Equal(2, UserData.Instance.TutorialStep);

        // The stage list is the third step: back does not leave it; the first theme's stage 1 is picked.
        HostRunner.Run("tap TutoNextButton");
        HostRunner.Run("wait 3");
        HostRunner.Run("key Escape");
        Assert.Contains("THE EARTH/nameText: THE EARTH", Screen());
        HostRunner.Run("tap THE EARTH");
        HostRunner.Run("wait 3");
        HostRunner.Run("tap Stage1");
        HostRunner.Run("wait 3");
        Assert.Equal(("THE EARTH", 0, GameMode.Basic), (Game.StageInfo.SetName, Game.StageInfo.StageIdx, Game.StageInfo.mode));
        Assert.False(MainUI.Instance.SelectPuzzleUI.IsShow);
        Assert.Equal("THE EARTH", PlayerPrefs.GetString("LAST_Basic_SET"));
    }

    [Fact]
    public void J3_ReplayingTheTutorialStartsItsFirstStageAgain()
    {
        StartAfterTutorial();
        Assert.Equal(GameMode.Basic, Game.StageInfo.mode);

        HostRunner.Run("tap GameManager.ResetTutorial");
        HostRunner.Run("wait 3");
        Assert.Equal((GameMode.Tutorial, 0), (Game.StageInfo.mode, Game.StageInfo.StageIdx));
        Assert.Equal(0, UserData.Instance.TutorialStep);

        // In a tutorial stage, back asks to quit.
        DragFirstBlock(0, 0);
        HostRunner.Run("key Escape");
        Assert.Contains("CommonPopupUI/DescText: " + LanguageManager.Instance.GetText(CommonPopupUI.MessageQuiStrKey), Screen());
    }

    [Fact]
    public void J17_ArrowsAndArrowKeysBrowseTheThemesStages()
    {
        StartAfterTutorial();
        // At the first stage the left arrow is hidden and the left key changes nothing.
        Assert.Contains("no active button at LeftObj", HostRunner.Run("tap LeftObj"));
        HostRunner.Run("key LeftArrow");
        Assert.Equal(0, Game.StageInfo.StageIdx);

        HostRunner.Run("tap RightObj");
        HostRunner.Run("wait 1");
        HostRunner.Run("key RightArrow");
        HostRunner.Run("wait 1");
        Assert.Contains("titleText: THE EARTH 3", Screen());
        HostRunner.Run("tap LeftObj");
        HostRunner.Run("wait 1");
        Assert.Contains("titleText: THE EARTH 2", Screen());
        Assert.Equal(1, PlayerPrefs.GetInt("LAST_Basic_IDX"));
    }

    [Fact]
    public void J18_BackAndEscapeCloseScreensPauseAndAskToQuit()
    {
        StartAfterTutorial();
        HostRunner.Run("tap listButton");
        HostRunner.Run("wait 2");
        HostRunner.Run("key Escape");
        HostRunner.Run("wait 2");
        Assert.False(MainUI.Instance.SelectPuzzleUI.IsShow);

        HostRunner.Run("tap PlayButton");
        HostRunner.Run("wait 2");
        Assert.True(Game.IsPlay);
        HostRunner.Run("tap backButton");
        HostRunner.Run("wait 2");
        Assert.True(Game.IsPause);

        string quit = "CommonPopupUI/DescText: " + LanguageManager.Instance.GetText(CommonPopupUI.MessageQuiStrKey);
        HostRunner.Run("key Escape");
        Assert.Contains(quit, Screen());
        HostRunner.Run("tap CancelButton");
        Assert.DoesNotContain(quit, Screen());
        HostRunner.Run("key Escape");
        HostRunner.Run("tap OKButton");
        Assert.True(HostRunner.Ended);
    }
}
