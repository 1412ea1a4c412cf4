// Stand-in for the XNA Framework 3.1: Rectangle and Point (integer screen areas).
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// An integer point on the screen.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y) { X = x; Y = y; }

        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
    }

    /// <summary>
    /// An integer rectangle: top-left corner X, Y and its size; Right and Bottom are exclusive.
    /// </summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public static Rectangle Empty { get { return new Rectangle(); } }

        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public Point Center { get { return new Point(X + Width / 2, Y + Height / 2); } }

        public bool Contains(int x, int y) { return x >= X && x < Right && y >= Y && y < Bottom; }
        public bool Contains(Point p) { return Contains(p.X, p.Y); }

        public bool Intersects(Rectangle r)
        {
            return r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;
        }

        public static bool operator ==(Rectangle a, Rectangle b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
    }
}
