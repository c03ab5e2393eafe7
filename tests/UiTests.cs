using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stage list and the options' switches, tapped through the host as a player would.
public class UiTests : HostFixture
{
    [Fact]
    public void AStagePickedFromTheListIsLoaded()
    {
        StartAfterTutorial();
        GamePlayer game = Game;
        Assert.Equal(0, game.StageInfo.StageIdx);

        // The list opens on the theme of the stage on the board.
        Tap("listButton", 3);
        Assert.Contains("Stage3: 3", Screen());
        Tap("Stage3", 3);

        Assert.Equal("THE EARTH", game.StageInfo.SetName);
        Assert.Equal(2, game.StageInfo.StageIdx);
        Assert.Equal(GameMode.Basic, game.StageInfo.mode);
        Assert.False(MainUI.Instance.SelectPuzzleUI.IsShow);
    }

    [Fact]
    public void ARowOfAThemeNotOwnedShowsItsLockAfterTheFreeRows()
    {
        StartAfterTutorial();
        Tap("listButton", 3);
        ThemeItem paid = Object.FindObjectsOfType<ThemeItem>().First(t => !t.HasSet);
        Tap(paid.name, 3);

        StageItemRowUI[] rows = Object.FindObjectsOfType<StageItemRowUI>();
        Assert.True(rows.Length > StageManager.FreeStageRowCount);
        foreach (StageItemRowUI row in rows)
        {
            int rowIdx = row.stageItems[0].Idx / StageManager.StageInRow;
            Assert.Equal(rowIdx >= StageManager.FreeStageRowCount, row.LockObj.activeSelf);
        }
    }

    [Fact]
    public void AnOptionSwitchWritesItsKey()
    {
        HostRunner.Start(folder);
        bool before = PlayerPrefs.GetInt("BGM_ON", 1) > 0;

        Tap("OptionButton");
        Run("tap BGMToggle");

        Assert.Equal(before ? 0 : 1, PlayerPrefs.GetInt("BGM_ON", 1));
        Assert.Equal(!before, AudioManager.Instance.IsBGMOn);
    }
}
