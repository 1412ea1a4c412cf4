#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// A popup message over a darkened screen, answered with ok (Accepted) or cancel
    /// (Cancelled); either answer closes it.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields
        const string usageText = "A button, Space, Enter = ok\nB button, Esc = cancel";

        string message;
        #endregion

        #region Events
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;
        #endregion

        #region Initialization
        /// <summary>
        /// A message followed by the usage text.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, true)
        {
        }

        public MessageBoxScreen(string message, bool includeUsageText)
        {
            this.message = includeUsageText ? message + "\n" + usageText : message;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Raises Accepted or Cancelled for the player who answered, then closes.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
        }
        #endregion

        #region Draw
        /// <summary>
        /// Darkens the screens beneath and draws the message centred on the blackboard.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(message);
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The board reaches a little past the text on every side.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - 32, (int)textPosition.Y - 16,
                                                          (int)textSize.X + 64, (int)textSize.Y + 32);

            Color color = new Color(255, 255, 255, TransitionAlpha);

            spriteBatch.Begin();
            spriteBatch.Draw(ScreenManager.blackboard, backgroundRectangle, color);
            spriteBatch.DrawString(font, message, textPosition, color);
            spriteBatch.End();
        }
        #endregion
    }
}
