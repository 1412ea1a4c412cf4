using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System;
using System.IO.IsolatedStorage;

namespace PenyFarthingRacer
{
    /// <summary>
    /// Each of the four pads has its own slot. In areYouIn, 0 means out, 1 means choosing a rider
    /// and 2 means locked in. The screen moves on only when no slot is choosing and at least two
    /// are locked in.
    /// </summary>
    class MultiPlayerCharacterSelect: MenuScreen
    {
        //data
        int[] areYouIn = { 0, 0, 0, 0 };
        /// <summary>
        /// Each slot's rider index runs 0-3. Nothing stops two slots from choosing the same rider.
        /// </summary>
        int[] characterSelected =  { 0, 1, 2, 3};
        /// <summary>
        /// Slot i always belongs to this pad, and every per-player array here uses the same slot
        /// index.
        /// </summary>
        PlayerIndex[] PIs = {PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four};
        Rectangle[] drawPosTangles = new Rectangle[4];


        string selectInstructions = "Press start to join, start again to select or B to cancel/unselect";

        public MultiPlayerCharacterSelect() : base("Multiplayer - Select Characters")
        {
            //we need at least 1 menu entry or the program crashes
            MenuEntry null1 = new MenuEntry("do nothing");
            // This entry is never acted on, because HandleInput below never calls the base class.
            MenuEntries.Add(null1);


        }//end constructor


        /// <summary>
        /// allow the arrow keys to be used to select characters.
        /// Allow the enter key to be used to go to the track select page
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            for (int i = 0; i < 4; i++)
            {
                //control that player's character selection
                if (areYouIn[i] == 1)
                {
                    // The rider choice wraps in both directions, so right from 3 gives 0 and left
                    // from 0 gives 3. It only moves in state 1, so a locked-in pick stays frozen.
                    if (input.IsMenuRight(PIs[i]))
                    {
                        characterSelected[i]++;
                        if (characterSelected[i] > 3) characterSelected[i] = 0;
                    }
                    if (input.IsMenuLeft(PIs[i]))
                    {
                        characterSelected[i]--;
                        if (characterSelected[i] < 0) characterSelected[i] = 3;
                    }
                }

                //Check if that player enters
                if (input.IsNewButtonPress(Buttons.A, PIs[i], out playerIndex) ||
                    input.IsNewButtonPress(Buttons.Start, PIs[i], out playerIndex))
                {
                    // A or Start steps the slot from 0 to 1 to 2. startPressed runs before the
                    // clamp, so pressing again while locked briefly gives 3, and that call counts
                    // the slot as neither choosing nor ready.
                    areYouIn[i]++;
                    startPressed();
                    if (areYouIn[i] > 2) areYouIn[i] = 2;


                }//if pressed start to enter

                //a player wants to escape
                if (input.IsNewButtonPress(Buttons.B, PIs[i], out playerIndex) ||
                    input.IsNewButtonPress(Buttons.Back, PIs[i], out playerIndex))
                {
                    // B or Back steps the slot from 2 to 1 to 0. At 0 it goes to -1, is clamped
                    // back to 0, and closes the screen only if this pad is the controlling player.
                    // startPressed also runs here, so one player backing out of choosing can let
                    // the others proceed.
                    areYouIn[i]--;
                    startPressed();
                    if (areYouIn[i] < 0)
                    {
                        areYouIn[i] = 0; 

                        if (PIs[i].Equals(ControllingPlayer.Value))
                        {
                            ExitScreen();
                        }//we should exit out of this screen too
                    }//if any index goes below -1, and the controller was the one pressing 
                }//if back pressed
            }//end for loop
        }//end HandleInput


