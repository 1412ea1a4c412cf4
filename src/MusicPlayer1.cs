using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
namespace PenyFarthingRacer
{
    /// <summary>
    /// MusicPlayer class which sotres songs, displays song info and manages the volume.
    /// </summary>
    public class MusicPlayer1 : Microsoft.Xna.Framework.GameComponent
    {
        /// <summary>
        /// How many songs are there
        /// </summary>
        private const int numSongs = 7;

        /// <summary>
        /// Current song being played
        /// </summary>
        private int songIndex = 0;

        /// <summary>
        /// Array of game songs loaded by the ContentManager
        /// </summary>
        private Song[] songs;

        /// <summary>
        /// Array of duration properties of song
        /// </summary>
        private TimeSpan[] durations;

        /// <summary>
        /// SpriteBatch
        /// </summary>
        public SpriteBatch spriteBatch;

        /// <summary>
        /// SpriteFont
        /// </summary>
        public SpriteFont font;

        /// <summary>
        /// if songs are loaded and we are ready to play songs
        /// </summary>
        private bool loaded = false;

        /// <summary>
        /// if the MusicPlayers info panel is to be drawn 
        /// </summary>
        public bool showInfo = false;

        /// <summary>
        /// if the text on the MusicPlayers info panel is to be drawn
        /// </summary>
        private bool drawTextinfo = false;

        /// <summary>
        /// defines the transparency of the info panel
        /// </summary>
        private Color infoPanelColor = new Color(255, 255, 255, 0);

        /// <summary>
        /// the current game time when the song starts playing, used to animate the info panel
        /// </summary>
        private TimeSpan playingTime;

        /// <summary>
        /// time when the info panel has finished fading in
        /// </summary>
        private TimeSpan fadeTime1 = new TimeSpan(0, 0, 0, 0, 500);

        /// <summary>
        /// time when the info panel begins fading out
        /// </summary>
        private TimeSpan fadeTime2 = new TimeSpan(0, 0, 5);

        /// <summary>
        /// time when the info panel has finished fading out
        /// </summary>
        private TimeSpan fadeTime3 = new TimeSpan(0, 0, 6);

        /// <summary>
        /// rectangle specifing the location and size of the info panel
        /// </summary>
        private Rectangle infoTangle = new Rectangle(10, 400, 500, 300);

        /// <summary>
        /// info panel texture
        /// </summary>
        private Texture2D infoPanel;

        /// <summary>
        /// ContentManager for loading songsw
        /// </summary>
        private ContentManager content;

        /// <summary>
        /// Constructor of instance, creates the ContentManager used to load the game songs.
        /// </summary>
        /// <param name="game">Reference to current game instance.</param>
        public MusicPlayer1(Game game) : base(game)
        {
            // The content root is "Content", so every asset name passed to Load below is relative
            // to that folder.
            try
            {
                if (content == null)
                    content = new ContentManager(game.Services, "Content");
            }
            catch(Exception e)
            {

            }
        }


