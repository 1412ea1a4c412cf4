/*
 * Lets the player pick one of four racers shown as portraits in a row, then opens a
 * track-selection screen that carries that racer's name string. The constructor adds the four
 * entries in a fixed order, and that order ties the rest together. HandleInput moves selectedEntry
 * left and right across it, Draw lights the portrait at the same index, and selecting runs the
 * handler hooked to that entry. In trial mode each handler also adds a notice box after the track
 * screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace PenyFarthingRacer
{
    class CharacterSelect : MenuScreen
    {
        #region Initialization
        public CharacterSelect()
            : base("Select Racer")
        {
            // The order these entries are added below fixes their indices at 0 to 3, and Draw
            // relies on those indices to choose which portrait is lit, so adding, removing or
            // reordering entries needs matching changes there.
            MenuEntry lordEntry = new MenuEntry("Lord Tumbledown");
            MenuEntry ladyEntry = new MenuEntry("Lady Penny");
            MenuEntry profEntry = new MenuEntry("The Professor");
            MenuEntry sweepEntry = new MenuEntry("Chimney Sweep");

            lordEntry.Selected += LordSelected;
            ladyEntry.Selected += LadySelected;
            profEntry.Selected += ProfSelected;
            sweepEntry.Selected += SweepSelected;

            MenuEntries.Add(lordEntry);
            MenuEntries.Add(ladyEntry);
            MenuEntries.Add(profEntry);
            MenuEntries.Add(sweepEntry);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Lord menu entry is selected.
        /// </summary>
        void LordSelected(object sender, PlayerIndexEventArgs e)
        {

            // The track screen is added first and the trial notice second, so the notice follows
            // it in the screen order; e.PlayerIndex is the pad that confirmed the choice.
            ScreenManager.AddScreen(new TrackSelect("pennyfarthing3J"), e.PlayerIndex);
            // The notice is given ControllingPlayer rather than e.PlayerIndex; the other three
            // handlers repeat this pattern and differ only in the name string passed on.
            if (ScreenManager.isTrialMode) 
                ScreenManager.AddScreen(new MessageBoxScreen("Only the first two tracks are available in the trial game,\nbut you can still view all the tracks in the Track Viewer",false), ControllingPlayer);


        }
        void LadySelected(object sender, PlayerIndexEventArgs e)
        {

            ScreenManager.AddScreen(new TrackSelect("LadyPenny2"), e.PlayerIndex);
            if (ScreenManager.isTrialMode)
                ScreenManager.AddScreen(new MessageBoxScreen("Only the first two tracks are available in the trial game,\nbut you can still view all the tracks in the Track Viewer", false), ControllingPlayer);
        }
        void ProfSelected(object sender, PlayerIndexEventArgs e)
        {

            ScreenManager.AddScreen(new TrackSelect("Prof"), e.PlayerIndex);
            if (ScreenManager.isTrialMode)
                ScreenManager.AddScreen(new MessageBoxScreen("Only the first two tracks are available in the trial game,\nbut you can still view all the tracks in the Track Viewer", false), ControllingPlayer);
        }
        void SweepSelected(object sender, PlayerIndexEventArgs e)
        {

            ScreenManager.AddScreen(new TrackSelect("Sweep"), e.PlayerIndex);
            if (ScreenManager.isTrialMode)
                ScreenManager.AddScreen(new MessageBoxScreen("Only the first two tracks are available in the trial game,\nbut you can still view all the tracks in the Track Viewer", false), ControllingPlayer);
        }
        /// <summary>
        /// Replaces vertical navigation with left and right to match the row of portraits; both
        /// checks run, so in a frame that reports both directions they cancel out.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuLeft(ControllingPlayer))
            {
                selectedEntry--;

                // Wraps around: from entry 0, left gives -1, which becomes Count - 1 (3 with four
                // entries); from 3, right gives 4, which the next check turns back to 0.
                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }

            if (input.IsMenuRight(ControllingPlayer))
            {
                selectedEntry++;

                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }

            PlayerIndex playerIndex;

            // Select is tested before cancel, and cancel only when select is not reported in the
            // same frame; OnSelectEntry gets the current index, which matches the constructor's
            // order.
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
            SpriteFont font = ScreenManager.Font;
            // Both tints carry TransitionAlpha, so the whole screen fades with its transition;
            // dimAlpha turns the unselected portraits grey at 70 per channel.
            Color fullAlpha = new Color(255, 255, 255, TransitionAlpha);
            Color dimAlpha = new Color(70, 70, 70, TransitionAlpha);
            

            spriteBatch.Begin();

            // dim background
            Rectangle viewport = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);
            spriteBatch.Draw(ScreenManager.bluredBackground, viewport, fullAlpha);

            Vector2 titlePosition = new Vector2(426, 80); //random number so it fits
            // Using half the measured string size as the origin centres the title on the point
            // (426, 80) instead of starting it there.
            Vector2 titleOrigin = font.MeasureString(menuTitle) / 2;
            Color titleColor = new Color(139, 69, 19, TransitionAlpha);
            float titleScale = 1.25f;
            // make titles slide
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // Squaring TransitionPosition makes the slide ease; a position of 0.5 gives 0.25 and
            // lifts the title 25 pixels, while a position of 1 lifts it the full 100.
            titlePosition.Y -= transitionOffset * 100;

            spriteBatch.DrawString(font, menuTitle, titlePosition, titleColor, 0,
                                        titleOrigin, titleScale, SpriteEffects.None, 0);





            int top = 110;
            int left = 120;
            int width = 220;
            // Each portrait slot is 220 by 440, and the four sit edge to edge at x = 120, 340, 560
            // and 780, ending at 1000.
            int tall = width * 2;
           
            Rectangle lordRec = new Rectangle(left, top, width, tall);
            Rectangle ladyRec = new Rectangle(lordRec.X + lordRec.Width, top, width, tall);
            Rectangle profRec = new
            Rectangle(ladyRec.X + ladyRec.Width, top, width, tall);
            Rectangle sweepRec = new
            Rectangle(profRec.X + profRec.Width, top, width, tall);
            // Only the portrait at selectedEntry gets full brightness; if selectedEntry were
            // outside 0 to 3, none of these branches would run and no portraits would be drawn.
            if (selectedEntry == 0)
            {
                spriteBatch.Draw(ScreenManager.selectLord, lordRec, fullAlpha);
                spriteBatch.Draw(ScreenManager.selectLady, ladyRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectProf, profRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectSweep, sweepRec, dimAlpha);
            }
            if (selectedEntry == 1)
            {
                spriteBatch.Draw(ScreenManager.selectLord, lordRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectLady, ladyRec, fullAlpha);
                spriteBatch.Draw(ScreenManager.selectProf, profRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectSweep, sweepRec, dimAlpha);
            }
            if (selectedEntry == 2)
            {
                spriteBatch.Draw(ScreenManager.selectLord, lordRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectLady, ladyRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectProf, profRec, fullAlpha);
                spriteBatch.Draw(ScreenManager.selectSweep, sweepRec, dimAlpha);
            }
            if (selectedEntry == 3)
            {
                spriteBatch.Draw(ScreenManager.selectLord, lordRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectLady, ladyRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectProf, profRec, dimAlpha);
                spriteBatch.Draw(ScreenManager.selectSweep, sweepRec, fullAlpha);
            }



            spriteBatch.End();
        }

        #endregion
    }
}
