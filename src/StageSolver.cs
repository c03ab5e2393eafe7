/*
 * Solves sliding-block stages by breadth-first search over state hashes, where each state is a
 * ulong and each move shifts it by a fixed amount. SolveStage searches until it reaches a cleared
 * state and returns a shortest path along with per-block move counts. SolveStageInGame runs the
 * same search as a coroutine that yields when a batch runs long. It stops early on any state that
 * lies on the asset's stored solution or on a stored hint path, and splices the rest of that path
 * on. It then repeatedly merges, prunes and shortens moves of the spliced result before passing it
 * to the callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StageSolver
{
    /// <summary>
    /// Marks "no predecessor" in the parent maps and "not found" for the finish states.
    /// </summary>
    public static readonly ulong nullState = ulong.MaxValue;
    
    /// <summary>
    /// Integer power by recursion, e.g. Pow(5, 2) = 5 * 5 * 1 = 25; b must not be negative.
    /// </summary>
    static long Pow(int a, int b)
    {
        if(b == 0)
            return 1;
        return a * Pow(a, b - 1);
    }

    /// <summary>
    /// Treats the hash as a base-HASH_BASE number and shifts the digit at move.index by move.delta:
    /// with base 5, index 2 and delta -1, the hash drops by 25. Going through long keeps negative
    /// deltas exact before the result is cast back.
    /// </summary>
    public static ulong HashMove(ulong state, Move move, int HASH_BASE)
    {
        return (ulong)((long)state + Pow(HASH_BASE, move.index) * move.delta);
    }
    
    public static SolveResult SolveStage(StageData data)
    {
        if (data == null) return default(SolveResult);
        
        Stage stage = new Stage(data);
        
        Queue<ulong> queue = new Queue<ulong>();
        // fromMap serves as both the visited set and each state's parent link, and moveMap keeps
        // the move that first reached a state. Because states are expanded breadth-first, the
        // first path found to a cleared state has the fewest moves.
        Dictionary<ulong, ulong> fromMap = new Dictionary<ulong, ulong>();
        Dictionary<ulong, Move> moveMap = new Dictionary<ulong, Move>();
        Dictionary<ulong, int> depth = new Dictionary<ulong, int>();
        
        ulong first = stage.GetStateHash();
        queue.Enqueue(first);
        fromMap.Add(first, nullState);
        depth.Add(first, 0);

        ulong finish = nullState;

        while (queue.Count > 0)
        {
            ulong stateHash = queue.Dequeue();
            
            // One Stage object is rewound to each dequeued state, so IsClear and AvailableMoves
            // see that state.
            stage.SetStateHash(stateHash);
            if (stage.IsClear())
            {
                finish = stateHash;
                break;
            }
            
            List<Move> moves = stage.AvailableMoves();
            foreach (Move move in moves)
            {
                ulong newStateHash = HashMove(stateHash, move, stage.HASH_BASE);

                // A state already reached was reached in no more moves, so later routes to it are
                // dropped.
                if (fromMap.ContainsKey(newStateHash))
                {
                    continue;
                }

                fromMap[newStateHash] = stateHash;
                moveMap[newStateHash] = move;
                depth[newStateHash] = depth[stateHash] + 1;
                queue.Enqueue(newStateHash);
            }
        }

        SolveResult result = new SolveResult();
        result.moveDic = new Dictionary<int, int>();
        result.solution = new List<Move>();
        if (finish != nullState)
        {
            int n = 0;
            ulong from = finish;
            // Every block starts at zero, so blocks that never move still have an entry.
            for (int i = 0; i < data.blocks.Count; ++i)
            {
                result.moveDic[i] = 0;
            }
            // Walks the parent links back from the cleared state, so moves come out last-first and
            // are reversed at the end. n counts states on the path: the path start, A, B gives n =
            // 3 and a moveCount of 2.
            while (from != nullState)
            {
                ulong next = fromMap[from];
                if (next != nullState)
                {
                    Move move = moveMap[from];
                    result.moveDic[move.index]++;
                    result.solution.Add(move);
                }
                from = next;
                n++;
            }

            result.isClear = true;
            result.moveCount = n - 1;
        }
        else
        {
            result.isClear = false;
        }

        // With no solution the list is empty and the reverse does nothing.
        result.solution.Reverse();
        return result;
    }
    
    public class EmptyPosesForMove
    {
        public int idx;
        public HashSet<Int3> poses = new HashSet<Int3>();
    }

    public delegate void StageSolveDelegate(SolveResult result);

    /// <summary>
    /// Runs as a coroutine and reports through del once, either at the end or right away for null
    /// data. asset may be null, in which case the search runs until it finds a cleared state.
    /// </summary>
    public static IEnumerator SolveStageInGame(StageData data, StageAsset asset, StageSolveDelegate del)
    {
        if(data == null)
        {
            del(default(SolveResult));
            yield break;
        }

        Dictionary<ulong, int> solutionHash = new Dictionary<ulong, int>();
        Dictionary<ulong, Int3> solutionHash2 = new Dictionary<ulong, Int3>();
        // The stored paths are used only when the asset's solution length matches its move count;
        // otherwise both tables stay empty and the search behaves like SolveStage.
        if (asset == null || asset.solution.Count != asset.move)
        {

        }
        else
        {
            // solution hash 얻기
            StageData solutionData = new StageData();
            solutionData.Load(asset.stage);

            Stage _stage = new Stage(solutionData);

            ulong firstHash = _stage.GetStateHash();
            // Maps each state along the stored solution to how many of its moves are already done,
            // starting with 0 for the asset's start state. The last move is skipped, so the
            // cleared end state is left to IsClear, and any hit leaves at least one stored move to
            // append. Add throws if the stored solution visits the same state twice.
            solutionHash.Add(firstHash, 0);

            int HASH_BASE = _stage.HASH_BASE;
            
            for (int i = 0; i < asset.solution.Count - 1; ++i)
            {
                Move move = asset.solution[i];
                firstHash = HashMove(firstHash, move, HASH_BASE);

                solutionHash.Add(firstHash, i + 1);
            }

            for (int i = 0; i < asset.otherStates.Count; ++i)
            {
                StateForHint stateForHint = asset.otherStates[i];
                ulong stateHash = stateForHint.stateHash;
                // Maps states on each hint path to x, the hint's index, and y, the number of its
                // moves already done. A hint's start hash is added without a check, so two hints
                // that share a start throw; any later state keeps the first hint that reaches it.
                solutionHash2.Add(stateHash, new Int3(i, 0, 0));

                for (int j = 0; j < stateForHint.solution.Count - 1; ++j)
                {
                    Move move = stateForHint.solution[j];
                    stateHash = HashMove(stateHash, move, HASH_BASE);

                    if (!solutionHash2.ContainsKey(stateHash))
                    {
                        solutionHash2.Add(stateHash, new Int3(i, j + 1, 0));
                    }
                }
            }
        }

        Stage stage = new Stage(data);

        Queue<ulong> queue = new Queue<ulong>();
        Dictionary<ulong, ulong> fromMap = new Dictionary<ulong, ulong>();
        Dictionary<ulong, Move> moveMap = new Dictionary<ulong, Move>();
        
        ulong first = stage.GetStateHash();
        queue.Enqueue(first);
        fromMap.Add(first, nullState);

        ulong finish = nullState;
        ulong finishInSolution = nullState;
        int loopCount = 0;
        int checkTerm = 20;

        float frameTime = 0.05f;
        System.DateTime lastUpdateTime = System.DateTime.Now;
        while (queue.Count > 0)
        {
            ulong stateHash = queue.Dequeue();

            // The known-path checks come before IsClear, so touching the stored solution or a hint
            // path ends the search early, even on the very first state.
            if (solutionHash.ContainsKey(stateHash))
            {
                finishInSolution = stateHash;
                break;
            }

            if (solutionHash2.ContainsKey(stateHash))
            {
                finishInSolution = stateHash;
                break;
            }

            stage.SetStateHash(stateHash);
            if (stage.IsClear())
            {
                finish = stateHash;
                break;
            }

            List<Move> moves = stage.AvailableMoves();
            foreach (Move move in moves)
            {
                ulong newStateHash = HashMove(stateHash, move, stage.HASH_BASE);

                if (fromMap.ContainsKey(newStateHash)) continue;

                fromMap[newStateHash] = stateHash;
                moveMap[newStateHash] = move;
                queue.Enqueue(newStateHash);
            }
            
            // The wall clock is checked every 20 expansions, and if more than 0.05 seconds have
            // passed since the last yield, the coroutine waits a frame. For example, at 10 ms per
            // batch it yields after the sixth batch, 60 ms in.
            ++loopCount;
            if (loopCount >= checkTerm)
            {
                if ((System.DateTime.Now - lastUpdateTime).TotalSeconds > frameTime)
                {
                    lastUpdateTime = System.DateTime.Now;
                    yield return null;
                }

                loopCount = 0;
            }
        }

        SolveResult result = new SolveResult();
        result.moveDic = new Dictionary<int, int>();
        result.solution = new List<Move>();
        if (finish != nullState)
        {
            int n = 0;
            ulong from = finish;
            while (from != nullState)
            {
                ulong next = fromMap[from];
                if (next != nullState)
                {
                    Move move = moveMap[from];
                    result.solution.Add(move);
                }
                from = next;
                n++;
            }

            // A path found by the search alone goes out as found, without the cleanup below.
            result.moveCount = result.solution.Count;
            result.solution.Reverse();
            result.isClear = true;
        }
        else if (finishInSolution != nullState)
        {
            int steps = 0;
            ulong from = finishInSolution;
            while (from != nullState)
            {
                ulong next = fromMap[from];
                if (next != nullState)
                {
                    Move move = moveMap[from];
                    result.solution.Add(move);
                }
                from = next;
                steps++;
            }

            // After reversing, the searched prefix ends at the matched state, and appending the
            // stored moves from index idx onward finishes the stage; a match at idx 3 appends
            // asset.solution[3] and the moves after it.
            result.solution.Reverse();
            if (solutionHash.ContainsKey(finishInSolution))
            {
                int idx = solutionHash[finishInSolution];
                for (int i = idx; i < asset.solution.Count; ++i)
                {
                    result.solution.Add(asset.solution[i]);
                }
            }
            else if (solutionHash2.ContainsKey(finishInSolution))
            {
                // x picks the hint whose path holds the state, and y is where in that path to
                // continue.
                Int3 infoIdx = solutionHash2[finishInSolution];
                List<Move> solution = asset.otherStates[infoIdx.x].solution;
                for (int i = infoIdx.y; i < solution.Count; ++i)
                {
                    result.solution.Add(solution[i]);
                }
            }

            // search empty pos

            Int3[] offsets = new Int3[data.blocks.Count];

            // offsets tracks each block's total displacement from its position in data while the
            // solution is replayed. For each move i, triedPoses holds the cells the block gave up,
            // counted from its trailing end, and triedEmptyPoses holds the cells it swept through
            // that end up empty. Index j means the move must travel j+1, or the block length plus
            // j+1, to free that cell. These lists are cleared and reused across passes.
            List<List<Int3>> triedPoses = new List<List<Int3>>();
            List<List<Int3>> triedEmptyPoses = new List<List<Int3>>();

            // emptyPoses are the cells the current move must find free so it can slide into them.
            HashSet<Int3> emptyPoses = new HashSet<Int3>();
            HashSet<Int3> occupiedPoses = new HashSet<Int3>();

            // dependencies[i, n] means move i needs a cell that earlier move n freed from its
            // block's old cells, while indirectConflicts[i, n] also covers cells that n only swept
            // through. Both are closed transitively over earlier moves. allowedDelta[n] is the
            // least distance move n must travel to free every such cell.
            bool[,] dependencies = new bool[result.solution.Count, result.solution.Count];
            int[] allowedDelta = new int[result.solution.Count];
            bool[,] indirectConflicts = new bool[result.solution.Count, result.solution.Count];

            // Each pass replays the whole solution from scratch, and any merge, removal or
            // shortening starts a new pass; the loop ends after a pass changes nothing.
            while (true)
            {
                for (int i = 0; i < data.blocks.Count; ++i)
                {
                    offsets[i] = Int3.Zero;
                }

                for (int i = 0; i < result.solution.Count; ++i)
                {
                    allowedDelta[i] = 0;
                }

                // Only the lower triangle, j below i, is ever read, so only that part is reset.
                for (int i = 0; i < result.solution.Count; ++i)
                {
                    for (int j = 0; j < i; ++j)
                    {
                        dependencies[i, j] = false;
                        indirectConflicts[i, j] = false;
                    }
                }
                
                bool changed = false;
                for (int i = 0; i < result.solution.Count; ++i)
                {
                    Move move = result.solution[i];
                    BlockData block = data.blocks[move.index];

                    if (i < triedPoses.Count)
                    {
                        triedPoses[i].Clear();
                        triedEmptyPoses[i].Clear();
                    }
                    else
                    {
                        triedPoses.Add(new List<Int3>());
                        triedEmptyPoses.Add(new List<Int3>());
                    }
                    
                    emptyPoses.Clear();
                    occupiedPoses.Clear();
                    
                    // For a move toward -Direction, the trailing end is the last position and the
                    // leading end is the first. For example, a 2-cell block at 5 and 6 moving -3
                    // frees 6 and 5, sweeps through 4, and needs 4, 3 and 2 to be empty.
                    if (move.delta < 0)
                    {
                        Int3 pos = block.positions[block.positions.Count - 1] + offsets[move.index];
                        for (int n = 0; n < -move.delta; ++n)
                        {
                            Int3 p = pos - block.Direction * n;
                            if (n < block.positions.Count)
                            {
                                triedPoses[i].Add(p);
                            }
                            else
                            {
                                triedEmptyPoses[i].Add(p);
                            }
                        }
                        
                        pos = block.positions[0] + offsets[move.index];
                        for (int n = -move.delta, m = 1; m <= n; m++)
                        {
                            Int3 p = pos - block.Direction * m;
                            emptyPoses.Add(p);
                        }
                    }
                    else if (move.delta > 0)
                    {
                        // Mirrors the negative case: cells are taken from the first position
                        // forward, and the cells to slide into lie past the last position.
                        Int3 pos = block.positions[0] + offsets[move.index];
                        for (int n = 0; n < move.delta; ++n)
                        {
                            Int3 p = pos + block.Direction * n;
                            if (n < block.positions.Count)
                            {
                                triedPoses[i].Add(p);
                            }
                            else
                            {
                                triedEmptyPoses[i].Add(p);
                            }
                        }

                        pos = block.positions[block.positions.Count - 1] + offsets[move.index];
                        for (int n = move.delta, m = 1; m <= n; m++)
                        {
                            Int3 p = pos + block.Direction * m;
                            emptyPoses.Add(p);
                        }
                    }

                    for (int n = 0; n < block.positions.Count; ++n)
                    {
                        Int3 p = block.positions[n] + offsets[move.index] + move.delta * block.Direction;
                        occupiedPoses.Add(p);
                    }

                    for (int n = 0; n < i; ++n)
                    {
                        // Moves of the same block are skipped, and each search runs from the far
                        // end so that the largest travel need is the one recorded.
                        if (result.solution[n].index != result.solution[i].index)
                        {
                            bool emptyConflict = false;
                            bool conflict = false;
                            
                            for (int j = triedEmptyPoses[n].Count - 1; j >= 0; --j)
                            {
                                if (emptyPoses.Contains(triedEmptyPoses[n][j]))
                                {
                                    conflict = true;
                                    // A swept cell at index j lies beyond the block's own length,
                                    // so move n must travel the block length plus j+1 to clear it.
                                    allowedDelta[n] = Mathf.Max(allowedDelta[n], triedPoses[n].Count + j + 1);
                                    break;
                                }
                            }
                            
                            for (int j = triedPoses[n].Count - 1; j >= 0; --j)
                            {
                                if (emptyPoses.Contains(triedPoses[n][j]))
                                {
                                    emptyConflict = true;
                                    conflict = true;
                                    allowedDelta[n] = Mathf.Max(allowedDelta[n], j + 1);
                                    break;
                                }
                            }

                            // Conflict is inherited: if i conflicts with n, it also conflicts with
                            // everything n conflicts with.
                            if (conflict)
                            {
                                indirectConflicts[i, n] = true;
                                for (int j = 0; j < n; ++j)
                                {
                                    if (indirectConflicts[n, j])
                                    {
                                        indirectConflicts[i, j] = true;
                                    }
                                }
                            }

                            // Only a need for a cell that n's block used to cover makes i depend
                            // on n, and this is again closed over n's own dependencies.
                            if (emptyConflict)
                            {
                                dependencies[i, n] = true;
                                for (int j = 0; j < n; ++j)
                                {
                                    if (dependencies[n, j])
                                    {
                                        dependencies[i, j] = true;
                                    }
                                }
                            }
                        }
                    }

                    int foundAntecedent = -1;

                    // Looks back for the latest earlier move of the same block that i has no
                    // conflict with, counting conflicts that run through other moves.
                    for (int n = i - 1; n >= 0; --n)
                    {
                        if (result.solution[n].index == move.index && !indirectConflicts[i,n])
                        {
                            foundAntecedent = n;
                            break;
                        }
                    }

                    // Merges the two moves into one. Earlier moves stay first, then the in-between
                    // moves that i conflicts with, then the summed move, which is dropped when it
                    // cancels to zero. For example, A+1, B-2, A+1, C+1 with no conflicts becomes
                    // A+2, B-2, C+1, and A+1, B-2, A-1, C+1 becomes B-2, C+1.
                    if (foundAntecedent >= 0)
                    {
                        Move preMove = result.solution[foundAntecedent];
                        List<Move> newSolution = new List<Move>();
                        for (int k = 0; k < foundAntecedent; ++k)
                        {
                            newSolution.Add(result.solution[k]);
                        }

                        for (int k = foundAntecedent + 1; k < i; ++k)
                        {
                            if (indirectConflicts[i, k])
                            {
                                newSolution.Add(result.solution[k]);
                            }
                        }

                        if (move.delta + preMove.delta != 0)
                        {
                            Move mergedMove = new Move(move.index, move.delta + preMove.delta);
                            newSolution.Add(mergedMove);
                        }

                        // When i is the final move, the in-between moves it does not conflict with
                        // are left out rather than placed after it.
                        if (i != result.solution.Count - 1)
                        {
                            for (int k = foundAntecedent + 1; k < i; ++k)
                            {
                                if (!indirectConflicts[i, k])
                                {
                                    newSolution.Add(result.solution[k]);
                                }
                            }
                            
                            for (int k = i + 1; k < result.solution.Count; ++k)
                            {
                                newSolution.Add(result.solution[k]);
                            }
                        }

                        result.solution = newSolution;
                        changed = true;
                        // Indices have shifted, so the pass stops and starts over with fresh
                        // offsets and tables.
                        break;
                    }
                    
                    // The offset is applied only after the checks, so move i sees the board as it
                    // was just before that move.
                    offsets[move.index] += block.Direction * move.delta;
                }

                if (changed)
                {
                    continue;
                }

                // Runs only after a pass with no merge. Walks back from the move before the final
                // one, using the final move's dependency row as the set of moves it needs.
                int lastIdx = result.solution.Count - 1;
                for (int i = lastIdx - 1; i >= 0; --i)
                {
                    if (!dependencies[lastIdx, i])
                    {
                        Move iMove = result.solution[i];
                        bool canRemove = false;
                        
                        // The scan starts at i itself, so a move with delta 2 or -2 matches itself
                        // (2 + 2 = 4) and is kept.
                        for (int j = i; j < result.solution.Count; ++j)
                        {
                            if (result.solution[j].index == iMove.index)
                            {
                                int sum = result.solution[j].delta + iMove.delta;
                                if (Mathf.Abs(sum) == 4)
                                {
                                    canRemove = true;
                                    break;
                                }
                            }
                        }

                        // A true canRemove keeps the move: it is marked as needed by the final
                        // move, together with everything it depends on.
                        if (canRemove)
                        {
                            dependencies[lastIdx, i] = true;
                            for (int j = 0; j < i; ++j)
                            {
                                if (dependencies[i, j])
                                {
                                    dependencies[lastIdx, j] = true;
                                }
                            }
                        }
                        else
                        {
                            // The move is dropped and its delta folded into the block's next move,
                            // so the block's later position stays the same: A+1 followed later by
                            // A+2 leaves A+3, and A+1 followed by A-1 leaves nothing.
                            result.solution.RemoveAt(i);
                            for (int j = i; j < result.solution.Count; ++j)
                            {
                                if (result.solution[j].index == iMove.index)
                                {
                                    int sum = result.solution[j].delta + iMove.delta;
                                    if (sum != 0)
                                    {
                                        result.solution[j] = new Move(iMove.index, sum);
                                    }
                                    else
                                    {
                                        result.solution.RemoveAt(j);
                                    }
                                    
                                    // If the folded move still goes in the removed move's
                                    // direction, the final move takes over the removed move's
                                    // dependencies.
                                    if (sum * iMove.delta > 0)
                                    {
                                        for (int k = 0; k < i; ++k)
                                        {
                                           if (dependencies[i, k]) 
                                           {
                                               dependencies[lastIdx, k] = true;
                                           }
                                        }
                                    }
                                    break;
                                }
                            }
                            changed = true;
                        }
                    }
                    else if (allowedDelta[i] < Mathf.Abs(result.solution[i].delta))
                    {
                        // A needed move longer than allowedDelta is cut to that length with its
                        // sign kept, and the rest is passed to the block's next move. For example,
                        // A-3 with allowedDelta 1 becomes A-1, and a later A+3 becomes 3 + (-3) -
                        // (-1) = 1, so the block still ends where it did.
                        Move move = result.solution[i];
                        int originalDelta = move.delta;
                        int allowedDeltaInSqu = allowedDelta[i] * (move.delta < 0 ? -1 : 1);

                        result.solution[i] = new Move(move.index, allowedDeltaInSqu);
                        for (int j = i + 1; j < result.solution.Count; ++j)
                        {
                            if (result.solution[j].index == move.index)
                            {
                                int sum = result.solution[j].delta + originalDelta - allowedDeltaInSqu;
                                if (sum != 0)
                                {
                                    result.solution[j] = new Move(move.index, sum);
                                }
                                else
                                {
                                    result.solution.RemoveAt(j);
                                }
                                break;
                            }
                        }
                        changed = true;
                    }
                }

                if (changed)
                {
                    continue;
                }
                break;
            }

            result.moveCount = result.solution.Count;
            result.isClear = true;
        }
        else
        {
            result.isClear = false;
        }

        del(result);
    }


    public static IEnumerator SolveStageEnum(StageData data, StageSolveDelegate del)
    {
        if(data == null)
        {
            del(default(SolveResult));
            yield break;
        }
    }
}
