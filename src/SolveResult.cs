using System.Collections.Generic;

// What StageSolver found: whether the stage clears, in how many moves, and the moves.
public struct SolveResult
{
    public bool isClear;
    public int moveCount;
    public List<Move> solution;
    public Dictionary<int, int> moveDic;    // block index -> moves of that block
}
