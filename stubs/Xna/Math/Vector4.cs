// Stand-in for the XNA Framework 3.1: Vector4, a four-component vector.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A four-component vector of floats (plane coefficients).
    /// </summary>
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(Vector3 xyz, float w) { X = xyz.X; Y = xyz.Y; Z = xyz.Z; W = w; }

        /// <summary>Transforms by a matrix, row-vector style (v * M).</summary>
        public static Vector4 Transform(Vector4 v, Matrix m)
        {
            return new Vector4(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
                               v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);
        }

        public static Vector4 operator *(Vector4 v, float s) { return new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s); }
    }
}