        /// <summary>
        /// Loads songs
        /// </summary>
        /// <returns></returns>
        public bool loadSongs()
        {
            // Any failed load leaves loaded false and returns false, so startPlaying will then
            // refuse to play rather than index into half-filled arrays.
            try
            {
                // prepare song arrays
                songs = new Song[numSongs];
                // Durations are read once here so Update can detect the end of a song by comparing
                // its own elapsed time, instead of polling the media player each frame.
                durations = new TimeSpan[numSongs];

                // load in songs and store in array.
                songs[0] = content.Load<Song>("Sounds\\Five Card Shuffle");
                // The order of these loads is the play order; songIndex walks through them and
                // wraps back to index 0 after the last one.
                songs[1] = content.Load<Song>("Sounds\\Hand Trolley");
                songs[2] = content.Load<Song>("Sounds\\Look Busy");
                songs[3] = content.Load<Song>("Sounds\\Mister Exposition");
                songs[4] = content.Load<Song>("Sounds\\Olde Timey");
                songs[5] = content.Load<Song>("Sounds\\Plucky Daisy");
                songs[6] = content.Load<Song>("Sounds\\Royal Banana");

                // prepare duration properties of array
                for (int i = 0; i < numSongs; i++)
                {
                    durations[i] = songs[i].Duration;
                }

                // load gramaphone image.
                infoPanel = content.Load<Texture2D>("Maps\\gramaphoneimage");

                // Set only after every song and the panel texture have loaded, because
                // startPlaying and Update both assume all slots in songs and durations are filled.
                loaded = true;
                return true;
            }
            catch(Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Sets MediaPlayer robot to begin playing the first song.
        /// </summary>
        /// <returns></returns>
        public bool startPlaying()
        {
            // Returns false when loadSongs has not succeeded or playback throws, so callers can
            // tell whether music actually started.
            try
            {
                if (loaded)
                {
                    // Resetting the clock restarts the panel fade-in and the end-of-song check
                    // from zero for the song about to play.
                    playingTime = new TimeSpan(0, 0, 0, 0, 0);              
                    MediaPlayer.Play(songs[songIndex]);
                    // Repeat is turned off because Update itself advances to the next song once
                    // the stored duration has passed.
                    MediaPlayer.IsRepeating = false;
                    showInfo = true;            
                    return true;
                }
                return false;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Allows me to manage song displaying song info, and the changing of song.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            try
            {
                // This clock drives both the info panel fade and the song change, so it must
                // advance before either is checked.
                playingTime = playingTime + gameTime.ElapsedGameTime;

                // Stages of the panel: fade in over 0 to 0.5 s, stay fully shown until 5 s, fade
                // out from 5 s to 6 s, then stay hidden.
                if (playingTime < fadeTime1)
                {
                    // Milliseconds is only the sub-second part, which works here because this
                    // stage lasts less than one second; for example, 250 ms gives 200 * 250 / 500
                    // = 100 alpha.
                    infoPanelColor.A = (byte)(200.0f * ((float)playingTime.Milliseconds / 500.0f));
                    drawTextinfo = false;
                }
                else if (playingTime < fadeTime2)
                {
                    // 200 out of 255 keeps the panel slightly see-through even when fully shown.
                    infoPanelColor.A = 200;
                    // Text is only drawn while the panel is at full alpha, so it never shows over
                    // a half-faded panel.
                    drawTextinfo = true;
                }
                else if (playingTime < fadeTime3)
                {
                    // Between 5 s and 6 s Milliseconds runs from 0 to 999, so alpha falls from 200
                    // to near 0; for example, 5.5 s gives 200 * 500 / 1000 = 100.
                    infoPanelColor.A = (byte)(200.0f * ((1000.0f - (float)playingTime.Milliseconds) / 1000.0f));
                    drawTextinfo = false;
                }
                else
                {
                    // drawTextinfo is left as it was, which is false here because the fade-out
                    // stage has already cleared it.
                    infoPanelColor.A = 0;
                }

                // When the stored duration has passed, the next song is started and the clock
                // reset, which also replays the panel fade for the new track.
                if (playingTime > durations[songIndex])
                {
                    MediaPlayer.Stop();
                    playingTime = new TimeSpan(0, 0, 0, 0, 0);              
                    songIndex++;

                    // stop songIndex being out of range.
                    if (songIndex == numSongs)
                        songIndex = 0;

                    MediaPlayer.Play(songs[songIndex]);
                    MediaPlayer.IsRepeating = false;
                    // From the first song change onward the volume is set to 0.7; startPlaying
                    // leaves it as it was.
                    MediaPlayer.Volume = 0.7f;
                }
                // Any exception in this method is swallowed, so a failed song change leaves the
                // current state as it is and is tried again on the next frame.
                base.Update(gameTime);
            }
            catch(Exception e)
            {

            }
        }
        /// <summary>
        /// Draws the music players info panel.
        /// </summary>
        public void draw()
        {
            // spriteBatch and font are public fields that must be assigned before draw is called
            // with showInfo set.
            if (showInfo)
            {
                spriteBatch.Begin();
                // Drawing with infoPanelColor tints the panel texture with the alpha worked out in
                // Update.
                spriteBatch.Draw(infoPanel, infoTangle, infoPanelColor);
                if (drawTextinfo)
                {
                    // The first seven characters of the song's Name are cut off before display;
                    // the credit line is fixed for every track.
                    string systemText = "Music:\nKevin MacLeod\n" + songs[songIndex].Name.Substring(7, songs[songIndex].Name.Length - 7);
                    spriteBatch.DrawString(font, systemText, new Vector2(200, 520), Microsoft.Xna.Framework.Graphics.Color.Black, 0.0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
                }
                spriteBatch.End();
            }
        }
    }
}
