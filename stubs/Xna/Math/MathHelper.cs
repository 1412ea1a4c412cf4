// Stand-in for the XNA Framework 3.1: MathHelper and PlayerIndex.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Float constants and small helpers for angles and ranges.
    /// </summary>
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);

        public static float ToRadians(float degrees) { return degrees * (float)(Math.PI / 180.0); }
        public static float ToDegrees(float radians) { return radians * (float)(180.0 / Math.PI); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static float Lerp(float value1, float value2, float amount) { return value1 + (value2 - value1) * amount; }
        public static float Min(float value1, float value2) { return Math.Min(value1, value2); }
        public static float Max(float value1, float value2) { return Math.Max(value1, value2); }

        /// <summary>Brings an angle into -Pi..Pi.</summary>
        public static float WrapAngle(float angle)
        {
            angle = (float)Math.IEEERemainder(angle, Math.PI * 2);
            if (angle <= -Pi) angle += TwoPi;
            else if (angle > Pi) angle -= TwoPi;
            return angle;
        }
    }

    /// <summary>
    /// Which of the four players (and their gamepads).
    /// </summary>
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }
}
