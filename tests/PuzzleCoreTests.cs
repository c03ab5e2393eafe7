using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PuzzleCoreTests
{
    // Rows are tab-ended tokens (x along a token, y across tokens); lines are layers, top first.
    const string ThreeLayers =
        "c...\t....\t....\t\n" +
        "c...\tdd..\t.b..\t\n" +
        "....\t**..\t.b..\t\n";

    // Block a (index 0) stands in the target's way; it clears by moving a down two cells.
    const string OneBlocker = "..a.\t**a.\t....\t....\t\n";

    // d must step left before a can go down; c steps down; then the target goes: 4 moves at least.
    const string FourMoves = "..a..\t**a.c\t....c\t.dd..\t\n";

    // a covers the target's row whatever it does.
    const string Unsolvable = "....\t**a.\t..a.\t\n";

    static StageData Load(string text)
    {
        StageData data = new StageData();
        data.Load(text);
        return data;
    }

    static Stage Replay(StageData data, List<Move> moves)
    {
        Stage stage = new Stage(data);
        foreach (Move move in moves)
        {
            Assert.Contains(move, stage.AvailableMoves());
            stage.SetStateHash(StageSolver.HashMove(stage.GetStateHash(), move, stage.HASH_BASE));
        }
        return stage;
    }

    static void Run(IEnumerator routine)
    {
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            IEnumerator top = stack.Peek();
            if (!top.MoveNext())
                stack.Pop();
            else if (top.Current is IEnumerator nested)
                stack.Push(nested);
        }
    }

    [Fact]
    public void LoadThenSaveGivesBackTheStage()
    {
        StageData data = Load(ThreeLayers);

        Assert.Equal(new Int3(4, 3, 3), data.size);
        Assert.Equal(4, data.blocks.Count);
        Assert.Equal(ThreeLayers, data.Save());
    }

    [Fact]
    public void AvailableMovesAndIsClear()
    {
        Stage stage = new Stage(Load(OneBlocker));

        Assert.Equal(new List<Move> { new Move(0, 1), new Move(0, 2) }, stage.AvailableMoves());
        Assert.False(stage.IsClear());

        stage = Replay(Load(OneBlocker), new List<Move> { new Move(0, 2), new Move(1, 2) });
        Assert.True(stage.IsClear());
    }

    [Fact]
    public void SolveStageFindsTheLeastMovesAndTheSolutionClears()
    {
        StageData data = Load(FourMoves);
        SolveResult result = StageSolver.SolveStage(data);

        Assert.True(result.isClear);
        Assert.Equal(4, result.moveCount);
        Assert.Equal(4, result.solution.Count);
        Assert.True(Replay(data, result.solution).IsClear());
    }

    [Fact]
    public void UnsolvableStageIsNotClear()
    {
        Assert.False(StageSolver.SolveStage(Load(Unsolvable)).isClear);
    }

    [Fact]
    public void SolveStageInGameClearsFromTheStoredSolutionAndHintStates()
    {
        StageData start = Load(FourMoves);
        SolveResult best = StageSolver.SolveStage(start);

        // A hint state off the best path: d stepped right, which the best solution never does.
        StageAsset asset = ScriptableObject.CreateInstance<StageAsset>();
        asset.stage = start.Save();
        asset.move = best.moveCount;
        asset.solution = best.solution;
        Stage off = Replay(start, new List<Move> { new Move(3, 1) });
        StageData offData = off.ToStageData();
        asset.otherStates = new List<StateForHint>
        {
            new StateForHint { stateHash = off.GetStateHash(), solution = StageSolver.SolveStage(offData).solution },
        };

        foreach (StageData board in new[] { start, offData })
        {
            SolveResult found = default(SolveResult);
            Run(StageSolver.SolveStageInGame(board, asset, r => found = r));

            Assert.True(found.isClear);
            Assert.True(Replay(board, found.solution).IsClear());
        }
    }
}
