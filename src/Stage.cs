/*
 * Models a sliding-block grid where each block moves only along the step between its first two
 * cells, and a set of free in-grid cells decides which shifts are legal. The layout packs into a
 * ulong with one base-HASH_BASE digit per block, the projection of that block's first cell onto
 * its direction. SetStateHash unpacks such a value, shifts the blocks and rebuilds the free set.
 * IsClear tests whether the target block has reached the far wall.
 */
using UnityEngine;
using System.Collections.Generic;

public class Stage
{
    private List<BlockData> blocks;
    /// <summary>
    /// Per-block step from positions[0] to positions[1], fixed at construction; hashing and moves
    /// measure along it.
    /// </summary>
    private List<Int3> blockMovableDirection;
    /// <summary>
    /// In-grid cells not covered by a block; off-grid cells are never added, so lookups also act as
    /// bounds checks.
    /// </summary>
    private HashSet<Int3> availablePositions;
    private Int3 size;
    private int targetBlockIndex = -1;
    public int HASH_BASE;
    public Stage(StageData data)
    {
        size = data.size;
        blocks = new List<BlockData>();
        availablePositions = new HashSet<Int3>();
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    availablePositions.Add(new Int3(x, y, z));
                }
            }
        }
        int maxSize = Mathf.Max(size.x, size.y, size.z);
        // One less than the largest side: a block of at least two cells starts no further than
        // side minus 2 along its axis, so each digit fits.
        HASH_BASE = maxSize - 1;
        blockMovableDirection = new List<Int3>();
        for (int i = 0; i < data.blocks.Count; i++)
        {
            BlockData block = new BlockData(data.blocks[i]);
            blocks.Add(block);
            // If several blocks are targets, the last one wins.
            if(block.isTarget)
            {
                targetBlockIndex = i;
            }
            foreach (Int3 pos in block.positions)
            {
                availablePositions.Remove(pos);
            }
            // Orders the cells so positions[0] has the smaller coordinate sum, making the stored
            // direction point toward the higher sum.
            if (Int3.Dot(block.positions[0], Int3.One) > Int3.Dot(block.positions[1], Int3.One))
            {
                block.positions.Reverse();
            }
            blockMovableDirection.Add(block.positions[1] - block.positions[0]);
        }
    }

	public bool IsClear()
	{
        // A stage without a target block is never clear.
        if (targetBlockIndex < 0 || targetBlockIndex >= blocks.Count)
            return false;
        BlockData targetBlock = blocks[targetBlockIndex];
        Int3 second = targetBlock.positions[targetBlock.positions.Count - 1];
        Int3 dir = blockMovableDirection[targetBlockIndex];
        // True when the last cell sits on the final layer along the direction, e.g. direction
        // (1,0,0), size.x 6 and last cell x 5.
        if (Int3.Dot(second, dir) == Int3.Dot(size, dir) - 1)
            return true;
        return false;
	}

    public ulong GetStateHash()
    {
        ulong hash = 0;
        ulong hashStep = 1;
        for (int i = 0; i < blocks.Count; i++)
        {
            // E.g. projections 2 and 1 with HASH_BASE 5 give 2 + 1*5 = 7.
            int first = Int3.Dot(blockMovableDirection[i], blocks[i].positions[0]);

            hash += hashStep * (ulong)first;
            hashStep *= (ulong)HASH_BASE;
        }

        return hash;
    }

    public void SetStateHash(ulong stateHash)
    {
        // The free set is rebuilt from the full grid and only the shifted blocks' cells are
        // removed, so it matches the decoded layout.
        availablePositions.Clear();
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    availablePositions.Add(new Int3(x, y, z));
                }
            }
        }

        ulong tempHash = stateHash;
        for (int index = 0; index < blocks.Count; index++)
        {
            // Digits come out least significant first, the order GetStateHash wrote them: 7 in
            // base 5 yields 2, then 1.
            int first = (int)(tempHash % (ulong)HASH_BASE);
            tempHash /= (ulong)HASH_BASE;
             
            int firstOld = Int3.Dot(blockMovableDirection[index], blocks[index].positions[0]);
            // Shifts by the difference of projections, e.g. old 3, new 1, direction (0,1,0) gives
            // (0,-2,0).
            Int3 move = blockMovableDirection[index] * (first - firstOld);
            for (int i = 0; i < blocks[index].positions.Count; i++)
            {
                blocks[index].positions[i] += move;
                availablePositions.Remove(blocks[index].positions[i]);
            }
        }
    }

    public List<Move> AvailableMoves()
    {
        List<Move> rtn = new List<Move>();
        for (int i = 0; i < blocks.Count; i++)
        {
            BlockData block = blocks[i];
            Int3 movableDirection = blockMovableDirection[i];
            int delta = 1;
            Int3 posSecond = block.positions[block.positions.Count - 1];
            // Positive deltas step ahead of the last cell until a cell is occupied or off the
            // grid; each reachable distance becomes its own Move.
            while (availablePositions.Contains(posSecond + delta * movableDirection))
            {
                rtn.Add(new Move(i, delta));
                delta++;
            }
            delta = -1;
            Int3 posFirst = block.positions[0];
            // Negative deltas do the same behind the first cell.
            while (availablePositions.Contains(posFirst + delta * movableDirection))
            {
                rtn.Add(new Move(i, delta));
                delta--;
            }
        }
        return rtn;
    }

    public StageData ToStageData()
    {
        StageData data = new StageData();
        data.FromData(size, blocks);
        return data;
    }
}
