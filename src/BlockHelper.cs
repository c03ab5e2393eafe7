using UnityEngine;

// Grid cell <-> board-local position: cells are `blockScale` apart and the stage's centre is the origin.
public static class BlockHelper
{
    public static Vector3 blockPosToWorldPos(Int3 stageSize, Int3 blockPos, float blockScale)
    {
        return blockPosToWorldPos(stageSize, blockPos.ToVec3(), blockScale);
    }

    public static Vector3 blockPosToWorldPos(Int3 stageSize, Vector3 blockPos, float blockScale)
    {
        Vector3 centre = (stageSize - Int3.One).ToVec3() / 2;
        return (blockPos - centre) * blockScale;
    }

    public static Int3 WorldPosToblockpos(Int3 stageSize, Vector3 localPos, float blockScale)
    {
        Vector3 centre = (stageSize - Int3.One).ToVec3() / 2;
        return new Int3(localPos / blockScale + centre);
    }
}
