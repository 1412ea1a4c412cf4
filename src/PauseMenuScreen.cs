using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace PenyFarthingRacer
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen()
            : base("Paused")
        {
            // As a popup, the gameplay screens underneath stay visible behind the darkened
            // overlay.
            IsPopup = true;
            
            

            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry("Resume Game");
            // End Session goes through a confirmation box instead of leaving straight away.
            MenuEntry quitGameMenuEntry = new MenuEntry("End Session");

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += OnCancel;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
           

            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);
        }


        #endregion

        #region Handle Input
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen("Are you sure you want to end this session?");

            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        /// <summary>
        /// Times are saved before loading the menu screens, so lap times from this session are
        /// written before gameplay is left.
        /// </summary>
        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.saveTimes();
            LoadingScreen.Load(ScreenManager, false, ScreenManager.ActiveController, new BackgroundScreen(), new MainMenuScreen());
        }
        #endregion
        #region Draw


        /// <summary>
        /// Draws the pause menu screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            spriteBatch.Begin();
            // Draw the menu title.
            Vector2 titlePosition = new Vector2(400, 220);
         
            Color titleColor = Color.OrangeRed;
            float titleScale = 1.25f;

           

            titlePosition.Y -= transitionOffset * 100;

            // Vector2.Zero as origin anchors the title by its top-left corner, unlike the centred
            // title in CharacterSelect.
            spriteBatch.DrawString(font, menuTitle, titlePosition, titleColor, 0,Vector2.Zero,
                                        titleScale, SpriteEffects.None, 0);

            // Draw each menu entry in turn.
            Vector2 position = new Vector2(400, 300);

            // Entries slide from the left while the popup appears and off to the right while it
            // closes.
            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, position, isSelected, gameTime);

                position.Y += menuEntry.GetHeight(this);
            }

            spriteBatch.End();
        }


        #endregion
    }
}
