// Stand-in for the XNA Framework 3.1: the graphics enumerations the game uses.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Only Color and Unknown here; XNA 3.1's SurfaceFormat also lists many other formats, such as
    /// Dxt1 and Rgba64.
    /// </summary>
    public enum SurfaceFormat { Color, Unknown }
    public enum MultiSampleType { None, TwoSamples, FourSamples }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum TextureAddressMode { Wrap, Mirror, Clamp, Border }
    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Normal, TextureCoordinate, Color }

    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }

    [Flags]
    public enum BufferUsage { None = 0, WriteOnly = 8 }
}
