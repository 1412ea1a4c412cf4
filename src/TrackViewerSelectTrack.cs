using Microsoft.Xna.Framework;
namespace PenyFarthingRacer
{
    /// <summary>
    /// The track select screen, where the player selects the track they want to race on/view
    /// 
    /// This is a subclass of TrackSelect.cs
    /// 
    /// </summary>
    class TrackViewerSelectTrack : TrackSelect
    {

        /// <summary>
        /// Only the title differs from TrackSelect; each override below opens
        /// GameplayTrackViewerScreen for the chosen track instead.
        /// </summary>
        public TrackViewerSelectTrack()
            : base("Track Viewer - Select Track")
        {
        }//end constructor

       //Selected track methods (ove rriden)
        protected override void MarketTownSelected(object sender, PlayerIndexEventArgs e)
        {
            // The string passed to the viewer screen is not the menu label, so Market Town passes
            // "happyTown". The other tracks follow the same pattern, with Docks passing "city" and
            // Mountain Run passing "island".
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayTrackViewerScreen("happyTown"));
        }//end MarketTownSelected

        protected override void MountainRunSelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayTrackViewerScreen("island"));
        }//end MountainRunSelected

        protected override void RiverRunSelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayTrackViewerScreen("riverRun2"));
        }//end RiverRunSelected

        protected override void DocksSelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayTrackViewerScreen("city"));
        }//end DocksSelected

        protected override void HillTopSelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayTrackViewerScreen("hillTop"));
        }//end HillTopSelected

        protected override void StBernardsParkSelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayTrackViewerScreen("stBernardsPark"));
        }//end StBernardsParkSelected

    }//end TrackViewerSelectTrack
}//end namespace
