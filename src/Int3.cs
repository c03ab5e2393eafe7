/*
 * Integer 3-vector for grid cells and directions. It has component-wise arithmetic and value
 * equality, so it can serve as a dictionary or set key.
 */
using System;
using UnityEngine;

// A cell or a unit direction of the block grid.
[Serializable]
public struct Int3 : IEquatable<Int3>
{
    public int x;
    public int y;
    public int z;

    public static readonly Int3 Zero = new Int3(0, 0, 0);
    public static readonly Int3 One = new Int3(1, 1, 1);

    public Int3(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    // Rounds each component to the nearest whole cell.
    public Int3(Vector3 v)
    {
        // Math.Round rounds halves to the even whole number, so 2.5 becomes 2 and 3.5 becomes 4.
        x = (int)Math.Round(v.x);
        y = (int)Math.Round(v.y);
        z = (int)Math.Round(v.z);
    }

    public static int Dot(Int3 a, Int3 b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    /// <summary>
    /// Multiplies component by component, so it is not a cross product: (1,2,3) and (2,0,1) give
    /// (2,0,3).
    /// </summary>
    public static Int3 Scale(Int3 a, Int3 b)
    {
        return new Int3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public static Int3 Min(Int3 a, Int3 b)
    {
        return new Int3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    }

    public static Int3 Max(Int3 a, Int3 b)
    {
        return new Int3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }

    public static Int3 Abs(Int3 a)
    {
        return new Int3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
    }

    public Vector3 ToVec3()
    {
        return new Vector3(x, y, z);
    }

    public static Int3 operator +(Int3 a, Int3 b)
    {
        return new Int3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static Int3 operator -(Int3 a, Int3 b)
    {
        return new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static Int3 operator -(Int3 a)
    {
        return new Int3(-a.x, -a.y, -a.z);
    }

    public static Int3 operator *(Int3 a, int k)
    {
        return new Int3(a.x * k, a.y * k, a.z * k);
    }

    public static Int3 operator *(int k, Int3 a)
    {
        return a * k;
    }

    public static bool operator ==(Int3 a, Int3 b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(Int3 a, Int3 b)
    {
        return !(a == b);
    }

    public bool Equals(Int3 other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        // A null object or any other type gives false.
        return obj is Int3 && this == (Int3)obj;
    }

    public override int GetHashCode()
    {
        // Equal values always give equal hashes, as Equals needs; the products wrap around on
        // overflow in the default unchecked context.
        return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
    }
}
