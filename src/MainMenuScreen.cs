#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

#endregion

namespace PenyFarthingRacer
{
    #region Enumerables
    /// <summary>
    /// Enumerable class which makes using states cleaner
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
    #endregion

    /// <summary>
    /// Top-level menu. Each entry opens its screen for the player who chose it. In trial mode the
    /// screen also draws the trial limits and accepts X to buy.
    /// </summary>
    internal class MainMenuScreen : MenuScreen
    {
        Vector2 trialMessagePos = new Vector2(640, 80);

        string trialMesage =
            "Trial Mode - Limitations :" + "\n" +
            "  -Only two tracks are available in Time Trial" + "\n" +
            "  -Only one track is available in Multiplayer";

        #region Constructors

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base("Main Menu")
        {
            #region Menu Entries
            // Create our menu entries.
            MenuEntry singlePlayerMenuEntry = new MenuEntry("Single Player");
            MenuEntry multiplayerMenuEntry = new MenuEntry("Multiplayer");
            MenuEntry instructionsMenuEntry = new MenuEntry("Controls");
            // The leading newline pushes this entry down a line, setting Credits and Exit apart
            // from the play options.
            MenuEntry creditsMenuEntry = new MenuEntry("\nCredits");
            MenuEntry exitMenuEntry = new MenuEntry("\nExit Game");
            #endregion

            #region Events
            // Hook up menu event handlers.
            singlePlayerMenuEntry.Selected += SinglePlayerSelected;
            multiplayerMenuEntry.Selected += MultiplayerSelected;
            instructionsMenuEntry.Selected += ControlsSelected;
            creditsMenuEntry.Selected += CreditsSelected;
            exitMenuEntry.Selected += ExitsMenuEntrySelected;
            #endregion

            #region adding to menu
            // Add entries to the menu.
            MenuEntries.Add(singlePlayerMenuEntry);
            MenuEntries.Add(multiplayerMenuEntry);
            MenuEntries.Add(instructionsMenuEntry);
            menuEntries.Add(creditsMenuEntry); 
            MenuEntries.Add(exitMenuEntry);
            #endregion
        }

        #endregion
        
        #region Handle Input

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Base handling runs first so menu navigation and selection still work; the trial
            // purchase key is checked afterwards.
            base.HandleInput(input);

            try
            {
                // X only opens the marketplace when the game is both in trial mode and buyable.
                // Otherwise Draw shows the sign-in prompt instead of the "Press 'X'" line.
                if (ScreenManager.isTrialMode && ScreenManager.isBuyable)
                {
                    // Look up inputs for the active player profile.
                    PlayerIndex playerIndex;

                    // Only a new press counts, so holding X opens the marketplace once rather than
                    // every frame.
                    if (input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
                    {
                        // Any exception thrown while opening the marketplace is caught below and
                        // shown in a message box instead of ending the game.
                        Guide.ShowMarketplace(ControllingPlayer.Value);
                    }
                }
            }
            catch
            {
                ScreenManager.AddScreen(
                   new MessageBoxScreen(
                       "Sorry, An error occured whilst trying to purchase, please try again.\n" +
                       "Alernativley you can purchase the game from your dashboard",
                       false), ControllingPlayer);
            }
        }


        #endregion

        #region Handle Menu Entry Inputs

        #region single player menu entry selected
        /// <summary>
        /// Event handler for when the Single Player menu entry is selected.
        /// </summary>
        private void SinglePlayerSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new SinglePlayerScreen(),e.PlayerIndex);
        }
        #endregion

        #region Multiplayer menu entry selected
        /// <summary>
        /// Event handler for when the Multiplayer menu entry is selected.
        /// </summary>
        void MultiplayerSelected(Object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new MultiPlayerCharacterSelect(), e.PlayerIndex);
        }
        #endregion

        #region Credits Menu entry selected
        /// <summary>
        /// Event handler for when the Credits menu entry is selected.
        /// </summary>
        void CreditsSelected(Object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsScreen(), e.PlayerIndex);
        }
        #endregion

        #region Controls menu entry selected
        /// <summary>
        /// Event handler for when the Controls menu entry is selected.
        /// </summary>
        void ControlsSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new InstructionsScreen(), e.PlayerIndex);
        }
        #endregion

        #region override OnCancel
        /// <summary>
        /// When the user cancels the main menu, let the screen manager
        /// fall back.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Cancelling does not quit; in this class the game only exits through the Exit entry's
            // confirmation.
            ScreenManager.fallBack();
        }
        #endregion

        #region Exit menu entry selected
        /// <summary>
        /// Event handler for when the Exit menu entry is selected.
        /// </summary>
        void ExitsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            #region adding full screen message
            const string message = "Exit game?";
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);
            #endregion

            #region Accpet refuse messages
            // Only acceptance has a handler here, so declining triggers nothing from this screen.
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;
            #endregion

            #region adding screens
            ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);
            #endregion
        }

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }
        #endregion 

        #endregion

        #region Draw

        /// <summary>
        /// Draws the menu and, in trial mode, the trial limitations message
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            if (ScreenManager.isTrialMode)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;

                // Alpha follows TransitionAlpha so the trial text fades in and out with the menu.
                Color messageColor = new Color(0, 0, 0, TransitionAlpha);

                spriteBatch.Begin();

                // The default text assumes the player can buy. It is replaced below when they
                // cannot, matching the condition HandleInput checks before reacting to X.
                string message = trialMesage + "\n\nPress 'X' to buy full game";

                if(!ScreenManager.isBuyable)
                {
                    message = trialMesage + "\n\nPlease sign in with an account which can purchase" + "\n" + "content if you want to buy the full game.";
                }

                // A zero origin places the text's top-left corner at trialMessagePos, drawn at 75%
                // scale.
                spriteBatch.DrawString(font, message, trialMessagePos,
                    messageColor, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);

                spriteBatch.End();
            }
        }

        #endregion

    }
}
