using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace PenyFarthingRacer
{
    /// <summary>
    /// Multiplayer track select: TrackSelect's six tracks and layout, starting the split-screen
    /// race for the two to four players that locked in.
    /// </summary>
    class MultiPlayerTrackSelect : MenuScreen
    {
        #region Fields
        // TrackSelect's tracks in its order: the menu text and the name a race is given. The
        // order also picks ScreenManager.previews[selectedEntry].
        static readonly string[] trackTitles = { "Tumbledown Park", "Hill Tops", "City", "River Run", "Island", "Happy Town" };
        static readonly string[] trackNames = { "stBernardsPark", "hillTop", "city", "riverRun2", "island", "happyTown" };

        int numPlayers;
        PlayerIndex[] players;
        string[] racerModelNames;
        #endregion

        #region Initialization
        /// <summary>
        /// players and racerModelNames hold one entry per player, in the same order, and are
        /// handed unchanged to the race.
        /// </summary>
        public MultiPlayerTrackSelect(int numPlayers, PlayerIndex[] players, string[] racerModelNames)
            : base("Multiplayer - Select Track")
        {
            this.numPlayers = numPlayers;
            this.players = players;
            this.racerModelNames = racerModelNames;

            foreach (string title in trackTitles)
            {
                MenuEntry entry = new MenuEntry(title);
                entry.Selected += TrackSelected;
                MenuEntries.Add(entry);
            }
        }

        /// <summary>
        /// In trial mode only the first track starts a race; the others show the buy message.
        /// </summary>
        void TrackSelected(object sender, PlayerIndexEventArgs e)
        {
            int track = menuEntries.IndexOf((MenuEntry)sender);

            if (ScreenManager.isTrialMode && track > 0)
            {
                ScreenManager.AddScreen(new MessageBoxScreen("You'll have to buy the full game to play this track", false), e.PlayerIndex);
                return;
            }

            GameScreen race;
            if (numPlayers == 2)
                race = new TwoPlayerGameplayScreen(trackNames[track], players, racerModelNames);
            else if (numPlayers == 3)
                race = new ThreePlayerGameplayScreen(trackNames[track], players, racerModelNames);
            else
                race = new FourPlayerGameplayScreen(trackNames[track], players, racerModelNames);

            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, race);
        }
        #endregion

        #region Draw
        /// <summary>
        /// The blurred background, the title, the highlighted track's preview and the track list
        /// beside it, placed as in TrackSelect.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Color fullAlpha = new Color(255, 255, 255, TransitionAlpha);
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            spriteBatch.Begin();

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            spriteBatch.Draw(ScreenManager.bluredBackground, new Rectangle(0, 0, viewport.Width, viewport.Height), fullAlpha);

            Vector2 titlePosition = new Vector2(426, 80 - transitionOffset * 100);
            spriteBatch.DrawString(font, menuTitle, titlePosition, new Color(139, 69, 19, TransitionAlpha), 0,
                                   font.MeasureString(menuTitle) / 2, 1.25f, SpriteEffects.None, 0);

            Rectangle previewRec = new Rectangle(20, 180, 400, 300);
            spriteBatch.Draw(ScreenManager.previews[selectedEntry], previewRec, fullAlpha);

            // Entries slide in from the left and leave to the right.
            Vector2 position = new Vector2(previewRec.Right + 10, previewRec.Y + 10);
            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Draw(this, position, IsActive && (i == selectedEntry), gameTime);
                position.Y += menuEntries[i].GetHeight(this);
            }

            spriteBatch.End();
        }
        #endregion
    }
}
