/*
 * An integer grid cell or heading with value equality and arithmetic. When converted to a Vector3,
 * y becomes the z axis.
 */
using UnityEngine;

[System.Serializable]
public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2i operator +(Vector2i a, Vector2i b) => new Vector2i(a.x + b.x, a.y + b.y);
    public static Vector2i operator -(Vector2i a, Vector2i b) => new Vector2i(a.x - b.x, a.y - b.y);
    public static Vector2i operator -(Vector2i a) => new Vector2i(-a.x, -a.y);
    public static Vector2i operator *(Vector2i a, int b) => new Vector2i(a.x * b, a.y * b);
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);

    public override bool Equals(object other) => other is Vector2i v && v == this;
    /// <summary>
    /// x is weighted by 7919, so (1, 0) hashes to 7919 and (0, 1) to 1.
    /// </summary>
    public override int GetHashCode() => x * 7919 + y;

    public Vector3 ToVector3() => new Vector3(x, 0, y);

    public override string ToString() => $"({x}, {y})";
}
