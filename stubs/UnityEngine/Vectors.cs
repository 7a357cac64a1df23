// Stands in for Unity's vector and math types: only the members that the game's scripts call.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Being record structs, Vector2 and Vector3 compare exactly with ==, unlike Unity, whose ==
    /// treats vectors as equal when they differ by less than about 1e-5.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y); }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public override string ToString()
        {
            return $"({x:0.00}, {y:0.00})";
        }
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 right
        {
            get { return new Vector3(1, 0, 0); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        /// <summary>Unsigned degrees between the two, 0 to 180; 0 where either is zero.</summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            double lengths = Math.Sqrt((from.x * from.x + from.y * from.y + from.z * from.z) * (to.x * to.x + to.y * to.y + to.z * to.z));
            // Only an exact zero returns 0 here; Unity also returns 0 when this root is below
            // about 1e-15.
            if (lengths == 0)
            {
                return 0;
            }
            double cos = (from.x * to.x + from.y * to.y + from.z * to.z) / lengths;
            return (float)(Math.Acos(Math.Clamp(cos, -1, 1)) * 180 / Math.PI);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public record struct Vector3Int(int x, int y, int z)
    {
        public static Vector3Int up
        {
            get { return new Vector3Int(0, 1, 0); }
        }

        public static Vector3Int down
        {
            get { return new Vector3Int(0, -1, 0); }
        }

        public static Vector3Int left
        {
            get { return new Vector3Int(-1, 0, 0); }
        }

        public static Vector3Int right
        {
            get { return new Vector3Int(1, 0, 0); }
        }

        public static Vector3Int zero
        {
            get { return new Vector3Int(); }
        }

        public static Vector3Int operator +(Vector3Int a, Vector3Int b)
        {
            return new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3Int operator -(Vector3Int a, Vector3Int b)
        {
            return new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3Int operator *(Vector3Int a, int b)
        {
            return new Vector3Int(a.x * b, a.y * b, a.z * b);
        }

        public override string ToString()
        {
            return $"({x}, {y}, {z})";
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity
        {
            // This Quaternion holds no components, so identity is a blank value, unlike Unity's
            // identity with w = 1.
            get { return new Quaternion(); }
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static float Abs(float value)
        {
            return Math.Abs(value);
        }
    }
}
