using System;
using UnityEngine;

/// <summary>
/// Integer grid vector used for cells, directions and snapped rotations. The named directions
/// match the engine's axes (up is +y, right is +x, forward is +z).
/// </summary>
[Serializable]
public struct IntVec3 : IEquatable<IntVec3> {
    public int x;
    public int y;
    public int z;

    public static readonly IntVec3 zero = new IntVec3(0, 0, 0);
    public static readonly IntVec3 up = new IntVec3(0, 1, 0);
    public static readonly IntVec3 down = new IntVec3(0, -1, 0);
    public static readonly IntVec3 left = new IntVec3(-1, 0, 0);
    public static readonly IntVec3 right = new IntVec3(1, 0, 0);
    public static readonly IntVec3 forward = new IntVec3(0, 0, 1);
    public static readonly IntVec3 back = new IntVec3(0, 0, -1);

    public IntVec3(int x, int y, int z) {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// Rounds each component to the nearest integer, so 2.9999 and 3.0001 both give 3.
    /// </summary>
    public IntVec3(Vector3 v) {
        x = Mathf.RoundToInt(v.x);
        y = Mathf.RoundToInt(v.y);
        z = Mathf.RoundToInt(v.z);
    }

    public int this[int index] {
        get {
            switch (index) {
                case 0: return x;
                case 1: return y;
                case 2: return z;
                default: throw new IndexOutOfRangeException("Invalid IntVec3 index!");
            }
        }
        set {
            switch (index) {
                case 0: x = value; break;
                case 1: y = value; break;
                case 2: z = value; break;
                default: throw new IndexOutOfRangeException("Invalid IntVec3 index!");
            }
        }
    }

    public int sqrMagnitude {
        get { return x * x + y * y + z * z; }
    }

    /// <summary>
    /// Steps between two cells along the grid axes, so face neighbours are 1 apart and diagonal
    /// neighbours 2.
    /// </summary>
    public static int GridDistance(IntVec3 a, IntVec3 b) {
        return Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) + Math.Abs(a.z - b.z);
    }

    public static IntVec3 operator +(IntVec3 a, IntVec3 b) {
        return new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static IntVec3 operator -(IntVec3 a, IntVec3 b) {
        return new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static IntVec3 operator -(IntVec3 a) {
        return new IntVec3(-a.x, -a.y, -a.z);
    }

    public static IntVec3 operator *(IntVec3 a, int d) {
        return new IntVec3(a.x * d, a.y * d, a.z * d);
    }

    public static bool operator ==(IntVec3 a, IntVec3 b) {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(IntVec3 a, IntVec3 b) {
        return !(a == b);
    }

    public static implicit operator Vector3(IntVec3 v) {
        return new Vector3(v.x, v.y, v.z);
    }

    public bool Equals(IntVec3 other) {
        return this == other;
    }

    public override bool Equals(object obj) {
        return obj is IntVec3 && this == (IntVec3) obj;
    }

    public override int GetHashCode() {
        return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
    }
}