        /// <summary>
        /// Runs after every join or back press. For example, states {2,2,0,0} proceed, while
        /// {2,2,1,0} wait for the third player.
        /// </summary>
        public void startPressed()
        {
            //check 1. see if no players are hovering
            bool thereIsWillWork = true;
            for (int i = 0; i < 4; i++)
            {
                if (areYouIn[i] == 1) thereIsWillWork = false;
            }//end for


            //check 2.  if all 'thereIsWillWork'.  Load the next page and don't check for anything else
            if (thereIsWillWork)
            {
                int howMany = 0;
                //count how many are ready to join
                for (int i = 0; i < 4; i++)
                {
                    if (areYouIn[i] == 2) howMany++;
                }//end for we need at least 2 ready

                //if at least 2 guys are waiting, go to the next screen
                if (howMany > 1)
                {
                    // Ready slots are packed into arrays of length howMany, so the array position
                    // can differ from the slot. If pads Two and Four are ready, someAreReady is
                    // {Two, Four}.
                    int index = 0;//starts at zero which is the same index as the array elements
                    
                    //used for the next screen
                    PlayerIndex[] someAreReady = new PlayerIndex[howMany];
                    string[] characters = new string[howMany];

                    for (int i = 0; i < 4; i++)
                    {
                        //if someone is ready to play, fetch their information
                        if (areYouIn[i] == 2)
                        {
                            someAreReady[index] = PIs[i];//PlayerIndex
                            characters[index] = getRacerFilename(characterSelected[i]); //character's filename
                            areYouIn[i] = 1; //so when we go back, we are selecting a character again

                            //get names, store them so they can be used in the multiplayer game

                            try
                            {                          
                                // Names are stored by packed position to line up with
                                // someAreReady. If gamer services throw, that entry keeps whatever
                                // an earlier visit stored.
                                SignedInGamer signedInUser = SignedInGamer.SignedInGamers[PIs[i]];
                                if (signedInUser != null)
                                    ScreenManager.multiplayerNames[index] = signedInUser.Gamertag;
                                else
                                    ScreenManager.multiplayerNames[index] = "Player " + PIs[i];
                            }
                            catch //gamer services are not available, the name is left as it is
                            {
                            }

                            index++;
                        }//end if they're ready to play
                    }//end for this fetches information


                    //go to the next page
                    ScreenManager.AddScreen(new MultiPlayerTrackSelect(howMany,someAreReady,characters),ControllingPlayer);


                    // The trial message is added after the track select screen so that it appears
                    // on top of it.
                    if (ScreenManager.isTrialMode)
                    {
                        this.ScreenManager.AddScreen(new MessageBoxScreen("Only the first track is available in Multiplayer in the trial game.",false),ControllingPlayer);
                    }

                }//if howMany>1

            }//end if thereIsWillWork

        }//end StartPressed

