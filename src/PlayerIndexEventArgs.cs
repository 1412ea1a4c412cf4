using System;
using Microsoft.Xna.Framework;
namespace PenyFarthingRacer
{
    /// <summary>
    /// littler class for passing enums - really tiny
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        PlayerIndex playerIndex;

        /// <summary>
        /// Carries which gamepad raised a menu event, so a handler can pass that controller on to
        /// the next screen.
        /// </summary>
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
