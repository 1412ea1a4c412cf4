#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// A screen is one layer of the game (a menu, a race, a popup). The ScreenManager keeps them
    /// in a stack, updates and draws them, and moves each one on and off with a transition.
    /// </summary>
    public abstract class GameScreen
    {
        #region Fields
        ScreenState screenState = ScreenState.TransitionOn;
        /// <summary>
        /// 0 is fully on screen, 1 is fully off.
        /// </summary>
        float transitionPosition = 1;
        bool otherScreenHasFocus;
        #endregion

        #region Properties
        /// <summary>
        /// A popup leaves the screens beneath it drawn and not covered.
        /// </summary>
        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; }

        public TimeSpan TransitionOffTime { get; protected set; }

        public float TransitionPosition
        {
            get { return transitionPosition; }
        }

        /// <summary>
        /// The alpha that fades the screen with its transition: 255 on screen, 0 off.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - transitionPosition * 255); }
        }

        public ScreenState ScreenState
        {
            get { return screenState; }
        }

        /// <summary>
        /// Set by ExitScreen: the screen transitions off and then removes itself.
        /// </summary>
        public bool IsExiting { get; internal set; }

        /// <summary>
        /// True while the screen is on (or coming on) and has the input focus.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn || screenState == ScreenState.Active);
            }
        }

        /// <summary>
        /// The pad this screen answers to; null means any player.
        /// </summary>
        public PlayerIndex? ControllingPlayer { get; internal set; }

        public ScreenManager ScreenManager { get; internal set; }
        #endregion

        #region Load, Update and Draw
        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        /// <summary>
        /// Moves the transition along. Unlike HandleInput, this runs whether or not the screen
        /// is active or covered.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                      bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                screenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                screenState = UpdateTransition(gameTime, TransitionOffTime, 1)
                    ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                screenState = UpdateTransition(gameTime, TransitionOnTime, -1)
                    ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Steps the transition position; returns false once it has reached its end.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = (time == TimeSpan.Zero) ? 1 :
                (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            transitionPosition += delta * direction;

            if ((direction < 0 && transitionPosition <= 0) || (direction > 0 && transitionPosition >= 1))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called only for the active screen on top.
        /// </summary>
        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(GameTime gameTime) { }
        #endregion

        #region Public Methods
        /// <summary>
        /// Removes the screen at once if it has no off transition, else lets it transition off
        /// first.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
        #endregion
    }
}