        /// <summary>
        /// Any value outside 0-2 falls through to "Sweep".
        /// </summary>
        private string getRacerFilename(int character)
        {
            if (character == 0) return "pennyfarthing3J"; //cowboy penny
            else if (character == 1) return "LadyPenny2";
            else if (character == 2) return "Prof";
            else return "Sweep"; //which is really bill and ted

        }//end getRacerFilename



        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        }//end Update


        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //reminder: actual 2D screen height is 576
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            SpriteFont font = this.ScreenManager.Font;
            Color normalColor = new Color(255, 255, 255, TransitionAlpha);
            Color notSelectedColor = new Color(70, 70, 70, TransitionAlpha);
            Color black = new Color(0, 0, 0, TransitionAlpha);

            spriteBatch.Begin();

            //draw background
            Rectangle imgRect = new Rectangle(0, 0,
                                this.ScreenManager.GraphicsDevice.Viewport.Width,
                                this.ScreenManager.GraphicsDevice.Viewport.Height);

            spriteBatch.Draw(this.ScreenManager.bluredBackground, imgRect, normalColor);



            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting 
            Vector2 menuTitlePos = new Vector2(426, 80);
            // The origin is half the text size, so the title is centred on x 426.
            Vector2 menuTitleOrigin = font.MeasureString(this.menuTitle) / 2;
            Color titleColor = new Color(139, 69, 19, TransitionAlpha);
            float titleScale = 1.25f;
            // Squaring TransitionPosition lifts the title by a growing amount. At 0.5 it sits 25
            // pixels higher, and at 1 it sits 100 pixels higher.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            menuTitlePos.Y -= transitionOffset * 100;

            spriteBatch.DrawString(font, this.menuTitle, menuTitlePos, titleColor, 0,
                                   menuTitleOrigin, titleScale, SpriteEffects.None, 0);
                    //character select
            



            //Draw player Markers
            
            //draw an areaToDraw for a character
            int top = 110;
            // The four 220x440 panels sit side by side at x 120, 340, 560 and 780, ending at 1000.
            // Panel order matches the rider index, so drawPosTangles[characterSelected[i]] lands
            // on the chosen rider.
            int left = 120;
            int width = 220;
            int height = width * 2;

            drawPosTangles[0] = new Rectangle(left, top, width, height);
            drawPosTangles[1] = new Rectangle(drawPosTangles[0].X + drawPosTangles[0].Width, top, width, height);
            drawPosTangles[2] = new Rectangle(drawPosTangles[1].X + drawPosTangles[1].Width, top, width, height);
            drawPosTangles[3] = new Rectangle(drawPosTangles[2].X + drawPosTangles[2].Width, top, width, height);

            //draw selectMarkers - bright while choosing, grey once locked in
            for (int i = 0; i < 4; i++)
            {
                if (areYouIn[i] == 1)
                {
                    spriteBatch.Draw(this.ScreenManager.selectMarkers[i], drawPosTangles[characterSelected[i]], normalColor);
                }

                if (areYouIn[i] == 2)
                {
                    spriteBatch.Draw(this.ScreenManager.selectMarkers[i], drawPosTangles[characterSelected[i]], notSelectedColor);
                }

            }//end for


            // A rider panel is bright if any joined player, whether choosing or locked in, has
            // that rider selected. Otherwise it is grey.
            if (!(areYouIn[0] > 0 && characterSelected[0] == 0) &&
                !(areYouIn[1] > 0 && characterSelected[1] == 0) &&
                !(areYouIn[2] > 0 && characterSelected[2] == 0) &&
                !(areYouIn[3] > 0 && characterSelected[3] == 0))
            {
                  spriteBatch.Draw(this.ScreenManager.selectLord, drawPosTangles[0], notSelectedColor);
            }
            else
            {
                  spriteBatch.Draw(this.ScreenManager.selectLord, drawPosTangles[0], normalColor);
            }


            if (!(areYouIn[0] > 0 && characterSelected[0] == 1) &&
                !(areYouIn[1] > 0 && characterSelected[1] == 1) &&
                !(areYouIn[2] > 0 && characterSelected[2] == 1) &&
                !(areYouIn[3] > 0 && characterSelected[3] == 1))
            {
                spriteBatch.Draw(this.ScreenManager.selectLady, drawPosTangles[1], notSelectedColor);
            }
            else
            {
                 spriteBatch.Draw(this.ScreenManager.selectLady, drawPosTangles[1], normalColor);
            }


            if (!(areYouIn[0] > 0 && characterSelected[0] == 2) &&
                !(areYouIn[1] > 0 && characterSelected[1] == 2) &&
                !(areYouIn[2] > 0 && characterSelected[2] == 2) &&
                !(areYouIn[3] > 0 && characterSelected[3] == 2))
            {
                spriteBatch.Draw(this.ScreenManager.selectProf, drawPosTangles[2], notSelectedColor);
            }
            else
            {
                spriteBatch.Draw(this.ScreenManager.selectProf, drawPosTangles[2], normalColor);
            }


            if (!(areYouIn[0] > 0 && characterSelected[0] == 3) &&
                !(areYouIn[1] > 0 && characterSelected[1] == 3) &&
                !(areYouIn[2] > 0 && characterSelected[2] == 3) &&
                !(areYouIn[3] > 0 && characterSelected[3] == 3))
            {
                  spriteBatch.Draw(this.ScreenManager.selectSweep, drawPosTangles[3], notSelectedColor);
            }
            else
            {
                spriteBatch.Draw(this.ScreenManager.selectSweep, drawPosTangles[3], normalColor);
            }




            //these are basically comments
            spriteBatch.DrawString(font, selectInstructions, new Vector2(150, 550), black);


            spriteBatch.End();

        }//end Draw
    }//end class
}//end namespace
