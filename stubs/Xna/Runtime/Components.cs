// Stand-in for the XNA Framework 3.1: game components, their collection, the service container and GameTime.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A part of the game that is updated each frame.
    /// </summary>
    public class GameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    /// <summary>
    /// A component that also loads content and draws.
    /// </summary>
    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
            Visible = true;
        }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }
        public bool Visible { get; set; }
        public int DrawOrder { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected internal virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    /// <summary>
    /// The game's components; one added after the game has started is initialized at once.
    /// </summary>
    public class GameComponentCollection : Collection<GameComponent>
    {
        readonly Game game;

        internal GameComponentCollection(Game game) { this.game = game; }

        protected override void InsertItem(int index, GameComponent item)
        {
            base.InsertItem(index, item);
            if (game.initialized)
                item.Initialize();
        }
    }

    /// <summary>
    /// The game's services, by type.
    /// </summary>
    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider) { services.Add(type, provider); }

        public object GetService(Type type)
        {
            object provider;
            services.TryGetValue(type, out provider);
            return provider;
        }
    }

    /// <summary>
    /// The game clock: each frame of the stand-in lasts 1/60 s.
    /// </summary>
    public class GameTime
    {
        internal GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }
}
