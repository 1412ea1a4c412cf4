#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// Keeps the stack of screens, updates them (input to the top active one) and draws them,
    /// then the music player's panel. Also holds what the screens share: the menu assets, the
    /// active player, the hot laps and their save file.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        #region Fields
        List<GameScreen> screens = new List<GameScreen>();
        List<GameScreen> screensToUpdate = new List<GameScreen>();
        InputState input = new InputState();
        Texture2D blankTexture;
        bool isInitialized;

        const string storageTitle = "PenyFarthingRacer";
        const string hotLapsFile = "hotlaps.xml";
        StorageDevice storageDevice;

        public MusicPlayer1 musicPlayer;
        public HotLaps hotLaps = new HotLaps();

        /// <summary>
        /// Name of the player who pressed start, given with each lap time they set.
        /// </summary>
        public string playerName;

        public SoundEffect bling;
        public Texture2D bluredBackground, blackboard;
        public Texture2D selectLord, selectLady, selectProf, selectSweep;
        public Texture2D[] selectMarkers = new Texture2D[4];

        /// <summary>
        /// One preview per track, in TrackSelect's order.
        /// </summary>
        public Texture2D[] previews = new Texture2D[6];

        /// <summary>
        /// 1st to 4th: gold, silver, bronze, white.
        /// </summary>
        public Color[] rankingColors = { new Color(255, 215, 0), new Color(192, 192, 192),
                                         new Color(205, 127, 50), Color.White };

        public string[] multiplayerNames = { "Player One", "Player Two", "Player Three", "Player Four" };
        public int multiplayerNumberOfLaps = 3;
        #endregion

        #region Properties
        public SpriteBatch SpriteBatch { get; private set; }

        public SpriteFont Font { get; private set; }

        /// <summary>
        /// The pad that pressed start.
        /// </summary>
        public PlayerIndex ActiveController { get; private set; }

        public bool isTrialMode
        {
            get { return Guide.IsTrialMode; }
        }

        /// <summary>
        /// True when the active pad's gamer is signed in and allowed to buy content.
        /// </summary>
        public bool isBuyable
        {
            get
            {
                SignedInGamer gamer = SignedInGamer.SignedInGamers[ActiveController];
                return gamer != null && gamer.Privileges.AllowPurchaseContent;
            }
        }
        #endregion

        #region Initialization
        public ScreenManager(Game game, MusicPlayer1 musicPlayer)
            : base(game)
        {
            this.musicPlayer = musicPlayer;
        }

        /// <summary>
        /// Loads the shared assets, the music player's songs and the screens added so far.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Game.Content;

            SpriteBatch = new SpriteBatch(GraphicsDevice);
            Font = content.Load<SpriteFont>("menufont");
            blankTexture = content.Load<Texture2D>("blank");
            bling = content.Load<SoundEffect>("Sounds\\bling");

            bluredBackground = content.Load<Texture2D>("Menu\\blurred");
            blackboard = content.Load<Texture2D>("Menu\\blackboard");
            selectLord = content.Load<Texture2D>("Menu\\selectLord");
            selectLady = content.Load<Texture2D>("Menu\\selectLady");
            selectProf = content.Load<Texture2D>("Menu\\selectProf");
            selectSweep = content.Load<Texture2D>("Menu\\selectSweep");

            for (int i = 0; i < selectMarkers.Length; i++)
                selectMarkers[i] = content.Load<Texture2D>("Menu\\marker" + (i + 1));

            for (int i = 0; i < previews.Length; i++)
                previews[i] = content.Load<Texture2D>("Menu\\preview" + (i + 1));

            musicPlayer.loadSongs();

            foreach (GameScreen screen in screens)
                screen.LoadContent();

            isInitialized = true;
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Updates every screen from the top down. The first active one gets the input; every
        /// screen below a non-popup one is told it is covered.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            input.Update();

            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        /// <summary>
        /// Draws the screens bottom up, then the music player's info panel.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in screens.ToArray())
            {
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
            }

            musicPlayer.spriteBatch = SpriteBatch;
            musicPlayer.font = Font;
            musicPlayer.draw();
        }
        #endregion

        #region Screens
        /// <summary>
        /// Puts a screen on top, for the given player (null: any player).
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            if (isInitialized)
                screen.LoadContent();

            screens.Add(screen);
        }

        /// <summary>
        /// Takes a screen away at once; ExitScreen is the way to let it transition off first.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
                screen.UnloadContent();

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// A copy of the screens, bottom first.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Draws a black sprite over the whole screen, alpha 0 (clear) to 255 (black).
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            SpriteBatch.Begin();
            SpriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height),
                             new Color(0, 0, 0, (byte)alpha));
            SpriteBatch.End();
        }

        /// <summary>
        /// Leaves every screen and goes back to the press start screen.
        /// </summary>
        public void fallBack()
        {
            foreach (GameScreen screen in GetScreens())
                screen.ExitScreen();

            AddScreen(new BackgroundScreen(), null);
            AddScreen(new PressStartScreen(), null);
        }
        #endregion

        #region Player and Hot Laps
        /// <summary>
        /// The pad that pressed start becomes the active one: its gamer's name (or "Player One"
        /// and so on), its storage device, and the hot laps saved there.
        /// </summary>
        public void startPressed(PlayerIndex playerIndex)
        {
            ActiveController = playerIndex;

            SignedInGamer gamer = SignedInGamer.SignedInGamers[playerIndex];
            playerName = (gamer != null) ? gamer.Gamertag : "Player " + playerIndex;

            storageDevice = Guide.EndShowStorageDeviceSelector(
                Guide.BeginShowStorageDeviceSelector(playerIndex, null, null));

            // No save yet, or one that cannot be read, keeps the board as it is.
            try
            {
                using (StorageContainer container = storageDevice.OpenContainer(storageTitle))
                {
                    string path = Path.Combine(container.Path, hotLapsFile);

                    if (File.Exists(path))
                        using (FileStream stream = File.OpenRead(path))
                            hotLaps = (HotLaps)new XmlSerializer(typeof(HotLaps)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the whole hot laps board to the active player's storage, over any earlier save.
        /// </summary>
        public void saveTimes()
        {
            using (StorageContainer container = storageDevice.OpenContainer(storageTitle))
            using (FileStream stream = File.Create(Path.Combine(container.Path, hotLapsFile)))
                new XmlSerializer(typeof(HotLaps)).Serialize(stream, hotLaps);
        }
        #endregion
    }
}
