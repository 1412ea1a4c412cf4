/*
 * Shows a fixed controls text for races, the track viewer and menus, using the same layout as the
 * credits screen. It has one empty-labelled entry that triggers the cancel handler, and a Draw
 * that slides and fades the text with the screen's transition before calling the base draw.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// A simple screen listing the game's controls.
    /// </summary>
    class InstructionsScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Holds the controls text; the \n sequences become line breaks when drawn and the leading
        /// spaces indent each sub-item under its heading.
        /// </summary>
        protected string creditsString =
                    "In Races:\n" +
                "  use right trigger to accelerate, left trigger to break.\n" +
                    "  steer with the left stick.\n" +
                    "change camera zoom with button Y\n\n" +

                "In Track Viewer:\n" +
                "  move with the left stick, look with the right stick.\n" +
                "  move up/down using the triggers.\n\n" +

                "In Menus:\n" +
                "  use the left stick or D-pad to navigate.\n" +
                "  select with button A (or start), cancel with button B.";
        #endregion

        #region Initialization


        public InstructionsScreen()
            : base("Controls")
        {

            // Create our menu entries.
            MenuEntry okMenuEntry = new MenuEntry("");

            okMenuEntry.Selected += OnCancel;
            MenuEntries.Add(okMenuEntry);

        }


        #endregion

        #region Draw

        /// <summary>
        /// Draws the controls screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Alpha comes from TransitionAlpha, so the black text fades in and out with the
            // screen.
            Color color = new Color(0, 0, 0, TransitionAlpha);        
            
            Vector2 position = new Vector2(100, 150);
            // Adjust the position slightly based on the screen transition state.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            // The slide-off distance (512 scaled) is twice the slide-on distance (256 scaled); at
            // TransitionPosition 1 the text starts at X = -156 when transitioning on and ends at X
            // = 612 otherwise.
            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;




            spriteBatch.Begin();

            // Drawn at 0.75 scale from a zero origin, so each line takes three quarters of the
            // font's usual line height below position.
            spriteBatch.DrawString(font, creditsString,
                                    position, color, 0, new Vector2(0, 0),
                                    0.75f, SpriteEffects.None, 0);

            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
