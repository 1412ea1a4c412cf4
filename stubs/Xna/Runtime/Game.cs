// Stand-in for the XNA Framework 3.1: the Game class, whose Run loop takes its input from standard input.
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The game. Run reads input lines from Console.In: each line holds its controls for some frames,
    /// then runs one frame with nothing held, then prints the last frame drawn to Console.Out.
    /// </summary>
    public class Game
    {
        #region Fields
        static readonly TimeSpan frameTime = TimeSpan.FromTicks(166667);

        internal bool initialized;
        internal GraphicsDeviceManager graphicsDeviceManager;
        bool exiting;
        TimeSpan totalGameTime;
        #endregion

        #region Properties
        public GameComponentCollection Components { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; private set; }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }
        #endregion

        #region Initialization
        public Game()
        {
            Components = new GameComponentCollection(this);
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
        }

        /// <summary>
        /// Initializes every component, then loads the game's content.
        /// </summary>
        protected virtual void Initialize()
        {
            for (int i = 0; i < Components.Count; i++)
                Components[i].Initialize();
            initialized = true;
            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }
        #endregion

        #region Loop
        /// <summary>
        /// Ends the loop after the current frame.
        /// </summary>
        public void Exit() { exiting = true; }

        /// <summary>
        /// Nothing to do: the stand-in's clock only advances one frame at a time.
        /// </summary>
        public void ResetElapsedTime() { }

        /// <summary>
        /// Runs the game over the input lines of Console.In until Exit or the end of input.
        /// </summary>
        public void Run()
        {
            TextScreen.Reset();
            InputLines.Reset();
            MediaPlayer.Reset();
            exiting = false;
            totalGameTime = TimeSpan.Zero;

            if (graphicsDeviceManager != null)
                graphicsDeviceManager.CreateDevice();
            Initialize();

            TextReader input = Console.In;
            string line;
            while (!exiting && (line = input.ReadLine()) != null)
            {
                if (line.TrimStart().StartsWith("#"))
                    continue;

                int heldFrames = InputLines.Hold(line);
                for (int i = 0; i < heldFrames && !exiting; i++)
                    RunFrame();

                InputLines.Reset();
                if (!exiting)
                    RunFrame();

                TextScreen.Print(Console.Out);
            }

            UnloadContent();
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().ToList())
                component.UnloadContent();
        }

        void RunFrame()
        {
            totalGameTime += frameTime;
            GameTime gameTime = new GameTime(totalGameTime, frameTime);

            Update(gameTime);

            TextScreen.BeginFrame();
            Draw(gameTime);
            TextScreen.EndFrame();
        }

        /// <summary>
        /// Updates the enabled components in UpdateOrder.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.Where(c => c.Enabled).OrderBy(c => c.UpdateOrder).ToList())
                component.Update(gameTime);
        }

        /// <summary>
        /// Draws the visible drawable components in DrawOrder.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>()
                .Where(c => c.Visible).OrderBy(c => c.DrawOrder).ToList())
                component.Draw(gameTime);
        }
        #endregion
    }
}
