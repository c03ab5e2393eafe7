/*
 * Checks item stock, purchases and ads through the host. The StartAfterTutorial overload writes
 * the hint and undo counts into the saved record. For a stock set to zero it also writes a
 * zero-time pref in DateTime ticks, so the refill countdown began that many seconds earlier.
 * Purchases are expected to end in the failure popup and leave no purchase in prefs.json. A
 * rewarded ad prints its shown line, then grants undos or hints or opens a row. Several tests
 * restart on the same folder to check what was kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Items, purchases and ads from the player's side (jobs J9-J16): undo, hint, their refill and their
// in-game store, the theme and ad-free purchases (unpaid), restore, the ad that opens a locked row,
// and the interstitial and banner calls.
public class JobsItemsTests : HostFixture
{
    // A player past the tutorial, with the given hints and undos; a stock at zero ran out the given
    // seconds ago (on the device clock, which the time stand-in serves).
    string StartAfterTutorial(int hints = 3, int undos = 5, double hintsOutFor = 0, double undosOutFor = 0)
    {
        var prefs = new Dictionary<string, string>();
        // Only a stock at zero gets a stamp, holding local-time ticks written with the invariant
        // culture.
        if (hints == 0) prefs["HINT_ZERO_TIME"] = DateTime.Now.AddSeconds(-hintsOutFor).Ticks.ToString(CultureInfo.InvariantCulture);
        if (undos == 0) prefs["UNDO_ZERO_TIME"] = DateTime.Now.AddSeconds(-undosOutFor).Ticks.ToString(CultureInfo.InvariantCulture);
        // The record callback overwrites both counts in the serialized record before the host
        // starts.
        return StartWith(AfterTutorial, prefs: prefs, record: data => { data.hintCount = hints; data.undoCount = undos; });
    }

    [Fact]
    public void J9_UndoTakesAMoveBackFreeInBasicCountedInChallenge()
    {
        StartAfterTutorial();
        Move first = Game.StageInfo.stage.solution[0];
        Tap("PlayButton");
        // The block's cells before the move are what the undo must restore.
        string start = Block(first.index).Value.cells;
        Drag(new[] { first });
        Assert.NotEqual(start, Block(first.index).Value.cells);
        Tap("UndoButton");
        Assert.Equal(start, Block(first.index).Value.cells);
        // Still 5, the default stock: an undo in Basic costs nothing.
        Assert.Equal(5, UserData.Instance.UndoCount);

        HostRunner.Stop();
        HostRunner.Start(folder);
        Tap("ChallengeButton");
        // The second tap is what leaves the game in Challenge mode, which the next line checks.
        Tap("ChallengeButton");
        Assert.Equal(GameMode.Challenge, Game.StageInfo.mode);
        Tap("UndoButton");  // nothing to undo: nothing is used
        Assert.Contains("UndoAttach/UndoCountText: 5", Screen());
        Drag(new[] { first });
        // In Challenge every move is counted.
        Assert.Contains("MoveObj/MoveCountText: 1", Screen());
        Tap("UndoButton");
        string screen = Screen();
        Assert.Equal(start, Block(first.index).Value.cells);
        Assert.Contains("UndoAttach/UndoCountText: 4", screen);
        Assert.Contains("MoveObj/MoveCountText: 0", screen);
        // The lower count is already in prefs.json, where the record is stored as an escaped JSON
        // string.
        Assert.Contains("\\\"undoCount\\\":4", File.ReadAllText(Path.Combine(folder, "prefs.json")));
    }

    [Fact]
    public void J10_AHintShowsTheNextMovesAndUsesAHintAndAFailedSolveShowsItsError()
    {
        StartAfterTutorial();
        Tap("PlayButton");
        Tap("HintButton");
        string screen = Screen();
        Move next = Game.StageInfo.stage.solution[0];
        // The hint names the first solution move's block and delta, with 5 hinted moves left.
        Assert.Contains("hint block " + next.index + " moves " + next.delta + ", 5 hinted moves left", screen);
        // The number of glow images must equal what HintMoveCount gives for step 0.
        Assert.Equal(RushHourHelper.HintMoveCount(0), screen.Split('\n').Count(l => l.StartsWith("image Canvas/GameUI/HintUI/HintGlow")));
        // One of the three hints has been used.
        Assert.Contains("GameUI/HintCountText: 2", screen);
        // Following the hint moves it on to the next move, and its last move clears the stage.
        Drag(new[] { next });
        Assert.Contains("4 hinted moves left", Screen());
        // Follows each printed hint until no hint line is left; the pattern also matches negative
        // deltas.
        for (Match m; (m = Regex.Match(Screen(), @"hint block (\d+) moves (-?\d+)")).Success; )
            Drag(new[] { new Move(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value)) });
        Run("wait 3");
        Assert.True(Game.IsFinish);

        // A board the solver cannot solve (its blocking block made too long to move): the error
        // popup, and no hint is used.
        StageAsset unsolvable = StageManager.Instance.GetStageSet("THE EARTH").stages[1];
        // The asset's text is changed and its solution emptied before NextButton, so the next
        // stage loads this board.
        unsolvable.stage = "dd.\te..\tec.\t\na..\t...\t.c.\t\na*.\t.*.\t.c.\t\n";
        unsolvable.solution = new List<Move>();
        Tap("resultUI/NextButton");
        Assert.Equal(1, Game.StageInfo.StageIdx);
        Tap("HintButton");
        Run("wait 3");
        screen = Screen();
        Assert.Contains(Popup("ERROR_FAIL_HINT"), screen);
        Assert.DoesNotContain("hint block", screen);
        // Still 2: a failed solve does not use a hint.
        Assert.Equal(2, UserData.Instance.HintCount);
    }

    [Fact]
    public void J11_UsedUpItemsCountDownOnTheSyncedClockThenRefill()
    {
        // Hints ran out a minute ago (ten to wait), undos six minutes ago (five to wait).
        StartAfterTutorial(hints: 0, undos: 0, hintsOutFor: 60, undosOutFor: 360);
        Tap("ChallengeButton");
        Tap("ChallengeButton");
        Assert.True(TimeManager.Instance.IsSync);

        string screen = Screen();
        // Hints ran out 60 seconds into a ten-minute wait, so about 09:00 is left; the pattern
        // allows down to 08:4x for the time the start takes.
        Assert.Matches(new Regex(@"GameUI/HintDescText: 0(8:[45]\d|9:00)"), screen);
        Assert.Contains("UndoAttach/UndoCountText: 1", screen);
        Assert.Equal((0, 1), (UserData.Instance.HintCount, UserData.Instance.UndoCount));
        // The undo wait had already passed, so one undo was given and its zero time cleared.
        Assert.False(UserData.Instance.HasUndoZeroTime);
    }

    [Fact]
    public void J12_WithNoneLeftTheStoreOpensItsPurchaseFailsUnpaidAndItsAdGivesUndos()
    {
        StartAfterTutorial(undos: 0);
        Tap("ChallengeButton");
        Tap("ChallengeButton");
        Drag(new[] { Game.StageInfo.stage.solution[0] });

        Tap("UndoButton");
        Assert.True(MainUI.Instance.UndoStore.IsShow);
        // With no undos left, the tap opens the store and the move is not undone.
        Assert.Equal(1, Game.MoveCount);

        Tap("IngameStoreUI.OnClickedUndo20Button");
        Assert.Contains(Popup(CommonPopupUI.ErrorFailPurchaseStrKey), Screen());
        // The failed purchase leaves the stock at zero.
        Assert.Equal(0, UserData.Instance.UndoCount);

        Tap("UndoButton");
        string log = Tap("IngameStoreUI.OnClickedUndoAdButton");
        Assert.Contains("[ad] rewarded video shown", log);
        // The ad gives AdUndoCount undos, and the undo that follows uses one of them.
        Assert.Contains("UndoAttach/UndoCountText: " + RushHourHelper.AdUndoCount, Screen());
        Tap("UndoButton");
        Assert.Equal(0, Game.MoveCount);
        Assert.Equal(RushHourHelper.AdUndoCount - 1, UserData.Instance.UndoCount);
    }

    [Fact]
    public void J13_BuyingAThemeOrAdFreeFailsUnpaidWithThePopup()
    {
        StartAfterTutorial();
        // The main screen offers no theme for sale.
        Assert.DoesNotContain("BuyThemeButton/", Screen());
        Tap("listButton");
        Tap("MARS");
        StageSet mars = StageManager.Instance.GetStageSet("MARS");
        Assert.Contains("BuyThemeButton/DescRext: " + string.Format(Text("BUY_THEME"), Text(mars.languageKey)), Screen());

        Tap("BuyThemeButton");
        Assert.Contains(Popup(CommonPopupUI.ErrorFailPurchaseStrKey), Screen());
        Tap("CommonPopupUI.OnClickedOkButton");
        Assert.DoesNotContain("CommonPopupUI/DescText", Screen());
        // Ad-free is bought in the store.
        Tap("TitleUI/backButton");
        Tap("ShopButton");
        Tap("StoreUI/BuyAdFreeButton");
        Assert.Contains(Popup(CommonPopupUI.ErrorFailPurchaseStrKey), Screen());

        Assert.False(GameIAPManager.GetPurchased(mars.key) || GameIAPManager.IsAdFree);
        Assert.DoesNotContain("IAP_PURCHASED", File.ReadAllText(Path.Combine(folder, "prefs.json")));
        // The first stage past the free rows still needs an ad, since nothing was bought.
        Assert.Equal(StageManager.StageState.Ad, StageManager.Instance.GetStageState(mars, StageManager.FreeStageRowCount * StageManager.StageInRow));
    }

    [Fact]
    public void J14_RestoreFromTheStoreFindsNothingUnpaid()
    {
        StartAfterTutorial();
        Tap("ShopButton");
        Assert.True(MainUI.Instance.StoreUI.IsShow);

        string log = Tap("StoreUI/RestoreButton");
        // The restore request is printed, with no error line.
        Assert.Contains("[store] restore", log);
        Assert.DoesNotContain("[error]", log);
        Assert.False(GameIAPManager.IsAllTheme || GameIAPManager.IsAdFree);
    }

    [Fact]
    public void J15_ALockedRowOpensAfterItsAd()
    {
        StartAfterTutorial();
        Tap("listButton");
        Tap("MARS");
        Assert.Contains("image Canvas/SelectPuzzleUI/StagesParent/stageRowSample(Clone)/Stage11/Lock", Screen());
        Tap("Stage11");
        string screen = Screen();
        // Each slot of the locked row shows its stage number, from 11 onward.
        for (int i = 1; i <= StageManager.StageInRow; i++)
            Assert.Contains("LockedStageUI/hlg/Stage" + i + ": " + (10 + i), screen);
        // Play cannot be tapped until the ad has been watched.
        Assert.Contains("not interactable", Tap("PlayButton"));

        string log = Tap("PlayAdButton");
        Assert.Contains("[ad] rewarded video shown", log);
        Tap("PlayButton");
        Assert.True(Game.IsPlay);
        StageSet mars = StageManager.Instance.GetStageSet("MARS");
        // A stage of the opened row is now Normal.
        Assert.Equal(StageManager.StageState.Normal, StageManager.Instance.GetStageState(mars, 14));

        // The row stays open.
        HostRunner.Stop();
        HostRunner.Start(folder);
        // After the restart the row's ad is still recorded as watched.
        Assert.True(UserData.Instance.IsShowStageAd(mars, 12));
    }

    [Fact]
    public void J16_TheBannerShowsPastTheTutorialAndTheInterstitialAfterEnoughClears()
    {
        Directory.CreateDirectory(folder);
        // A fresh player at the start of the tutorial gets no banner.
        Assert.DoesNotContain("[ad] banner shown", HostRunner.Start(folder));
        HostRunner.Stop();

        Assert.Contains("[ad] banner shown", StartAfterTutorial());
        Tap("listButton");
        Tap("MARS");
        Tap("Stage1");
        Tap("PlayButton");
        // 60 points a clear of a later theme, a point a second: the ad comes with the third
        // clear's restart (the result's next and restart both check).
        StageAsset stage = Game.StageInfo.stage;
        List<string> restarts = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            Drag(stage.solution);
            Run("wait 5");
            // The board line must read finished before the restart, so each pass counts as a
            // clear.
            Assert.Contains("finished", Screen().Split('\n').First(l => l.StartsWith("board ")));
            restarts.Add(Tap("resultUI/RestartButton"));
        }
        // Only the third restart shows the interstitial.
        Assert.Equal(new[] { false, false, true }, restarts.Select(o => o.Contains("[ad] interstitial shown")));
        Assert.True(Game.IsPlay);
    }
}
