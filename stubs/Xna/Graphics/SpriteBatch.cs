// Stand-in for the XNA Framework 3.1: sprite batches and sprite fonts; sprites and strings go to the text screen.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Records each sprite and string drawn on the text screen, in call order.
    /// </summary>
    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        #region Begin and End

        public void Begin() { }

        public void Begin(SpriteBlendMode blendMode) { }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }

        public void End() { }

        #endregion

        #region Draw

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            TextScreen.Sprite(texture.Name, destinationRectangle.X, destinationRectangle.Y, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            TextScreen.Sprite(texture.Name, position.X, position.Y, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
                         float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            TextScreen.Sprite(texture.Name, destinationRectangle.X, destinationRectangle.Y, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            TextScreen.Text(text, position.X, position.Y, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
                               float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            TextScreen.Text(text, position.X, position.Y, color);
        }

        #endregion
    }

    /// <summary>
    /// A monospace font measured from its size and spacing.
    /// </summary>
    public class SpriteFont
    {
        float size;

        internal SpriteFont(float size, float spacing)
        {
            this.size = size;
            Spacing = spacing;
            LineSpacing = (int)Math.Round(size * 4 / 3);
        }

        public int LineSpacing { get; private set; }
        public float Spacing { get; private set; }

        /// <summary>
        /// Width: the longest line's characters times (0.6 × size + spacing); height: lines × line spacing.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            return new Vector2(longest * (size * 0.6f + Spacing), lines.Length * LineSpacing);
        }
    }
}
