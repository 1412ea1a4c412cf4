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
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static float Lerp(float value1, float value2, float amount) { return value1 + (value2 - value1) * amount; }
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
