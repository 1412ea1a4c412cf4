/*
 * Plays a timed intro that loads a signature sound and 26 animation frames, then counts Draw calls
 * to choose which frame to show, when to play the sound, and when to start the music and leave.
 * Timing counts frames drawn rather than elapsed game time, so its length depends on the frame
 * rate.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PenyFarthingRacer
{
    class SplashScreen : MenuScreen
    {
        private MenuEntry pressStartMenuEntry;
        private SoundEffect lorbeVexSig;
		private Texture2D[] lorbeVex = new Texture2D[26];
		int loadFrame = 0;
        public SplashScreen()
            : base("<<< Press Start >>>")
        {
			pressStartMenuEntry = new MenuEntry(string.Empty);

			SetMenuEntryText();

           
            pressStartMenuEntry.Selected += pressStartMenuEntrySelected;
            
            MenuEntries.Add(pressStartMenuEntry);

        }

        private void SetMenuEntryText()
        {

			pressStartMenuEntry.Text = "(new start screen coming soon...)";

        }


        public override void LoadContent()
        {
            base.LoadContent();

            lorbeVexSig = ScreenManager.Game.Content.Load<SoundEffect>("lorbeVex\\lorbeVexSig");
			// File numbers 1 to 26 fill array slots 0 to 25; numbers below 10 get an extra leading
			// zero so every name has four digits, so 9 becomes 0009 and 10 becomes 0010.
			for (int frames = 1; frames < 27; frames++)
				if(frames < 10)
					lorbeVex [(frames -1)] = ScreenManager.Game.Content.Load<Texture2D>("lorbeVex\\000" + frames);
				else
					lorbeVex [frames -1] = ScreenManager.Game.Content.Load<Texture2D>("lorbeVex\\00" + frames);
				
        }


        #region Handle Input

     
    
        void pressStartMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
        }


        /// <summary>
        /// Cancel does nothing here, so the splash can only end through the frame counter in Draw.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }
        #endregion
        #region Draw
        public override void Draw(GameTime gameTime)
        {

			


			ScreenManager.musicPlayer.showInfo = false;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            ScreenManager.GraphicsDevice.Clear(Color.Black);
			 
            loadFrame++;
            // Past 360 frames the music starts and the screen begins exiting, but the rest of this
            // Draw still runs for the current frame.
            if (loadFrame > 360)
            {
                ScreenManager.musicPlayer.startPlaying();

                ExitScreen();
                
            }


            int height = ScreenManager.GraphicsDevice.Viewport.Height/2;
            // This is a square whose side is half the viewport height, centred across and raised
            // slightly; on a 1280 by 720 viewport the side is 360, x is 460 and y is (720 - 432) /
            // 2 = 144.
            Rectangle lorbeVexViewport = new Rectangle((ScreenManager.GraphicsDevice.Viewport.Width - height) / 2, (ScreenManager.GraphicsDevice.Viewport.Height-(int)(height * 1.2))/2, height,height);

            if (loadFrame > 30)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                // Frames 100 to 149 step through slots 0 to 24 at one slot every two frames: 100
                // gives 0, 102 gives 1 and 149 gives 24.
                if (loadFrame < 100)
                    spriteBatch.Draw(lorbeVex[0], lorbeVexViewport, Color.White);
                else if (loadFrame < 150)
                    spriteBatch.Draw(lorbeVex[ loadFrame/2-50], lorbeVexViewport, Color.White);
                else if (loadFrame < 190)
                    spriteBatch.Draw(lorbeVex[24], lorbeVexViewport, Color.White);
                else
                    spriteBatch.Draw(lorbeVex[25], lorbeVexViewport, Color.White);

                spriteBatch.End();
            }
            if (loadFrame == 10)
                lorbeVexSig.Play();
        }

        #endregion
    }
}
