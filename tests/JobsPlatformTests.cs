using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Play Games, AR and the board's rotation from the player's side (jobs J29-J31).
public class JobsPlatformTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "jobs-platform-tests-" + Guid.NewGuid().ToString("N"));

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

    // A player past the tutorial, on the first stage of the first theme.
    void StartAfterTutorial()
    {
        Directory.CreateDirectory(folder);
        EngineHost.PlayerFolder = folder;
        UserDataSaveLoad.Load();
        UserData.Instance.SetTutorialStep(2);
        HostRunner.Start(folder);
    }

    // "block 3 target cells (0,1,2) (1,1,2) centre 512 800 axis 0.71 -0.70"
    static (string cells, float x, float y, float dx, float dy)[] Blocks(string screen)
    {
        return screen.Split('\n').Where(l => l.StartsWith("block ")).Select(l =>
        {
            string[] w = l.Trim().Split(' ');
            int cells = Array.IndexOf(w, "cells"), c = Array.IndexOf(w, "centre");
            Func<int, float> num = i => float.Parse(w[i], CultureInfo.InvariantCulture);
            return (string.Join(" ", w.Skip(cells + 1).Take(c - cells - 1)), num(c + 1), num(c + 2), num(c + 4), num(c + 5));
        }).ToArray();
    }

    static string Drag((string cells, float x, float y, float dx, float dy) b, float length)
    {
        return string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", b.x, b.y, b.x + b.dx * length, b.y + b.dy * length);
    }

    [Fact]
    public void J29_SignInMergesTheSavedGameAndRankingAndStarShowTheBoards()
    {
        // A saved game from another device: past the tutorial, two clears, more hints.
        Directory.CreateDirectory(Path.Combine(folder, "savedgames"));
        File.WriteAllText(Path.Combine(folder, "savedgames", UserDataSaveLoad.UserDataKey),
            "{\"hintCount\":9,\"undoCount\":1,\"tutorialStep\":2,\"basic_clears\":[\"earth_01\",\"earth_02\"]}");
        HostRunner.Start(folder);

        // Merged at sign-in, before the first stage is chosen: the board is the first theme's.
        Assert.Contains("TitleUI/titleText: THE EARTH 1", Run("screen"));
        var saved = JsonUtility.FromJson<SerializableUserData>(PlayerPrefs.GetString(UserDataSaveLoad.UserDataKey));
        Assert.Equal((2, 9, 5), (saved.tutorialStep, saved.hintCount, saved.undoCount));
        Assert.Equal(new[] { "earth_01", "earth_02" }, saved.basic_clears);

        Assert.Contains("[play games] leaderboards:", Run("tap RankingButton"));
        Assert.Contains(PlatformDependent.ACHIEVEMENT_TUTORIAL_CLEAR + " 100%", Run("tap StarButton"));
    }

    [Fact]
    public void J30_ARFindsThePlanePlacesTheBoardAndPlaysToTheResult()
    {
        StartAfterTutorial();
        Run("tap AROnOffUI.OnClickedButton");
        string screen = Run("screen");
        Assert.Contains("descText: " + Text("AR_SURFACE_DETECTION"), screen);
        Assert.DoesNotContain("text Canvas/", screen);
        Assert.Empty(Blocks(screen));

        Run("wait 1");
        Assert.Contains("descText: " + Text("AR_START_GAME"), Run("screen"));
        Assert.Contains("action=init_position", Run("tap ARManager/PlayButton"));
        screen = Run("screen");
        Assert.DoesNotContain("descText", screen);
        Assert.Contains("TitleUI/titleText: THE EARTH 1", screen);

        // The first stage's solution: block 2 one cell on, then the target out.
        Run(Drag(Blocks(screen)[0], 0));
        var blocks = Blocks(Run("wait 1") + Run("screen"));
        Run(Drag(blocks[2], 150));
        Run(Drag(blocks[1], 150));
        string log = Run("wait 4");
        Assert.Contains("[gif] saved", log);
        Assert.True(File.Exists(Path.Combine(folder, "gif", "AR_CLIP.gif")));
        Assert.Contains("/ClearText: ", Run("screen"));

        // The next stage is played in AR too; the toggle turns AR off.
        Run("tap resultUI/NextButton");
        Run("wait 2");
        Assert.Contains("category=ar action=off", Run("tap AROnOffUI.OnClickedButton"));
        Assert.False(ARManager.Instance.IsOnAR);
    }

    [Fact]
    public void J31_DraggingOffTheBlocksTurnsTheBoard()
    {
        StartAfterTutorial();
        var before = Blocks(Run("screen"));
        Run("drag 150 400 650 400");
        var after = Blocks(Run("screen"));

        Assert.Equal(before.Select(b => b.cells), after.Select(b => b.cells));
        Assert.True(Math.Abs(after[0].x - before[0].x) > 30 || Math.Abs(after[0].dx - before[0].dx) > 0.3f);
    }
}
