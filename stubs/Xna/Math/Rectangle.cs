// Stand-in for the XNA Framework 3.1: Rectangle (integer screen areas).
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// An integer rectangle: top-left corner X, Y and its size; Right is exclusive.
    /// </summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public int Right { get { return X + Width; } }
    }
}
