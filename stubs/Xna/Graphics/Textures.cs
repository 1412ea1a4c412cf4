// Stand-in for the XNA Framework 3.1: textures and render targets, blank.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A texture; it holds no pixels.
    /// </summary>
    public abstract class Texture
    {
        /// <summary>The asset name it was loaded as (null for a render target's texture).</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// A blank two-dimensional texture.
    /// </summary>
    public class Texture2D : Texture
    {
        internal Texture2D(GraphicsDevice device, string assetName)
        {
            Name = assetName;
        }
    }

    /// <summary>
    /// A render target; nothing is drawn into it, and its texture is blank.
    /// </summary>
    public class RenderTarget2D
    {
        Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
                              MultiSampleType multiSampleType, int multiSampleQuality)
        {
            Width = width;
            Height = height;
            texture = new Texture2D(graphicsDevice, null);
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public Texture2D GetTexture() { return texture; }

        /// <summary>Nothing to release: the target holds no pixels.</summary>
        public void Dispose() { }
    }
}
