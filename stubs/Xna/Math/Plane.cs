// Stand-in for the XNA Framework 3.1: Plane (Normal · p + D = 0).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A plane: the points p with Dot(Normal, p) + D = 0.
    /// </summary>
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }
        public Plane(float a, float b, float c, float d) { Normal = new Vector3(a, b, c); D = d; }
        public Plane(Vector4 value) { Normal = new Vector3(value.X, value.Y, value.Z); D = value.W; }

        public void Normalize()
        {
            float l = Normal.Length();
            Normal /= l;
            D /= l;
        }

        public float Dot(Vector4 value) { return Vector3.Dot(Normal, new Vector3(value.X, value.Y, value.Z)) + D * value.W; }
        public float DotCoordinate(Vector3 value) { return Vector3.Dot(Normal, value) + D; }

        public static bool operator ==(Plane a, Plane b) { return a.Normal == b.Normal && a.D == b.D; }
        public static bool operator !=(Plane a, Plane b) { return !(a == b); }
    }
}
