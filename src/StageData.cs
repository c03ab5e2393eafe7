/*
 * Reads and writes 3D block stages as text. Load treats each line as a z-layer, with the last line
 * as k=0. Each whitespace-separated token is a y-row and each character an x-cell. Cells sharing a
 * character are grouped into one BlockData, '*' marks the target and '.' is empty. Save writes the
 * same layout back, labelling each block by its list index, so the original characters are not
 * kept.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// 스테이지 데이터

[System.Serializable]
public class BlockData
{
    public bool isTarget;
    public List<Int3> positions;

    /// <summary>
    /// Copies the position list into a new list, so adding or removing positions on the copy leaves
    /// the source list unchanged.
    /// </summary>
    public BlockData() { positions = new List<Int3>(); isTarget = false; }
    public BlockData(BlockData otherData)
    {
        positions = new List<Int3>(otherData.positions);
        isTarget = otherData.isTarget;
    }

    public Int3 Direction
    {
        // For example, (2,1,0)-(1,1,0)=(1,0,0). This needs at least two positions, or the indexer
        // throws.
        get { return positions[1] - positions[0]; }
    }
}

public class StageData
{
    static readonly char STAGE_EMPTY = '.';
    static readonly char STAGE_TARGET = '*';

    public Int3 size;
    public List<BlockData> blocks;

    public int BestMove { get; set; }

    public StageData()
    {
        size = Int3.Zero;
        blocks = new List<BlockData>();
        BestMove = 0;
    }

    /// <summary>
    /// Replaces size but appends the copies to whatever blocks the list already holds.
    /// </summary>
    public void FromData(Int3 size, List<BlockData> new_blocks)
    {
        this.size = size;
        for (int i = 0; i < new_blocks.Count; i++)
        {
            blocks.Add(new BlockData(new_blocks[i]));
        }
    }


    public void Load(string s)
    {
        // Dropping empty entries keeps CRLF line endings and blank lines from creating empty
        // layers.
        string[] lines = s.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);

        Dictionary<char, BlockData> charToBlockData = new Dictionary<char, BlockData>();

        int x = 0, y = 0, z = 0;

        // 각 레이어
        for (int k = 0; k < lines.Length; k++)
        {   
            // 한 레이어
            string line = lines[lines.Length - 1 - k];
            string[] row = line.Split(new char[] { '\t', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int j = 0; j < row.Length; j++)
            {
                var token = row[j];
                for (int i = 0; i < token.Length; i++)
                {
                    // Only logs; parsing still records cells at coordinates of 6 and above.
                    if(i >= 6 || j >= 6 || k >= 6 )
                    {
                        Debug.LogError("error");
                    }
                    
                    char c = token[i];
                    if (c == STAGE_EMPTY)
                        continue;

                    // The same character anywhere in any layer joins one block, even when its
                    // cells are not adjacent.
                    if (charToBlockData.ContainsKey(c))
                    {
                        charToBlockData[c].positions.Add(new Int3(i, j, k));
                    }
                    else
                    {
                        BlockData data = new BlockData();
                        data.positions.Add(new Int3(i, j, k));
                        if (c == STAGE_TARGET)
                            data.isTarget = true;
                        charToBlockData.Add(c, data);
                    }
                }

                // x and y become the longest token and the longest row over all layers, so ragged
                // rows still fit the grid that Save allocates.
                if (token.Length > x)
                    x = token.Length;
            }
            if (row.Length > y)
                y = row.Length;
        }
        // For example, "ab\tcc\n.*\t.." reads ".*\t.." as k=0, putting '*' at (1,0,0). It puts a
        // at (0,0,1), b at (1,0,1) and c at (0,1,1) and (1,1,1), giving size (2,2,2).
        z = lines.Length;

        size = new Int3(x, y, z);

        // Blocks are replaced rather than appended.
        blocks.Clear();
        foreach (var b in charToBlockData.Values)
        {
            blocks.Add(b);
        }
    }

    /// <summary>
    /// Maps 0 to 'a', 25 to 'z', 26 to 'A' and 51 to 'Z'; any other index logs and returns '!'.
    /// </summary>
    public static char blockChar(int index)
    {
        // 26
        if (index >= 0 && index < 26)
            return (char)('a' + index);
        // index = 26 -> 52 : 26
        if (index >= 26 && index < 52)
            return (char)('A' + index - 26);
        Debug.LogError("Too Many Blocks");
        return '!';
    }

    public string Save()
    {
        // Every block position must lie inside size. Uncovered cells stay '.'.
        char[,,] charArray = new char[size.x, size.y, size.z];
        for (int i = 0; i < size.x; i++)
        {
            for (int j = 0; j < size.y; j++)
            {
                for (int k = 0; k < size.z; k++)
                {
                    charArray[i, j, k] = STAGE_EMPTY;
                }
            }
        }
        for (int index = 0; index < blocks.Count; index++)
        {
            BlockData data = blocks[index];
            char blockChar;
            // The target still uses up an index, so with the target at index 0 the next block is
            // written as 'b'.
            if (data.isTarget)
                blockChar = STAGE_TARGET;
            else
                blockChar = StageData.blockChar(index);

            for (int i = 0; i < data.positions.Count; i++)
            {
                var pos = data.positions[i];
                charArray[pos.x, pos.y, pos.z] = blockChar;
            }
        }

        // StringBuilder는 하나의 문자열을 변경할 때 사용
        StringBuilder builder = new StringBuilder();
        // Writes the top layer first, mirroring Load's reversed line order. Rows end with a tab
        // and layers with a newline, which are the separators Load splits on.
        for (int k = size.z - 1; k >= 0; k--)
        {
            for (int j = 0; j < size.y; j++)
            {
                for (int i = 0; i < size.x; i++)
                {
                    builder.Append(charArray[i, j, k]);
                }
                builder.Append('\t');
            }
            builder.Append('\n');
        }
        return builder.ToString();
    }

}
