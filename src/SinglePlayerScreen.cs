using Microsoft.Xna.Framework;

namespace PenyFarthingRacer
{
    /// <summary>
    /// The single player screen, used to jump off to 
    /// the TimeTrial and TrackViewer screens.
    /// </summary>
    class SinglePlayerScreen : MenuScreen
    {
        #region Initialization
        /// <summary>
        /// The text passed to the base constructor is the screen title.
        /// </summary>
        public SinglePlayerScreen()
            : base("Single Player")
        {
            // Create our menu entries.
            MenuEntry timeTrialMenuEntry = new MenuEntry("Time Trial");
            // Entries are listed in the order they are added below.
            MenuEntry trackViewerMenuEntry = new MenuEntry("Track Viewer");

            // Hook up menu event handlers.
            timeTrialMenuEntry.Selected += TimeTrialSelected;

            // Each handler is attached before its entry is added, so the entry can be selected as
            // soon as the menu shows it.
            trackViewerMenuEntry.Selected += TrackViewerSelected;

            // Add entries to the menu.
            MenuEntries.Add(timeTrialMenuEntry);
            MenuEntries.Add(trackViewerMenuEntry);
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Event handler for when the TimeTrial menu entry is selected.
        /// </summary>
        void TimeTrialSelected(object sender, PlayerIndexEventArgs e)
        {
            // Passes on the player who made the selection so the next screen responds to the same
            // controller.
            ScreenManager.AddScreen(new CharacterSelect(), e.PlayerIndex);
        }

          /// <summary>
        /// Event handler for when the TrackViewer menu entry is selected.
        /// </summary>
        void TrackViewerSelected(object sender, PlayerIndexEventArgs e)
        {
            // Passes on the player who made the selection so the next screen responds to the same
            // controller.
            ScreenManager.AddScreen(new TrackViewerSelectTrack(), e.PlayerIndex);
        }
        #endregion

    }
}
