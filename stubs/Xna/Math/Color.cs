// Stand-in for the XNA Framework 3.1: Color (in the Graphics namespace, as in 3.1) and its named colours.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A colour of four bytes, red, green, blue and alpha; each can be set on its own.
    /// </summary>
    public struct Color
    {
        byte r, g, b, a;

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public byte R { get { return r; } set { r = value; } }
        public byte G { get { return g; } set { g = value; } }
        public byte B { get { return b; } set { b = value; } }
        public byte A { get { return a; } set { a = value; } }

        #region Named colours

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color DimGray { get { return new Color(105, 105, 105); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Firebrick { get { return new Color(178, 34, 34); } }
        public static Color Tomato { get { return new Color(255, 99, 71); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color LemonChiffon { get { return new Color(255, 250, 205); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Navy { get { return new Color(0, 0, 128); } }

        #endregion
    }
}
