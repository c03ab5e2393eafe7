/*
 * Tests StageManager, UserData and GameAdManager without the host, on stage sets built in code.
 * Each set repeats one small stage with a move count of 10. Every test instance points
 * EngineHost.PlayerFolder at a new temporary folder and loads user data from it, so saved progress
 * starts empty. Calling UserDataSaveLoad.Load again inside a test rereads what was saved, which
 * checks persistence. Dispose destroys the StageManager object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// StageManager, UserData and GameAdManager on small stage sets built here.
public class ModelTests : IDisposable
{
    readonly StageManager stages;
    /// <summary>
    /// Sizes are 7, 15, 2 and 3 stages; only earth is free among the two themes.
    /// </summary>
    readonly StageSet earth, paid, tutorial, daily;

    public ModelTests()
    {
        // A fresh folder per instance keeps saved data from one test out of the next; the "N"
        // format gives 32 hex digits without hyphens.
        EngineHost.PlayerFolder = Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(EngineHost.PlayerFolder);
        UserDataSaveLoad.Load();

        earth = MakeSet("THE EARTH", true, 7);
        paid = MakeSet("MARS", false, 15);
        tutorial = MakeSet("Tutorial", true, 2);
        daily = MakeSet("Daily", true, 3);

        stages = new GameObject("StageManager").AddComponent<StageManager>();
        // Only earth and paid are themes; tutorial and daily are given to their own fields and
        // stay out of the theme list.
        stages.stageSets = new List<StageSet> { earth, paid };
        stages.tutorialSet = tutorial;
        stages.dailyPuzzleSet = daily;
    }

    public void Dispose()
    {
        UnityEngine.Object.DestroyImmediate(stages.gameObject);
    }

    static StageSet MakeSet(string shownName, bool isFree, int count)
    {
        StageSet set = ScriptableObject.CreateInstance<StageSet>();
        set.shownName = shownName;
        // "THE EARTH" becomes "the_earth", so its stages are named the_earth_0 to the_earth_6, the
        // names the UserData tests reuse.
        set.key = shownName.Replace(" ", "_").ToLowerInvariant();
        set.analyticsKey = set.key;
        set.isFree = isFree;
        set.stages = new List<StageAsset>();
        set.skins = new List<StageSkin>();
        for (int i = 0; i < count; i++)
        {
            StageAsset stage = ScriptableObject.CreateInstance<StageAsset>();
            stage.name = set.key + "_" + i;
            stage.stage = "..a.\t**a.\t....\t....\t\n";
            stage.move = 10;
            set.stages.Add(stage);
        }
        return set;
    }

    static T MakeBehaviour<T>(Action<T> fill = null) where T : MonoBehaviour
    {
        // The object is inactive while the component is added and filled, so Unity runs its Awake
        // only when it is activated, after fill has set its fields.
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T behaviour = go.AddComponent<T>();
        fill?.Invoke(behaviour);
        go.SetActive(true);
        return behaviour;
    }

    [Fact]
    public void RowsOfAPaidThemeAreFreeThenWaitForAnAd()
    {
        // The first FreeStageRowCount rows are open, the next waits for an ad.
        Assert.Equal(StageManager.StageState.Normal, stages.GetStageState(paid, 0));
        // This is the last index of the free rows.
        Assert.Equal(StageManager.StageState.Normal, stages.GetStageState(paid, StageManager.FreeStageRowCount * StageManager.StageInRow - 1));
        // One past the first index of the first row that waits for an ad.
        int locked = StageManager.FreeStageRowCount * StageManager.StageInRow + 1;
        Assert.Equal(StageManager.StageState.Ad, stages.GetStageState(paid, locked));
        Assert.Equal(StageManager.StageState.Ad, stages.GetStageState(StageInfo.CreateStageInfo(GameMode.Challenge, paid, locked)));
        // Index 6 is the last stage of the free theme, and it is open although it lies past the
        // free rows.
        Assert.Equal(StageManager.StageState.Normal, stages.GetStageState(earth, 6));
        Assert.True(stages.IsThemePurchasedOrFree("THE EARTH"));
        Assert.False(stages.IsThemePurchasedOrFree("MARS"));
        Assert.Equal(StageManager.StageState.Normal, stages.GetStageState(StageInfo.CreateTutorialStageInfo(0)));

        // Watching the ad from any stage of the row opens the whole row, and it stays open.
        UserData.Instance.ShowStageAd(paid, locked);
        // locked - 1 is the first stage of the same row, so the ad watched at locked opened it as
        // well.
        Assert.Equal(StageManager.StageState.Normal, stages.GetStageState(paid, locked - 1));
        Assert.True(UserData.Instance.IsShowStageAd(paid, locked - 1));
        // Rereading the saved data shows the opened row survives a reload.
        UserDataSaveLoad.Load();
        Assert.Equal(StageManager.StageState.Normal, stages.GetStageState(paid, locked + 3));
    }

    [Fact]
    public void ChallengeStarsFollowTheMoveCount()
    {
        // Arguments are the stage's move count and the moves used. At or under the count gives 3,
        // so 9 and 10 both do; 15 still gives 2, 16 drops to 1, and 0 gives no stars.
        Assert.Equal(3, StageManager.ChallengeStar(10, 9));
        Assert.Equal(3, StageManager.ChallengeStar(10, 10));
        Assert.Equal(2, StageManager.ChallengeStar(10, 15));
        Assert.Equal(1, StageManager.ChallengeStar(10, 16));
        Assert.Equal(0, StageManager.ChallengeStar(10, 0));

        // The stars of a stage come from its best saved move count.
        StageInfo info = StageInfo.CreateStageInfo(GameMode.Challenge, earth, 2);
        // With no saved count, the stage has no stars.
        Assert.Equal(0, StageManager.ChallengeStar(info));
        UserData.Instance.ClearChallenge(info.stage.name, 14);
        Assert.Equal(2, StageManager.ChallengeStar(info));
        // A worse count of 20 leaves the saved 14 in place; only a better count replaces it.
        UserData.Instance.ClearChallenge(info.stage.name, 20);
        Assert.Equal(14, UserData.Instance.GetChallengeMove(info.stage.name));
        UserData.Instance.ClearChallenge(info.stage.name, 10);
        Assert.Equal(3, stages.GetStar(info.stage.name, UserData.Instance.GetChallengeMove(info.stage.name)));
        Assert.True(UserData.Instance.GetChallengeClear(info.stage.name));
        // A challenge clear does not count as a basic clear of the same stage.
        Assert.False(UserData.Instance.GetBasicClear(info.stage.name));
    }

    [Fact]
    public void NextLeftAndRightStopAtTheEndsOfASet()
    {
        StageInfo first = StageInfo.CreateStageInfo(GameMode.Basic, earth, 0);
        StageInfo last = StageInfo.CreateStageInfo(GameMode.Basic, earth, 6);

        Assert.Null(stages.LeftStage(first));
        Assert.Null(stages.RightStage(last));
        Assert.Null(stages.FindNextStage(last));
        Assert.Equal(1, stages.RightStage(first).StageIdx);
        Assert.Equal(5, stages.LeftStage(last).StageIdx);

        // The next stage keeps the set and mode of the current one.
        StageInfo next = stages.FindNextStage(StageInfo.CreateStageInfo(GameMode.Challenge, paid, 3));
        Assert.Equal(("MARS", 4, GameMode.Challenge), (next.SetName, next.StageIdx, next.mode));

        // After the last tutorial stage, none: the stage list (the tutorial's third step) follows.
        Assert.Equal(GameMode.Tutorial, stages.FindNextStage(StageInfo.CreateTutorialStageInfo(0)).mode);
        // The tutorial set has two stages, so after index 1 there is no next stage.
        Assert.Null(stages.FindNextStage(StageInfo.CreateTutorialStageInfo(1)));

        StageInfo again = stages.RestartStage(next);
        Assert.Equal((next.stage, next.mode), (again.stage, again.mode));
    }

    [Fact]
    public void TheCurrentStageIsOfTheLastModePlayedAndEachModeKeepsItsLastStage()
    {
        UserData.Instance.SetTutorialStep(2);
        stages.SetLastStage(StageInfo.CreateStageInfo(GameMode.Basic, paid, 4));
        stages.SetLastStage(StageInfo.CreateStageInfo(GameMode.Challenge, earth, 5));
        // The last call was in Challenge mode, so the current stage is that one, while Basic keeps
        // MARS index 4.
        StageInfo current = stages.FindCurrentStage();
        Assert.Equal(("THE EARTH", 5, GameMode.Challenge), (current.SetName, current.StageIdx, current.mode));
        Assert.Equal(("MARS", 4), (stages.FindLastBasicStage().SetName, stages.FindLastBasicStage().StageIdx));
        Assert.Equal(5, stages.FindLastChallengeStage().StageIdx);
    }

    [Fact]
    public void UserDataIsSavedLoadedBackAndMerged()
    {
        UserData user = UserData.Instance;
        int hints = user.HintCount;
        user.ClearBasic("the_earth_0");
        // Clearing the same stage twice is counted once: TotalClear below is 2, from this basic
        // clear and the challenge clear of the_earth_1.
        user.ClearBasic("the_earth_0");
        user.ClearChallenge("the_earth_1", 12);
        // Marks the stage as played in Basic only, with no clear.
        user.PlayStageBasic("the_earth_2");
        user.AddHintCount(4);
        user.ChallengeOpened = true;
        Assert.Equal(2, user.TotalClear);
        Assert.Equal(FirstDailyState.Not_Shown, user.FirstDailyState);

        UserDataSaveLoad.Load();
        user = UserData.Instance;
        Assert.True(user.GetBasicClear("the_earth_0"));
        Assert.Equal(12, user.GetChallengeMove("the_earth_1"));
        Assert.True(user.IsStagePlayedBasic("the_earth_2"));
        Assert.False(user.IsStagePlayedChallenge("the_earth_2"));
        Assert.Equal(hints + 4, user.HintCount);
        Assert.True(user.ChallengeOpened);
        Assert.Equal((1, 1, 2), (user.BasicLevel, user.ChallengeLevel, user.TotalClear));

        // A saved game from another device: the lists join, the better records win.
        SerializableUserData cloud = new SerializableUserData
        {
            tutorialStep = 2,
            basic_clears = new List<string> { "mars_0" },
            basic_and_challenge_clears = new List<string> { "mars_0", "the_earth_1" },
            challenge_moves = new List<SerializableUserData.SerializableChallengeMove>
            {
                new SerializableUserData.SerializableChallengeMove("the_earth_1", 10),
                new SerializableUserData.SerializableChallengeMove("mars_3", 11),
            },
            daily_puzzle_clears = new List<string> { "20240102" },
            firstDailyState = (int)FirstDailyState.Cleared,
        };
        // The merged lists join the local ones; for the_earth_1 the lower count of 10 replaces the
        // local 12.
        user.MergeData(JsonUtility.ToJson(cloud));
        // Merging an empty string leaves the data unchanged, as the assertions after the reload
        // show.
        user.MergeData(string.Empty);

        UserDataSaveLoad.Load();
        user = UserData.Instance;
        Assert.Equal(2, user.TutorialStep);
        Assert.True(user.GetBasicClear("mars_0") && user.GetBasicClear("the_earth_0"));
        Assert.Equal((10, 11), (user.GetChallengeMove("the_earth_1"), user.GetChallengeMove("mars_3")));
        Assert.Equal(3, user.TotalClear);
        Assert.Equal(1, user.DailyPuzzleClearCount);
        Assert.Equal(FirstDailyState.Cleared, user.FirstDailyState);
        Assert.Equal("2.5", user.AverageStarTier);
    }

    [Fact]
    public void UsingTheLastHintOrUndoMarksWhenItRanOut()
    {
        UserData user = UserData.Instance;
        while (user.HintCount > 0) user.UseHint();
        // Running out of hints marks only the hint time; the undo mark waits for its own count to
        // reach zero.
        Assert.True(user.HasHintZeroTime && !user.HasUndoZeroTime);
        while (user.UndoCount > 0) user.UseUndo();
        Assert.True(user.HasUndoZeroTime);
    }

    [Fact]
    public void ADayCountsOneDailyClearAndHasOnePuzzleOfThePool()
    {
        UserData.Instance.ClearDailyPuzzle("20240101");
        // Clearing the same date a second time does not raise the count.
        UserData.Instance.ClearDailyPuzzle("20240101");
        Assert.Equal(1, UserData.Instance.DailyPuzzleClearCount);

        // One puzzle of the pool a day, the same all day.
        StageInfo today = StageInfo.CreateDailyStageInfo("20240101", new DateTime(2024, 1, 1));
        StageInfo tomorrow = StageInfo.CreateDailyStageInfo("20240102", new DateTime(2024, 1, 2));
        Assert.Same(today.stage, stages.GetDailyPuzzleStage("20240101"));
        // Over the daily pool of 3, the next day's index is one step further on, wrapping: index 2
        // is followed by 0.
        Assert.Equal(1, (tomorrow.StageIdx - today.StageIdx + 3) % 3);
        // Restarting a daily puzzle keeps the same stage.
        Assert.Same(today.stage, stages.RestartStage(today).stage);
    }

    [Fact]
    public void FirstThemeClearsCountLessAndTheTutorialsClearStartsTheCountAfresh()
    {
        // The ad stand-in prints what it shows.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // Splitting on the phrase gives one more part than the number of times it occurs, so
        // subtracting one counts the ads shown.
        Func<int> interstitials = () => output.ToString().Split("interstitial shown").Length - 1;
        try
        {
            GameAdManager ads = MakeBehaviour<GameAdManager>();
            EngineHost.Frame();

            // 15 points a stage of the first theme (60 elsewhere) and a point a second; an ad past 180.
            for (int i = 0; i < 11; i++) ads.ClearStage(true);
            ads.CheckAdShow();
            Assert.Equal(0, interstitials());
            // The tutorial's clear starts the count afresh.
            ads.ClearStage(true);
            ads.ClearTuto();
            ads.CheckAdShow();
            Assert.Equal(0, interstitials());
        }
        finally
        {
            // Restores the console even when an assertion fails, so later tests still write to it.
            Console.SetOut(console);
        }
    }
}
