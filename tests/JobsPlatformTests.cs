using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Play Games, AR and the board's rotation from the player's side (jobs J29-J31).
public class JobsPlatformTests : HostFixture
{
    [Fact]
    public void J29_SignInMergesTheSavedGameAndRankingAndStarShowTheBoards()
    {
        // A saved game from another device: past the tutorial, two clears, more hints.
        Directory.CreateDirectory(Path.Combine(folder, "savedgames"));
        File.WriteAllText(Path.Combine(folder, "savedgames", UserDataSaveLoad.UserDataKey),
            "{\"hintCount\":9,\"undoCount\":1,\"tutorialStep\":2,\"basic_clears\":[\"earth_01\",\"earth_02\"]}");
        HostRunner.Start(folder);

        // Merged at sign-in, before the first stage is chosen: the board is the first theme's.
        Assert.Contains("TitleUI/titleText: THE EARTH 1", Screen());
        var saved = JsonUtility.FromJson<SerializableUserData>(PlayerPrefs.GetString(UserDataSaveLoad.UserDataKey));
        Assert.Equal((2, 9, 5), (saved.tutorialStep, saved.hintCount, saved.undoCount));
        Assert.Equal(new[] { "earth_01", "earth_02" }, saved.basic_clears);

        Assert.Contains("[play games] leaderboards:", Run("tap RankingButton"));
        Assert.Contains(PlatformDependent.ACHIEVEMENT_TUTORIAL_CLEAR + " 100%", Run("tap StarButton"));

        // A clear's achievement is still there at the next start.
        Tap("PlayButton");
        Drag(Game.StageInfo.stage.solution);
        Run("wait 3");
        HostRunner.Stop();
        HostRunner.Start(folder);
        Assert.Contains(PlatformDependent.ACHIEVEMENT_THE_EARTH_CLEAR + " ", Run("tap StarButton"));
    }

    [Fact]
    public void J30_ARFindsThePlanePlacesTheBoardAndPlaysToTheResult()
    {
        StartAfterTutorial();
        Run("tap AROnOffUI.OnClickedButton");
        string screen = Screen();
        Assert.Contains("descText: " + Text("AR_SURFACE_DETECTION"), screen);
        Assert.DoesNotContain("text Canvas/", screen);
        Assert.Empty(Blocks(screen));
        Assert.Contains("not drawn", Run("tap CenterButtons/PlayButton"));

        Run("wait 1");
        Assert.Contains("descText: " + Text("AR_START_GAME"), Screen());
        Assert.Contains("action=init_position", Run("tap ARManager/PlayButton"));
        screen = Screen();
        Assert.DoesNotContain("descText", screen);
        Assert.Contains("TitleUI/titleText: THE EARTH 1", screen);

        // The first stage's solution: block 2 one cell on, then the target out.
        ClickBoard();
        var blocks = Blocks(Run("wait 1") + Screen());
        Drag(blocks[2], 150);
        Drag(blocks[1], 150);
        string log = Run("wait 4");
        Assert.Contains("[gif] saved", log);
        Assert.True(File.Exists(Path.Combine(folder, "gif", "AR_CLIP.gif")));
        Assert.Contains("/ClearText: ", Screen());

        // The next stage is played in AR too; the toggle turns AR off.
        Tap("resultUI/NextButton");
        Assert.Contains("category=ar action=off", Run("tap AROnOffUI.OnClickedButton"));
        Assert.False(ARManager.Instance.IsOnAR);
    }

    [Fact]
    public void J31_DraggingOffTheBlocksTurnsTheBoard()
    {
        StartAfterTutorial();
        var before = Blocks(Screen());
        Run("drag 150 400 650 400");
        var after = Blocks(Screen());

        Assert.Equal(before.Select(b => b.cells), after.Select(b => b.cells));
        Assert.True(Math.Abs(after[0].centre.x - before[0].centre.x) > 30 || Math.Abs(after[0].axis.x - before[0].axis.x) > 0.3f);
    }
}
