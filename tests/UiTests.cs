using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stage list and the options' switches, tapped through the host as a player would.
public class UiTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        HostRunner.Stop();
        Directory.Delete(folder, true);
    }

    // A player who has finished the tutorial comes back to the first theme's stages.
    void StartAfterTutorial()
    {
        HostRunner.Start(folder);
        UserData.Instance.SetTutorialStep(StageManager.Instance.TutorialMax);
        HostRunner.Stop();
        HostRunner.Start(folder);
    }

    [Fact]
    public void AStagePickedFromTheListIsLoaded()
    {
        StartAfterTutorial();
        GamePlayer game = Object.FindObjectOfType<GamePlayer>();
        Assert.Equal(0, game.StageInfo.StageIdx);

        // The list opens on the theme of the stage on the board.
        HostRunner.Run("tap listButton");
        HostRunner.Run("wait 3");
        Assert.Contains("Stage3: 3", HostRunner.Run("screen"));
        HostRunner.Run("tap Stage3");
        HostRunner.Run("wait 3");

        Assert.Equal("THE EARTH", game.StageInfo.SetName);
        Assert.Equal(2, game.StageInfo.StageIdx);
        Assert.Equal(GameMode.Basic, game.StageInfo.mode);
        Assert.False(MainUI.Instance.SelectPuzzleUI.IsShow);
    }

    [Fact]
    public void ARowOfAThemeNotOwnedShowsItsLockAfterTheFreeRows()
    {
        StartAfterTutorial();
        HostRunner.Run("tap listButton");
        HostRunner.Run("wait 3");
        ThemeItem paid = Object.FindObjectsOfType<ThemeItem>().First(t => !t.HasSet);
        HostRunner.Run("tap " + paid.name);
        HostRunner.Run("wait 3");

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

        HostRunner.Run("tap OptionButton");
        HostRunner.Run("wait 2");
        HostRunner.Run("tap BGMToggle");

        Assert.Equal(before ? 0 : 1, PlayerPrefs.GetInt("BGM_ON", 1));
        Assert.Equal(!before, AudioManager.Instance.IsBGMOn);
    }
}
