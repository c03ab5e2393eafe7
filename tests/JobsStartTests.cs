using UnityEngine;
using Xunit;

// Jobs J1-J3, J17 and J18 from the host, as a player types them: start and resume, the tutorial,
// its replay, browsing stages in the preview, and back, pause and quit.
public class JobsStartTests : HostFixture
{
    // A drag from the first block's centre by (dx, dy); a click on a block starts the stage.
    static void DragFirstBlock(int dx, int dy)
    {
        Vector3 centre = Blocks(Screen())[0].centre;
        Drag(centre, centre + new Vector3(dx, dy, 0));
        Run("wait 1");
    }

    [Fact]
    public void J1_AFirstStartShowsTheTutorialAndASecondStartResumesTheLastStage()
    {
        HostRunner.Start(folder);
        Assert.Equal((GameMode.Tutorial, 0), (Game.StageInfo.mode, Game.StageInfo.StageIdx));
        UserData.Instance.SetTutorialStep(StageManager.Instance.TutorialMax);
        PlayerPrefs.SetInt("QUALITY_LEVEL", (int)QualityManager.Quality.High);  // chosen earlier, kept at the next start
        PlayerPrefs.Save();
        HostRunner.Stop();

        HostRunner.Start(folder);
        Assert.Contains("titleText: THE EARTH 1", Screen());
        Assert.Equal(QualityManager.Quality.High, QualityManager.QualityLevel);
        Tap("listButton", 3);
        Tap("Stage4", 3);
        HostRunner.Stop();

        HostRunner.Start(folder);
        Assert.Contains("titleText: THE EARTH 4", Screen());
        Assert.Equal((GameMode.Basic, 3), (Game.StageInfo.mode, Game.StageInfo.StageIdx));
    }

    [Fact]
    public void J2_TheTutorialStagesLeadThroughTheStageListIntoTheFirstTheme()
    {
        HostRunner.Start(folder);
        // The first stage shows only its centre buttons: no menus, no AR toggle.
        Assert.Contains("no active button", Run("tap OptionButton"));
        Assert.Contains("no active", Run("tap AROnOffUI.OnClickedButton"));
        DragFirstBlock(0, 0);
        Assert.Contains("StepDragText", Screen());
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        Assert.Contains("ClearText: ", Screen());
        Assert.Equal(1, UserData.Instance.TutorialStep);

        Tap("TutoNextButton", 3);
        Assert.Contains("StepCameraText", Screen());
        // While the camera step shows, a block does not move; turning the board past 45 degrees ends
        // the step and the hint shows the way.
        string before = Screen();
        DragFirstBlock(0, 250);
        Assert.Equal(before, Screen());
        Assert.False(Game.IsHintNow);
        Run("drag 100 300 450 300");
        Assert.DoesNotContain("StepCameraText", Screen());
        Assert.True(Game.IsHintNow);
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        Assert.Equal(2, UserData.Instance.TutorialStep);

        // The stage list is the third step: back does not leave it; the first theme's stage 1 is picked.
        Tap("TutoNextButton", 3);
        Run("key Escape");
        Assert.Contains("THE EARTH/nameText: THE EARTH", Screen());
        Tap("THE EARTH", 3);
        Tap("Stage1", 3);
        Assert.Equal(("THE EARTH", 0, GameMode.Basic), (Game.StageInfo.SetName, Game.StageInfo.StageIdx, Game.StageInfo.mode));
        Assert.False(MainUI.Instance.SelectPuzzleUI.IsShow);
        Assert.Equal("THE EARTH", PlayerPrefs.GetString("LAST_Basic_SET"));
    }

    [Fact]
    public void J3_ReplayingTheTutorialStartsItsFirstStageAgain()
    {
        StartAfterTutorial();
        Assert.Equal(GameMode.Basic, Game.StageInfo.mode);

        Tap("GameManager.ResetTutorial", 3);
        Assert.Equal((GameMode.Tutorial, 0), (Game.StageInfo.mode, Game.StageInfo.StageIdx));
        Assert.Equal(0, UserData.Instance.TutorialStep);

        // In a tutorial stage, back asks to quit.
        DragFirstBlock(0, 0);
        Run("key Escape");
        Assert.Contains(Popup(CommonPopupUI.MessageQuitStrKey), Screen());
    }

    [Fact]
    public void J17_ArrowsAndArrowKeysBrowseTheThemesStages()
    {
        StartAfterTutorial();
        // At the first stage the left arrow is hidden and the left key changes nothing.
        Assert.Contains("no active button at LeftObj", Run("tap LeftObj"));
        Run("key LeftArrow");
        Assert.Equal(0, Game.StageInfo.StageIdx);

        Tap("RightObj", 1);
        Run("key RightArrow");
        Run("wait 1");
        Assert.Contains("titleText: THE EARTH 3", Screen());
        Tap("LeftObj", 1);
        Assert.Contains("titleText: THE EARTH 2", Screen());
        Assert.Equal(1, PlayerPrefs.GetInt("LAST_Basic_IDX"));
    }

    [Fact]
    public void J18_BackAndEscapeCloseScreensPauseAndAskToQuit()
    {
        StartAfterTutorial();
        Tap("listButton", 2);
        Run("key Escape");
        Run("wait 2");
        Assert.False(MainUI.Instance.SelectPuzzleUI.IsShow);

        Tap("PlayButton", 2);
        Assert.True(Game.IsPlay);
        Tap("backButton", 2);
        Assert.True(Game.IsPause);

        string quit = Popup(CommonPopupUI.MessageQuitStrKey);
        Run("key Escape");
        Assert.Contains(quit, Screen());
        Run("tap CancelButton");
        Assert.DoesNotContain(quit, Screen());
        Run("key Escape");
        Run("tap OKButton");
        Assert.True(HostRunner.Ended);
    }
}
