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

        public Plane(Vector4 value) { Normal = new Vector3(value.X, value.Y, value.Z); D = value.W; }
    }
}
