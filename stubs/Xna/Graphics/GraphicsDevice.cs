// Stand-in for the XNA Framework 3.1: the graphics device and its states, which keep what they are given and draw nothing.

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The graphics device. Clears and draws do nothing; states, render targets and sources are kept.
    /// </summary>
    public class GraphicsDevice
    {
        RenderTarget2D[] renderTargets = new RenderTarget2D[4];

        internal GraphicsDevice(int backBufferWidth, int backBufferHeight)
        {
            PresentationParameters = new PresentationParameters();
            PresentationParameters.BackBufferWidth = backBufferWidth;
            PresentationParameters.BackBufferHeight = backBufferHeight;
            DisplayMode = new DisplayMode();
            Viewport viewport = new Viewport();
            viewport.Width = backBufferWidth;
            viewport.Height = backBufferHeight;
            Viewport = viewport;
            RenderState = new RenderState();
            SamplerStates = new DeviceStateCollection<SamplerState>(16);
            ClipPlanes = new DeviceStateCollection<ClipPlane>(6);
            Vertices = new DeviceStateCollection<VertexStream>(16);
        }

        #region Properties

        public PresentationParameters PresentationParameters { get; private set; }
        public DisplayMode DisplayMode { get; private set; }
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; private set; }
        public DeviceStateCollection<SamplerState> SamplerStates { get; private set; }
        public DeviceStateCollection<ClipPlane> ClipPlanes { get; private set; }
        public DeviceStateCollection<VertexStream> Vertices { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        #endregion

        #region Methods

        public void Clear(Color color) { }

        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            renderTargets[renderTargetIndex] = renderTarget;
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }

        #endregion
    }

    /// <summary>
    /// The back buffer's description.
    /// </summary>
    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    /// <summary>
    /// The display's mode.
    /// </summary>
    public class DisplayMode
    {
        public SurfaceFormat Format { get { return SurfaceFormat.Color; } }
    }

    /// <summary>
    /// The part of the render target drawn into.
    /// </summary>
    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// The area a television is sure to show: the viewport less 10% on each side.
        /// </summary>
        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(X + Width / 10, Y + Height / 10, Width * 8 / 10, Height * 8 / 10); }
        }
    }

    /// <summary>
    /// Render states; kept, never applied.
    /// </summary>
    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
        public float DepthBias { get; set; }
        public CullMode CullMode { get; set; }
    }

    #region Samplers, clip planes and vertex streams

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class ClipPlane
    {
        public Plane Plane { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class VertexStream
    {
        VertexBuffer source;
        int offsetInBytes, vertexStride;

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            source = vb;
            this.offsetInBytes = offsetInBytes;
            this.vertexStride = vertexStride;
        }
    }

    /// <summary>
    /// The device's numbered samplers, clip planes or vertex streams; each is made when first used.
    /// </summary>
    public class DeviceStateCollection<T> where T : class, new()
    {
        T[] items;

        internal DeviceStateCollection(int count) { items = new T[count]; }

        public T this[int index]
        {
            get { return items[index] ?? (items[index] = new T()); }
        }
    }

    #endregion
}
