/// <summary>
/// Describes a line of blocks as a block configuration plus an axis selector, with helpers for its
/// block count, a readable label, and whether two selectors cross. Selector components below zero
/// count as unset: ToString skips them and IsLineCross masks them.
/// </summary>
public struct LineConfig
{
    public BlockConfig blockConfig;
    public Int3 lineSelector;
    public LineConfig(BlockConfig blockConfig, Int3 lineSelector)
    {
        this.blockConfig = blockConfig;
        this.lineSelector = lineSelector;
    }

    public int BlockCount()
    {
        return BlockCount(this.blockConfig);
    }

    /// <summary>
    /// Maps ONE to 0, TWO and GOAL to 1, THREE to 2; any other value falls through to 0.
    /// </summary>
    public static int BlockCount(BlockConfig config)
    {
        if (config == BlockConfig.ONE)
        {
            return 0;
        }
        if (config == BlockConfig.TWO || config == BlockConfig.GOAL)
        {
            return 1;
        }
        if (config == BlockConfig.THREE)
        {
            return 2;
        }
        return 0;
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(string.Format("[{0}] ", this.blockConfig.ToString()));
        if (this.lineSelector.x >= 0)
        {
            builder.Append(string.Format("x={0} ", this.lineSelector.x));
        }
        if (this.lineSelector.y >= 0)
        {
            builder.Append(string.Format("y={0} ", this.lineSelector.y));
        }
        if (this.lineSelector.z >= 0)
        {
            builder.Append(string.Format("z={0} ", this.lineSelector.z));
        }
        return builder.ToString();
    }
    public static bool IsLineCross(Int3 line1, Int3 line2)
    {
        // Negating the minimum with zero turns each negative component into a positive mask value
        // and each non-negative one into 0, e.g. (2,-1,-1) gives (0,1,1).
        Int3 min1 = -Int3.Min(line1, Int3.Zero);
        Int3 min2 = -Int3.Min(line2, Int3.Zero);

        // Lines with identical masks never cross.
        if (min1 == min2)
            return false;
        
        // E.g. (2,-1,-1) and (-1,3,-1) give masks (0,1,1) and (1,0,1), so dot is (0,0,-1); both
        // lines dot to 1, so they cross.
        Int3 dot = Int3.One - min1 - min2;
        return Int3.Dot(dot, line1) == Int3.Dot(dot, line2);
    }
}
