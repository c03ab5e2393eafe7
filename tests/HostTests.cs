using System.Linq;
using Xunit;

// The engine stand-in is one static world, so tests that run it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The host's start and its player commands, through the game's own scenes and scripts.
public class HostTests : HostFixture
{
    public HostTests()
    {
        HostRunner.Start(folder);
    }

    [Fact]
    public void StartUpReachesGamePlayerAndMainUI()
    {
        string screen = Screen();

        Assert.NotNull(MainUI.Instance);
        Assert.Equal(GameMode.Tutorial, Game.StageInfo.mode);
        Assert.Equal(0, Game.StageInfo.StageIdx);
        Assert.Contains("target", screen);
        Assert.NotEmpty(Blocks(screen));
    }

    [Fact]
    public void DragInScreenCoordinatesMovesABlockInTheGrid()
    {
        // A click on the board starts the stage; then each block in turn is dragged along its axis
        // until one slides to other cells.
        ClickBoard();
        var blocks = Blocks(Screen());
        bool moved = false;
        for (int i = 0; i < blocks.Length && !moved; i++)
        {
            Drag(blocks[i], 150);
            moved = Blocks(Screen())[i].cells != blocks[i].cells;
        }
        Assert.True(moved);
    }
}
