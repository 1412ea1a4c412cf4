using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PenyFarthingRacer
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways.
    /// </summary>
    class MenuEntry
    {
        #region Fields
        /// <summary>
        /// The text rendered for this entry.
        /// </summary>
        string text;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            // Changing Text changes what Draw renders on the next frame, and the width it takes
            // up.
            get { return text; }
            set { text = value; }
        }
        #endregion

        #region Events
        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            // Nothing is raised when no handler is attached.
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected,
                                                      GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            // The fade moves at 4 units per second, so a full change between 0 and 1 takes a
            // quarter of a second; it is clamped so it always stays between 0 and 1.
            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }


        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position,
                                 bool isSelected, GameTime gameTime)
        {
            // Pick the color depending on whether the entry is selected.
            Color color = isSelected ? Color.Firebrick
                                             : Color.DimGray;
            // Total game time drives the pulse, so every selected entry pulses in step.
            double time = gameTime.TotalGameTime.TotalSeconds;

            // The sine is shifted by 1 so pulsate runs from 0 to 2 and never shrinks the text.
            float pulsate = (float)Math.Sin(time * 6) + 1;

            // The largest scale is 1 + 2 * 0.05 = 1.1, reached only when the entry is fully
            // selected; a deselected entry with selectionFade at 0 stays at scale 1.
            float scale = 1 + pulsate * 0.05f * selectionFade;

            // Modify the alpha to fade text out during transitions.
            color = new Color(color.R, color.G, color.B, screen.TransitionAlpha);

            // Draw text, centered on the middle of each line.
            ScreenManager screenManager = screen.ScreenManager;
           
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = screenManager.Font;

            // The origin is moved down half a line so that position marks the vertical middle of
            // the text line; x stays at 0, so text is left-aligned at position.
            Vector2 origin = new Vector2(0, font.LineSpacing / 2);

                    spriteBatch.DrawString(font, text, position, color, 0,
                                   origin, scale, SpriteEffects.None, 0);
        }


        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            // The height is one font line, whatever the text and however large the pulse makes it.
            return screen.ScreenManager.Font.LineSpacing;
        }
        #endregion
    }
}
