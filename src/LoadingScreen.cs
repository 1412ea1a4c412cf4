#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// Goes between two sets of screens: every current screen is told to leave, and once they
    /// have all gone the new screens are added. A slow load shows "Loading..." meanwhile.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        #region Fields
        bool loadingIsSlow;
        bool otherScreensAreGone;
        GameScreen[] screensToLoad;
        #endregion

        #region Initialization
        private LoadingScreen(bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Exits every screen and starts loading the given ones for controllingPlayer.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, screensToLoad), controllingPlayer);
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Once the old screens are gone, swaps this screen for the new ones.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                    ScreenManager.AddScreen(screen, ControllingPlayer);

                // The load took a while; don't let the new screens catch up on it.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        /// <summary>
        /// The old screens count as gone once a frame has been drawn with this one alone, so a
        /// slow load has "Loading..." on screen before it blocks.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
                otherScreensAreGone = true;

            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;
                const string message = "Loading...";

                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
                Vector2 textPosition = (viewportSize - font.MeasureString(message)) / 2;

                spriteBatch.Begin();
                spriteBatch.DrawString(font, message, textPosition, new Color(255, 255, 255, TransitionAlpha));
                spriteBatch.End();
            }
        }
        #endregion
    }
}
