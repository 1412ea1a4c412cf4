// Stand-in for the XNA Framework 3.1: the graphics device manager, which makes the (drawing-free) device.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Gives content and components the game's graphics device.
    /// </summary>
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }
}

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Adds itself to the game's services and creates the device, with the preferred back buffer
    /// size, when the game starts running.
    /// </summary>
    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            game.graphicsDeviceManager = this;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
