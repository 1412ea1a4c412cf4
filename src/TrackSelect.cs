/*
 * Lists six tracks for a time trial beside a preview image and a board of the five fastest laps
 * for the highlighted track, then starts a race with the chosen track and the racer name it was
 * built with. Each entry's index, set by the order the entries are added, picks the preview image,
 * and that index plus one picks the lap-board data, so the entries and those tables must stay in
 * the same order. In trial mode the last four tracks only show a message, while the first two load
 * without a check.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace PenyFarthingRacer
{
    class TrackSelect : MenuScreen
    {
        /// <summary>
        /// Held only to pass on to each GameplayScreen this screen creates.
        /// </summary>
        string charName;
        #region Initialization
        public TrackSelect(String characterName)
            : base("Time Trial - Select Track")
        {
            charName = characterName;
            MenuEntry exitEntry = new MenuEntry("\nExit");
            
            MenuEntry stBernardsParkEntry = new MenuEntry("Tumbledown Park");
            MenuEntry hillTopEntry = new MenuEntry("Hill Tops");
            MenuEntry docksEntry = new MenuEntry("City");
            MenuEntry riverRunEntry = new MenuEntry("River Run");
            MenuEntry mountainRunEntry = new MenuEntry("Island");
            MenuEntry marketTownEntry = new MenuEntry("Happy Town");

          

            stBernardsParkEntry.Selected += StBernardsParkSelected;
            hillTopEntry.Selected += HillTopSelected;
            docksEntry.Selected += DocksSelected;
            riverRunEntry.Selected += RiverRunSelected;
            mountainRunEntry.Selected += MountainRunSelected;
            marketTownEntry.Selected += MarketTownSelected;
            
            exitEntry.Selected += OnCancel;

            // The add order sets indices 0 to 5, which Draw uses for previews[selectedEntry] and,
            // plus one, as board numbers 1 to 6.
            MenuEntries.Add(stBernardsParkEntry);
            MenuEntries.Add(hillTopEntry);
            MenuEntries.Add(docksEntry);
            MenuEntries.Add(riverRunEntry);
            MenuEntries.Add(mountainRunEntry);
            MenuEntries.Add(marketTownEntry);
            

        }

        protected virtual void MarketTownSelected(object sender, PlayerIndexEventArgs e)
        {
            // In trial mode the return stops before LoadingScreen.Load, so only the message box is
            // added; the same check guards the island, river and city handlers.
            if (ScreenManager.isTrialMode) { ScreenManager.AddScreen(new MessageBoxScreen("You'll have to buy the full game to play this track", false), e.PlayerIndex); return; }
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen("happyTown",charName));
        }
        protected virtual void MountainRunSelected(object sender, PlayerIndexEventArgs e)
        {
            if (ScreenManager.isTrialMode) { ScreenManager.AddScreen(new MessageBoxScreen("You'll have to buy the full game to play this track", false), e.PlayerIndex); return; }
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen("island", charName));
        }
        protected virtual void RiverRunSelected(object sender, PlayerIndexEventArgs e)
        {
            if (ScreenManager.isTrialMode) { ScreenManager.AddScreen(new MessageBoxScreen("You'll have to buy the full game to play this track", false), e.PlayerIndex); return; }
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen("riverRun2", charName));
        }
        
        protected virtual void DocksSelected(object sender, PlayerIndexEventArgs e)
        {
            if (ScreenManager.isTrialMode) { ScreenManager.AddScreen(new MessageBoxScreen("You'll have to buy the full game to play this track",false), e.PlayerIndex);return;}
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen("city",charName));
        }

       

        protected virtual void HillTopSelected(object sender, PlayerIndexEventArgs e)
        {
            // Neither this handler nor the next has a trial check, so these two tracks load in any
            // mode.
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen("hillTop",charName));
        }

        protected virtual void StBernardsParkSelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen("stBernardsPark", charName));
        }
        #endregion

        #region Handle Input


        /// <summary>
        /// Up and down move through the vertical list and wrap: with six entries, up from 0 goes to
        /// 5 and down from 5 goes back to 0.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuUp(ControllingPlayer))
            {
                selectedEntry--;

                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }

            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;

                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }

            PlayerIndex playerIndex;

            // Cancel is only checked when select is not reported in the same frame.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }



        #endregion
        #region Draw
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font =ScreenManager.Font;
            Color fullAlpha = new Color(255, 255, 255, TransitionAlpha);
           


            spriteBatch.Begin();

            // dim background
            Rectangle viewport = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);
            spriteBatch.Draw(ScreenManager.bluredBackground, viewport, fullAlpha);
            
            Rectangle previewRec = new Rectangle(20, 180, 400, 300);
            // selectedEntry indexes the preview array directly, so that array needs a slot for
            // every entry.
            spriteBatch.Draw(ScreenManager.previews[selectedEntry], previewRec, fullAlpha);
            Rectangle boardRec =  new 
                Rectangle ( previewRec.X+750,previewRec.Y,480,300);
            spriteBatch.Draw(ScreenManager.blackboard, boardRec, fullAlpha);
            spriteBatch.DrawString(font, "Fastest Laps",new Vector2(boardRec.X+ 10,boardRec.Y+20),fullAlpha,0,Vector2.Zero,1.5f,SpriteEffects.None,0);
            // The rank numbers, times and names are three separate strings drawn at the same
            // height, at x offsets 10, 30 and 150 inside the board, so their rows line up only if
            // each returned string puts one entry per line.
            spriteBatch.DrawString(font, "1\n2\n3\n4\n5", new Vector2(boardRec.X + 10, boardRec.Y +100), fullAlpha, 0, Vector2.Zero, .7f, SpriteEffects.None, 0);
            // Board numbers are one-based, so the first track (index 0) reads board 1.
            spriteBatch.DrawString(font, ScreenManager.hotLaps.getScoreBoardTimes(selectedEntry+1), new Vector2(boardRec.X + 30, boardRec.Y + 100), fullAlpha, 0, Vector2.Zero, .7f, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, ScreenManager.hotLaps.getScoreBoardNames(selectedEntry+1), new Vector2(boardRec.X + 150, boardRec.Y + 100), fullAlpha, 0, Vector2.Zero, .7f, SpriteEffects.None, 0);
         
            // draw menu entries
            Vector2 position = new Vector2(previewRec.Right+10, previewRec.Y + 10);
            
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // With the squared offset, the list slides in from up to 256 pixels left while
            // transitioning on and out up to 512 pixels right otherwise; when TransitionPosition
            // is 0 the list starts at (430, 190).
            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // Only the selected entry is highlighted, and only while this screen is active.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this,position, isSelected, gameTime);

                // Each entry's own height spaces the next one, so an entry with extra lines pushes
                // the later ones down.
                position.Y += menuEntry.GetHeight(this);
            }



            spriteBatch.End();
        }

        #endregion
    }
}
