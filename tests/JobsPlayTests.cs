/*
 * Tests drive the game host through the HostFixture helpers (Tap, Drag, Run, Screen, Blocks) and
 * assert on the text dump that Screen returns. That dump is one line per element, in forms such as
 * "path: text", "image path" and "board ...". Solve plays a stage by dragging its stored solution,
 * optionally after moves that undo each other. Tests that stop the host and start it again on the
 * same folder check what was saved.
 */
using System.Linq;
using Xunit;

// Playing the themes' stages from the player's side (jobs J4-J8): the stage list, a stage played
// to its end by drags, the challenge stars, the result's restart and next, and restart mid-play.
public class JobsPlayTests : HostFixture
{
    /// <summary>
    /// Every tap in this class passes 3 as the second argument to the fixture's Tap.
    /// </summary>
    static string Tap(string what) { return Tap(what, 3); }

    static StageAsset Stage(string set, int idx) { return StageManager.Instance.GetStageSet(set).stages[idx]; }

    static string[] Images(string screen, string under)
    {
        // Keeps the dump lines that start with "image " plus the path prefix, trims them, then
        // drops the first six characters, the length of "image ". So "image
        // Canvas/ChallengeUI/Star" yields "Canvas/ChallengeUI/Star", and the tests count the
        // matches as stars or icons.
        return screen.Split('\n').Where(l => l.StartsWith("image " + under)).Select(l => l.Trim().Substring(6)).ToArray();
    }

    /// <summary>
    /// Each detour is the first solution move followed by its reverse, so the board ends where it
    /// began but the move count grows by two. extraMoves is halved with integer division, so 2
    /// gives one pair and an odd value loses its last move.
    /// </summary>
    static void Solve(StageAsset stage, int extraMoves = 0)
    {
        Move first = stage.solution[0];
        for (int i = 0; i < extraMoves / 2; i++)
            Drag(new[] { first, new Move(first.index, -first.delta) });
        Drag(stage.solution);
        // Gives the clear time to reach the result screen before the caller reads it.
        Run("wait 5");
    }

    [Fact]
    public void J4_TheListOpensFromTheTitleAndPicksAStageInEitherMode()
    {
        StartAfterTutorial();
        string log = Tap("listButton");
        string list = Screen();
        // All six rows of THE EARTH are set up, the spacers between its skins included.
        Assert.DoesNotContain("[error]", log);
        Assert.Contains("SelectPuzzleUI/TitleText: " + Text("SELECT_PUZZLE_BASIC_MODE"), list);
        // A thirtieth stage button labelled 30 shows that the whole set's rows were built.
        Assert.Contains("/Stage30: 30", list);

        Tap("ModeToggleButton");
        Assert.Contains("SelectPuzzleUI/TitleText: " + Text("SELECT_PUZZLE_CHALLENGE_MODE"), Screen());
        Tap("Stage3");

        Assert.Equal(GameMode.Challenge, Game.StageInfo.mode);
        // Stage3 is the third button, and stage indices count from zero, so it selects index 2.
        Assert.Equal(2, Game.StageInfo.StageIdx);
        Assert.False(MainUI.Instance.SelectPuzzleUI.IsShow);
        Assert.Contains("TitleUI/titleText: THE EARTH 3", Screen());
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
        // Only the first board line of the dump is checked for the finished state.
        Assert.Contains("finished", screen.Split('\n').First(l => l.StartsWith("board ")));
        Assert.Contains("resultUI/ClearUI/ClearText: ", screen);
        Assert.Contains("NextButton/button/TextNext: " + Text("RESULT_NEXT_PUZZLE"), screen);
        Assert.True(UserData.Instance.GetBasicClear("earth_01"));

        // Back to the board, its preview shows the basic-clear tick.
        HostRunner.Stop();
        // Starting again on the same folder reloads the saved clear, which the preview then shows
        // as its icon.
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
        // One detour pair is added, so the run ends two moves above the stage's move count; the
        // two assertions below use stage.move + 2.
        Solve(stage, 2);
        string screen = Screen();
        Assert.Contains("resultUI/ClearUI/MoveText: " + (stage.move + 2), screen);
        Assert.Equal(StageManager.ChallengeStar(stage.move, stage.move + 2), Images(screen, "Canvas/resultUI/ClearUI/Star").Length);

        // The challenge restart event is logged for the first stage; J7 shows the basic mode logs
        // a different event name.
        Assert.Contains("[analytics] firebase stage_restart id=1 ", Tap("resultUI/RestartButton"));
        Solve(stage);
        screen = Screen();
        Assert.Contains("resultUI/ClearUI/ClearText: " + Text("RESULT_GENIUS"), screen);
        Assert.Equal(3, Images(screen, "Canvas/resultUI/ClearUI/Star").Length);
        // The second, shorter run replaced the saved count of stage.move + 2, so the best count is
        // the one kept.
        Assert.Equal(stage.move, UserData.Instance.GetChallengeMove(stage.name));

        HostRunner.Stop();
        HostRunner.Start(folder);
        // After the restart the preview opens again in the last mode played, with the saved three
        // stars.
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
        Assert.Contains("[analytics] firebase stage_restart_basic id=1 ", Tap("resultUI/RestartButton"));
        Assert.True(Game.IsPlay);
        Assert.Equal(0, Game.StageInfo.StageIdx);

        Solve(Stage("THE EARTH", 0));
        Tap("NextButton");
        Assert.True(Game.IsPlay);  // the next stage plays at once
        Assert.Equal(1, Game.StageInfo.StageIdx);
        Assert.Contains("TitleUI/titleText: THE EARTH 2", Screen());

        // The last stage of the set: next opens the list. Back from play, the title bar shows the list button.
        Tap("TitleUI/backButton");
        Tap("listButton");
        // Stage30 is index 29, the set's last stage, so the next button offers the next theme
        // instead of another stage.
        Tap("Stage30");
        Tap("PlayButton");
        Solve(Stage("THE EARTH", 29));
        Assert.Contains("NextButton/button/TextNext: " + Text("RESULT_NEXT_THEME"), Screen());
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
        // Records each block's index and cells as text, so the board after the restart can be
        // compared line by line.
        string start = string.Join("\n", Blocks(Screen()).Select(b => b.index + " " + b.cells));
        Drag(new[] { Stage("THE EARTH", 0).solution[0] });
        Assert.Contains("MoveObj/MoveCountText: 1", Screen());

        Tap("Canvas/RestartButton");
        string screen = Screen();
        Assert.True(Game.IsPlay);
        Assert.Contains("MoveObj/MoveCountText: 0", screen);
        Assert.Equal(start, string.Join("\n", Blocks(screen).Select(b => b.index + " " + b.cells)));
    }
}
