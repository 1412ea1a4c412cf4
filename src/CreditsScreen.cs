/*
 * Shows a fixed credits text on a menu screen whose single menu entry has an empty label and runs
 * the cancel handler when selected. Draw places the text at a fixed point, slides and fades it
 * with the screen's transition state, draws it in its own sprite batch, then calls the base draw.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// A simple credits screen.
    /// </summary>
    class CreditsScreen : MenuScreen
    {
        #region Fields

        protected string creditsString = "Music by Kevin MacLeod (incompetech.com)\n" +
                                                "  Five Card Shuffle\n" +
                                                "  Hand Trolley\n" +
                                                "  Look Busy\n" +
                                                "  Mister Exposition\n" +
                                                "  Olde Timey\n" +
                                                "  Plucky Daisy\n" +
                                                "  Royal Banana\n\n" +

                                                "Programming, Art & Models by Sam Porter\n\n" +

                                                "With thanks to all who make indie games possible";
        #endregion

        #region Initialization


        public CreditsScreen()
            : base("Credits")
        {

            // Create our menu entries.
            MenuEntry okMenuEntry = new MenuEntry("");

            // Choosing the only entry runs OnCancel, the same handler a cancel request uses, so
            // selecting acts like cancelling.
            okMenuEntry.Selected += OnCancel;
            MenuEntries.Add(okMenuEntry);

        }


        #endregion

        #region Draw

        /// <summary>
        /// Draws the credits screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Black text whose alpha follows TransitionAlpha, so the text fades along with the
            // screen.
            Color color = new Color(0, 0, 0, TransitionAlpha);

            Vector2 position = new Vector2(100, 150);
            // Adjust the position slightly based on the screen transition state.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            // Squaring TransitionPosition eases the slide: at 0.5 the offset is 0.25, so X becomes
            // 100 - 64 = 36 while transitioning on, or 100 + 128 = 228 otherwise; at 0 the text
            // sits at (100, 150).
            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;
          

            // Draw the credits.           

            spriteBatch.Begin();


            // A zero origin and 0.75 scale draw the multi-line string shrunk from its top-left
            // corner at position.
            spriteBatch.DrawString(font, creditsString, 
                                    position, color,0, new Vector2(0,0),
                                    0.75f, SpriteEffects.None, 0);

            spriteBatch.End();
            
            base.Draw(gameTime);
        }

        #endregion
    }
}
