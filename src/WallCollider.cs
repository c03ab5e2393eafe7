/*
 * Builds six trigger BoxColliders as children, one on each face of a box as large as the stage
 * size times BlockScale, with each collider centred on its face.
 */
using UnityEngine;

// Trigger boxes on the six walls of the board, made by Wall when its stage is built.
public class WallCollider : MonoBehaviour
{
    public void Init(Wall wall, Int3 stageSize)
    {
        Vector3 size = stageSize.ToVec3() * GamePlayer.BlockScale;
        Vector3[] normals = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
        for (int i = 0; i < normals.Length; i++)
        {
            GameObject side = new GameObject("Wall");
            side.transform.parent = transform;
            side.transform.localPosition = Vector3.Scale(normals[i], size) / 2;
            side.transform.localRotation = Quaternion.identity;
            side.transform.localScale = Vector3.one;

            BoxCollider box = side.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // Squaring the normal zeroes the box along its own axis: for a size of (4,3,2), the
            // right wall sits at (2,0,0) with a size of (0,3,2).
            box.size = size - Vector3.Scale(Vector3.Scale(normals[i], normals[i]), size);
        }
    }
}
