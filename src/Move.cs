/*
 * Names a block by index and a signed cell count to shift it.
 */
using System;
using UnityEngine;

[Serializable]
public struct Move
{
    public int index;
    public int delta;
    public Move(int index, int delta)
    {
        this.index = index;
        this.delta = delta;
    }
}
