// Stand-in for the XNA Framework 3.1: Vector2, a two-component vector.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A two-component vector of floats (screen positions, stick values).
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }
        public static Vector2 One { get { return new Vector2(1, 1); } }
        public static Vector2 UnitX { get { return new Vector2(1, 0); } }
        public static Vector2 UnitY { get { return new Vector2(0, 1); } }

        #region Methods

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
        public float LengthSquared() { return X * X + Y * Y; }

        public void Normalize()
        {
            float l = Length();
            X /= l; Y /= l;
        }

        public static Vector2 Normalize(Vector2 v) { v.Normalize(); return v; }
        public static float Dot(Vector2 a, Vector2 b) { return a.X * b.X + a.Y * b.Y; }
        public static float Distance(Vector2 a, Vector2 b) { return (a - b).Length(); }
        public static float DistanceSquared(Vector2 a, Vector2 b) { return (a - b).LengthSquared(); }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float amount) { return a + (b - a) * amount; }

        #endregion

        #region Operators

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator -(Vector2 v) { return new Vector2(-v.X, -v.Y); }
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
        public static Vector2 operator *(float s, Vector2 v) { return new Vector2(v.X * s, v.Y * s); }
        public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
        public static Vector2 operator /(Vector2 v, float s) { return new Vector2(v.X / s, v.Y / s); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        #endregion
    }
}
