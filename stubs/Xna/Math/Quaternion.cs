// Stand-in for the XNA Framework 3.1: Quaternion, a rotation.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A rotation as a unit quaternion (X, Y, Z vector part, W scalar part).
    /// </summary>
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static Quaternion Identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float s = (float)Math.Sin(angle / 2);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle / 2));
        }

        public static Quaternion CreateFromRotationMatrix(Matrix m)
        {
            float trace = m.M11 + m.M22 + m.M33, s;
            if (trace > 0)
            {
                s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((m.M23 - m.M32) / s, (m.M31 - m.M13) / s, (m.M12 - m.M21) / s, s / 4);
            }
            if (m.M11 >= m.M22 && m.M11 >= m.M33)
            {
                s = (float)Math.Sqrt(1 + m.M11 - m.M22 - m.M33) * 2;
                return new Quaternion(s / 4, (m.M12 + m.M21) / s, (m.M13 + m.M31) / s, (m.M23 - m.M32) / s);
            }
            if (m.M22 > m.M33)
            {
                s = (float)Math.Sqrt(1 + m.M22 - m.M11 - m.M33) * 2;
                return new Quaternion((m.M12 + m.M21) / s, s / 4, (m.M23 + m.M32) / s, (m.M31 - m.M13) / s);
            }
            s = (float)Math.Sqrt(1 + m.M33 - m.M11 - m.M22) * 2;
            return new Quaternion((m.M13 + m.M31) / s, (m.M23 + m.M32) / s, s / 4, (m.M12 - m.M21) / s);
        }

        public static float Dot(Quaternion a, Quaternion b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W; }

        public void Normalize()
        {
            float l = (float)Math.Sqrt(Dot(this, this));
            X /= l; Y /= l; Z /= l; W /= l;
        }

        public static Quaternion Normalize(Quaternion q) { q.Normalize(); return q; }

        /// <summary>Linear blend along the shorter arc, normalized.</summary>
        public static Quaternion Lerp(Quaternion a, Quaternion b, float amount)
        {
            if (Dot(a, b) < 0) b = new Quaternion(-b.X, -b.Y, -b.Z, -b.W);
            return Normalize(new Quaternion(a.X + (b.X - a.X) * amount, a.Y + (b.Y - a.Y) * amount,
                                            a.Z + (b.Z - a.Z) * amount, a.W + (b.W - a.W) * amount));
        }

        /// <summary>Spherical blend along the shorter arc.</summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float amount)
        {
            float cos = Dot(a, b), sign = 1;
            if (cos < 0) { cos = -cos; sign = -1; }
            if (cos > 0.9999f) return Lerp(a, b, amount);
            float angle = (float)Math.Acos(cos), sin = (float)Math.Sin(angle);
            float wa = (float)Math.Sin((1 - amount) * angle) / sin;
            float wb = sign * (float)Math.Sin(amount * angle) / sin;
            return new Quaternion(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb);
        }

        public static bool operator ==(Quaternion a, Quaternion b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
        public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
    }
}
