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

        #region Methods

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }

        public void Normalize()
        {
            float l = Length();
            X /= l; Y /= l;
        }

        #endregion

        #region Operators

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
        public static Vector2 operator /(Vector2 v, float s) { return new Vector2(v.X / s, v.Y / s); }

        #endregion
    }
}
