#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// A title screen that waits for a player to press start.
    /// </summary>
    class PressStartScreen : MenuScreen
    {
     #region Initialization

        public PressStartScreen()
            : base("Press Start")
        {
            MenuEntry menuEntry = new MenuEntry("Press Start");
            menuEntry.Selected += PlayGameMenuEntrySelected;

            MenuEntries.Add(menuEntry);
           
        }

        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The screen manager is told which player pressed start before the main menu loads,
            // since that player index is what gets passed on.
            ScreenManager.startPressed(e.PlayerIndex);           
            // The false flag and the fresh BackgroundScreen mean the main menu loads with a new
            // backdrop rather than over this one.
            LoadingScreen.Load(ScreenManager,false, e.PlayerIndex,
                                   new BackgroundScreen(),
                                   new MainMenuScreen());

        }
        #endregion

        #region Handle Input

        /// <summary>
        /// Ignores cancel requests, so this screen can only be left
        /// by pressing start.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {

        }


        #endregion

        #region Update and Draw

        /// <summary>
        /// Draws the start screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Vector2 position = new Vector2(420, 350);

            // Draw each menu entry in turn.
            spriteBatch.Begin();

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // An entry is highlighted only while this screen is active, so none shows as
                // selected during transitions.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, position, isSelected, gameTime);
                // Entries stack downward from the fixed start point, each moved down by the height
                // of the one before.
                position.Y += menuEntry.GetHeight(this);
            }

            spriteBatch.End();
        }

        # endregion
    }
}
