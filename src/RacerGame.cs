#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// The game: a 1280x720 screen, the screen manager and the music player, starting on the
    /// splash with the press start screen beneath it.
    /// </summary>
    public class RacerGame : Game
    {
        #region Fields
        GraphicsDeviceManager graphics;
        ScreenManager screenManager;
        #endregion

        #region Initialization
        public RacerGame()
        {
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            MusicPlayer1 musicPlayer = new MusicPlayer1(this);
            screenManager = new ScreenManager(this, musicPlayer);

            Components.Add(screenManager);
            Components.Add(musicPlayer);

            // Bottom to top: the splash shows first and leaves the press start screen.
            screenManager.AddScreen(new BackgroundScreen(), null);
            screenManager.AddScreen(new PressStartScreen(), null);
            screenManager.AddScreen(new SplashScreen(), null);
        }
        #endregion
    }

    #region Entry Point
    /// <summary>
    /// The main entry point for the game.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            new RacerGame().Run();
        }
    }
    #endregion
}
