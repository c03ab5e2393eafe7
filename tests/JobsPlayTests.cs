using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Playing the themes' stages from the player's side (jobs J4-J8): the stage list, a stage played
// to its end by drags, the challenge stars, the result's restart and next, and restart mid-play.
public class JobsPlayTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "jobs-play-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        HostRunner.Stop();
        Directory.Delete(folder, true);
        // The record is static: leave a fresh player's record to the tests that follow.
        EngineHost.PlayerFolder = folder;
        UserDataSaveLoad.Load();
    }

    // A player at the given tutorial step; past the tutorial the board shows THE EARTH's first stage.
    void StartAt(int tutorialStep)
    {
        Directory.CreateDirectory(folder);
        EngineHost.PlayerFolder = folder;
        UserDataSaveLoad.Load();
        UserData.Instance.SetTutorialStep(tutorialStep);
        HostRunner.Start(folder);
    }

    void StartAfterTutorial() { StartAt(2); }  // the two tutorial stages cleared

    static GamePlayer Game { get { return Object.FindObjectOfType<GamePlayer>(); } }

    static string Screen() { return HostRunner.Run("screen"); }

    static string Tap(string what) { string o = HostRunner.Run("tap " + what); HostRunner.Run("wait 3"); return o; }

    static StageAsset Stage(string set, int idx) { return StageManager.Instance.GetStageSet(set).stages[idx]; }

    static string[] Images(string screen, string under)
    {
        return screen.Split('\n').Where(l => l.StartsWith("image " + under)).Select(l => l.Trim().Substring(6)).ToArray();
    }

    // "block 3 target cells (0,1,2) (1,1,2) centre 512 800 axis 0.71 -0.70 touch 530 790"
    static (string cells, Vector3 touch, Vector3 axis)? Block(int index)
    {
        foreach (string l in Screen().Split('\n').Where(l => l.StartsWith("block " + index + " ")))
        {
            string[] w = l.Trim().Split(' ');
            int cells = Array.IndexOf(w, "cells"), c = Array.IndexOf(w, "centre"), t = Array.IndexOf(w, "touch");
            Func<int, float> num = i => float.Parse(w[i], CultureInfo.InvariantCulture);
            return (string.Join(" ", w.Skip(cells + 1).Take(c - cells - 1)), new Vector3(num(t + 1), num(t + 2), 0), new Vector3(num(c + 4), num(c + 5), 0));
        }
        return null;
    }

    // Moves as drags along each block's axis on the screen, a cell at a time: a drag grows until the
    // block lands on other cells (or leaves the board). Drags that move nothing are no moves.
    static void Drag(IEnumerable<Move> moves)
    {
        foreach (Move m in moves)
            for (int step = 0; step < Math.Abs(m.delta); step++)
            {
                var b = Block(m.index).Value;
                Vector3 from = b.touch;
                for (float len = 60; len <= 900; len += 60)
                {
                    Vector3 to = from + b.axis * (Math.Sign(m.delta) * len);
                    HostRunner.Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", from.x, from.y, to.x, to.y));
                    var now = Block(m.index);
                    if (now == null || now.Value.cells != b.cells) break;
                }
            }
    }

    static void Solve(StageAsset stage, int extraMoves = 0)
    {
        Move first = stage.solution[0];
        for (int i = 0; i < extraMoves / 2; i++)
            Drag(new[] { first, new Move(first.index, -first.delta) });
        Drag(stage.solution);
        HostRunner.Run("wait 5");
    }

    [Fact]
    public void J4_TheListOpensFromTheTitleAndPicksAStageInEitherMode()
    {
        StartAfterTutorial();
        string log = Tap("listButton");
        string list = Screen();
        // All six rows of THE EARTH are set up, the spacers between its skins included.
        Assert.DoesNotContain("[error]", log);
        Assert.Contains("SelectPuzzleUI/TitleText: " + LanguageManager.Instance.GetText("SELECT_PUZZLE_BASIC_MODE"), list);
        Assert.Contains("/Stage30: 30", list);

        Tap("ModeToggleButton");
        Assert.Contains("SelectPuzzleUI/TitleText: " + LanguageManager.Instance.GetText("SELECT_PUZZLE_CHALLENGE_MODE"), Screen());
        Tap("Stage3");

        Assert.Equal(GameMode.Challenge, Game.StageInfo.mode);
        Assert.Equal(2, Game.StageInfo.StageIdx);
        Assert.False(MainUI.Instance.SelectPuzzleUI.IsShow);
        Assert.Contains("TitleUI/titleText: THE EARTH 3", Screen());
    }

    [Fact]
    public void J4_ALockedStagePickedFromTheListShowsItsRowsLock()
    {
        StartAfterTutorial();
        Tap("listButton");
        Tap("MARS");
        Assert.Single(Images(Screen(), "Canvas/SelectPuzzleUI/StagesParent/stageRowSample(Clone)/Stage12/Lock"));
        string log = Tap("Stage12");

        Assert.DoesNotContain("[error]", log);
        Assert.Equal(StageManager.StageState.Ad, StageManager.Instance.GetStageState(Game.StageInfo));
        string screen = Screen();
        for (int i = 1; i <= StageManager.StageInRow; i++)
            Assert.Contains("LockedStageUI/hlg/Stage" + i + ": " + (10 + i), screen);
        // Play refuses a locked stage.
        Tap("PlayButton");
        Assert.False(Game.IsPlay);
    }

    [Fact]
    public void J4_TheListAfterTheTutorialLeadsToABasicStage()
    {
        StartAt(1);
        // The title bar, and with it the list, waits until the tutorial is done.
        Assert.Contains("no active button", HostRunner.Run("tap listButton"));
        Tap("PlayButton");
        for (int i = 0; i < 3; i++) HostRunner.Run("drag 100 300 500 300");  // the camera step
        Solve(StageManager.Instance.GetTutorialStage(1));
        Tap("TutoNextButton");
        Assert.True(MainUI.Instance.SelectPuzzleUI.IsShow);
        Tap("THE EARTH");
        Tap("Stage1");

        Assert.Equal(GameMode.Basic, Game.StageInfo.mode);
        Assert.Equal("THE EARTH", Game.StageInfo.SetName);
        Assert.Contains("TitleUI/titleText: THE EARTH 1", Screen());
        Assert.Equal(2, UserData.Instance.TutorialStep);
    }

    [Fact]
    public void J5_ABasicStagePlayedByDragsShowsItsResultAndIsSaved()
    {
        StartAfterTutorial();
        Assert.Empty(Images(Screen(), "Canvas/BasicUI/ClearIcon"));
        Tap("PlayButton");
        Assert.True(Game.IsPlay);
        Solve(Stage("THE EARTH", 0));

        string screen = Screen();
        Assert.Contains("finished", screen.Split('\n').First(l => l.StartsWith("board ")));
        Assert.Contains("resultUI/ClearUI/ClearText: ", screen);
        Assert.Contains("resultUI/TextNext: " + LanguageManager.Instance.GetText("RESULT_NEXT_PUZZLE"), screen);
        Assert.True(UserData.Instance.GetBasicClear("earth_01"));

        // Back to the board, its preview shows the basic-clear tick.
        HostRunner.Stop();
        HostRunner.Start(folder);
        Assert.NotEmpty(Images(Screen(), "Canvas/BasicUI/ClearIcon"));
    }

    [Fact]
    public void J6_ChallengeStarsFollowTheMovesInTheResultAndThePreview()
    {
        StartAfterTutorial();
        Tap("ChallengeButton");  // from Basic to Challenge: its preview
        Assert.Equal(GameMode.Challenge, Game.StageInfo.mode);
        Assert.Empty(Images(Screen(), "Canvas/ChallengeUI/Star"));
        Tap("ChallengeButton");  // play
        StageAsset stage = Stage("THE EARTH", 0);
        Solve(stage, 2);
        string screen = Screen();
        Assert.Contains("resultUI/ClearUI/MoveText: " + (stage.move + 2), screen);
        Assert.Equal(StageManager.ChallengeStar(stage.move, stage.move + 2), Images(screen, "Canvas/resultUI/ClearUI/Star").Length);

        Tap("resultUI/RestartButton");
        Solve(stage);
        screen = Screen();
        Assert.Contains("resultUI/ClearUI/ClearText: " + LanguageManager.Instance.GetText("RESULT_GENIUS"), screen);
        Assert.Equal(3, Images(screen, "Canvas/resultUI/ClearUI/Star").Length);
        Assert.Equal(stage.move, UserData.Instance.GetChallengeMove(stage.name));

        HostRunner.Stop();
        HostRunner.Start(folder);
        Assert.Equal(GameMode.Challenge, Game.StageInfo.mode);
        Assert.Equal(3, Images(Screen(), "Canvas/ChallengeUI/Star").Length);
        Tap("listButton");
        Assert.Equal(3, Images(Screen(), "Canvas/SelectPuzzleUI/StagesParent/stageRowSample(Clone)/Stage1/Star").Length);
    }

    [Fact]
    public void J7_TheResultRestartsOrGoesOnAndAtTheSetsEndOpensTheList()
    {
        StartAfterTutorial();
        Tap("PlayButton");
        Solve(Stage("THE EARTH", 0));
        Tap("resultUI/RestartButton");
        Assert.True(Game.IsPlay);
        Assert.Equal(0, Game.StageInfo.StageIdx);

        Solve(Stage("THE EARTH", 0));
        Tap("NextButton");
        Assert.True(Game.IsPlay);  // the next stage plays at once
        Assert.Equal(1, Game.StageInfo.StageIdx);
        Assert.Contains("TitleUI/titleText: THE EARTH 2", Screen());

        // The last stage of the set: next opens the list.
        Tap("listButton");
        Tap("Stage30");
        Tap("PlayButton");
        Solve(Stage("THE EARTH", 29));
        Assert.Contains("resultUI/TextNext: " + LanguageManager.Instance.GetText("RESULT_NEXT_THEME"), Screen());
        Tap("NextButton");
        Assert.True(MainUI.Instance.SelectPuzzleUI.IsShow);
        Assert.False(Game.IsPlay);
    }

    [Fact]
    public void J8_RestartMidPlayGivesAFreshBoardAndMoveCount()
    {
        StartAfterTutorial();
        Tap("ChallengeButton");
        Tap("ChallengeButton");
        string start = string.Join("\n", Screen().Split('\n').Where(l => l.StartsWith("block ")).Select(l => l.Substring(0, l.IndexOf(" centre"))));
        Drag(new[] { Stage("THE EARTH", 0).solution[0] });
        Assert.Contains("GameUI/MoveCountText: 1", Screen());

        Tap("Canvas/RestartButton");
        string screen = Screen();
        Assert.True(Game.IsPlay);
        Assert.Contains("GameUI/MoveCountText: 0", screen);
        Assert.Equal(start, string.Join("\n", screen.Split('\n').Where(l => l.StartsWith("block ")).Select(l => l.Substring(0, l.IndexOf(" centre")))));
    }
}
