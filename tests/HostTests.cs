using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// The engine stand-in is one static world, so tests that run it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The host's start and its player commands, through the game's own scenes and scripts.
public class HostTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid().ToString("N"));

    public HostTests()
    {
        HostRunner.Start(folder);
    }

    public void Dispose()
    {
        HostRunner.Stop();
        Directory.Delete(folder, true);
    }

    // "block 3 target cells (0,1,2) (1,1,2) centre 512 800 axis 0.71 -0.70"
    static (string cells, float x, float y, float dx, float dy)[] Blocks(string screen)
    {
        return screen.Split('\n').Where(l => l.StartsWith("block ")).Select(l =>
        {
            string[] w = l.Split(' ');
            int cells = Array.IndexOf(w, "cells"), c = Array.IndexOf(w, "centre");
            Func<int, float> num = i => float.Parse(w[i], CultureInfo.InvariantCulture);
            return (string.Join(" ", w.Skip(cells + 1).Take(c - cells - 1)), num(c + 1), num(c + 2), num(c + 4), num(c + 5));
        }).ToArray();
    }

    [Fact]
    public void StartUpReachesGamePlayerAndMainUI()
    {
        string screen = HostRunner.Run("screen");

        Assert.NotNull(MainUI.Instance);
        GamePlayer game = UnityEngine.Object.FindObjectOfType<GamePlayer>();
        Assert.Equal(GameMode.Tutorial, game.StageInfo.mode);
        Assert.Equal(0, game.StageInfo.StageIdx);
        Assert.Contains("target", screen);
        Assert.NotEmpty(Blocks(screen));
    }

    static string Drag((string cells, float x, float y, float dx, float dy) b, float length)
    {
        return string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", b.x, b.y, b.x + b.dx * length, b.y + b.dy * length);
    }

    [Fact]
    public void DragInScreenCoordinatesMovesABlockInTheGrid()
    {
        // A click on the board starts the stage; then each block in turn is dragged along its axis
        // until one slides to other cells.
        HostRunner.Run(Drag(Blocks(HostRunner.Run("screen"))[0], 0));
        var blocks = Blocks(HostRunner.Run("screen"));
        bool moved = false;
        for (int i = 0; i < blocks.Length && !moved; i++)
        {
            HostRunner.Run(Drag(blocks[i], 150));
            moved = Blocks(HostRunner.Run("screen"))[i].cells != blocks[i].cells;
        }
        Assert.True(moved);
    }
}
