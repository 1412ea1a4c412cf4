// Stand-in for the XNA Framework 3.1: keyboard and gamepads, held from the words of standard input lines.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        /// <summary>
        /// Only some of XNA's Keys members are defined, with the same values. A key missing here,
        /// such as F13 or OemComma, cannot be named in an input line.
        /// </summary>
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Escape = 27, Space = 32,
        PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40,
        Insert = 45, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 160, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32,
        LeftStick = 64, RightStick = 128, LeftShoulder = 256, RightShoulder = 512, BigButton = 2048,
        A = 4096, B = 8192, X = 16384, Y = 32768,
        LeftThumbstickLeft = 2097152, RightTrigger = 4194304, LeftTrigger = 8388608,
        RightThumbstickUp = 16777216, RightThumbstickDown = 33554432, RightThumbstickRight = 67108864,
        RightThumbstickLeft = 134217728, LeftThumbstickUp = 268435456, LeftThumbstickDown = 536870912,
        LeftThumbstickRight = 1073741824
    }

    public enum ButtonState { Released, Pressed }

    #region Keyboard
    public static class Keyboard
    {
        /// <summary>
        /// Only player One's keyboard has keys.
        /// </summary>
        public static KeyboardState GetState(PlayerIndex playerIndex)
        {
            return playerIndex == PlayerIndex.One ? new KeyboardState(InputLines.keys.ToArray()) : new KeyboardState();
        }
    }

    public struct KeyboardState
    {
        readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys) { pressed = keys; }

        public bool IsKeyDown(Keys key) { return pressed != null && Array.IndexOf(pressed, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }
    #endregion

    #region GamePad
    /// <summary>
    /// All four pads are always connected.
    /// </summary>
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            int i = (int)playerIndex;
            // Sticks are returned exactly as held, with no dead zone. XNA's GetState(PlayerIndex)
            // applies its default IndexedDeadZone, which would zero a small push such as 0.1.
            return new GamePadState(InputLines.buttons[i], InputLines.leftStick[i], InputLines.rightStick[i],
                InputLines.leftTrigger[i], InputLines.rightTrigger[i]);
        }
    }

    public struct GamePadState
    {
        readonly bool connected;
        readonly Buttons buttons;
        readonly Vector2 left, right;
        readonly float leftTrigger, rightTrigger;

        internal GamePadState(Buttons buttons, Vector2 left, Vector2 right, float leftTrigger, float rightTrigger)
        {
            connected = true;
            this.buttons = buttons;
            this.left = left;
            this.right = right;
            this.leftTrigger = leftTrigger;
            this.rightTrigger = rightTrigger;
        }

        public bool IsConnected { get { return connected; } }
        public GamePadButtons Buttons { get { return new GamePadButtons(buttons); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(left, right); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(leftTrigger, rightTrigger); } }

        /// <summary>
        /// The held buttons, plus the stick directions and triggers pushed past half way.
        /// </summary>
        Buttons Down
        {
            get
            {
                Buttons down = buttons;
                if (left.Y > 0.5f) down |= Input.Buttons.LeftThumbstickUp;
                if (left.Y < -0.5f) down |= Input.Buttons.LeftThumbstickDown;
                if (left.X < -0.5f) down |= Input.Buttons.LeftThumbstickLeft;
                if (left.X > 0.5f) down |= Input.Buttons.LeftThumbstickRight;
                if (right.Y > 0.5f) down |= Input.Buttons.RightThumbstickUp;
                if (right.Y < -0.5f) down |= Input.Buttons.RightThumbstickDown;
                if (right.X < -0.5f) down |= Input.Buttons.RightThumbstickLeft;
                if (right.X > 0.5f) down |= Input.Buttons.RightThumbstickRight;
                if (leftTrigger > 0.5f) down |= Input.Buttons.LeftTrigger;
                if (rightTrigger > 0.5f) down |= Input.Buttons.RightTrigger;
                return down;
            }
        }

        public bool IsButtonDown(Buttons button) { return (Down & button) == button; }
        public bool IsButtonUp(Buttons button) { return (Down & button) == 0; }
    }

    public struct GamePadButtons
    {
        readonly Buttons buttons;

        internal GamePadButtons(Buttons buttons) { this.buttons = buttons; }

        ButtonState State(Buttons button) { return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released; }

        /// <summary>
        /// Only LeftShoulder is exposed. XNA's GamePadButtons also has A, B, X, Y, Back, Start,
        /// BigButton, RightShoulder and the stick presses.
        /// </summary>
        public ButtonState LeftShoulder { get { return State(Buttons.LeftShoulder); } }
    }

    public struct GamePadThumbSticks
    {
        readonly Vector2 left, right;

        internal GamePadThumbSticks(Vector2 left, Vector2 right) { this.left = left; this.right = right; }

        /// <summary>Y is positive up.</summary>
        public Vector2 Left { get { return left; } }
        public Vector2 Right { get { return right; } }
    }

    public struct GamePadTriggers
    {
        readonly float left, right;

        internal GamePadTriggers(float left, float right) { this.left = left; this.right = right; }

        public float Left { get { return left; } }
        public float Right { get { return right; } }
    }
    #endregion

    #region Input lines
    /// <summary>
    /// The controls held by the current input line. Words: a Keys name (player One's keyboard),
    /// P.Button (pad P = 1-4, a Buttons name), P.Axis=value (LeftStickX/Y, RightStickX/Y in -1..1,
    /// LeftTrigger/RightTrigger in 0..1), a whole number N = hold for N frames.
    /// </summary>
    internal static class InputLines
    {
        internal static readonly List<Keys> keys = new List<Keys>();
        internal static readonly Buttons[] buttons = new Buttons[4];
        internal static readonly Vector2[] leftStick = new Vector2[4], rightStick = new Vector2[4];
        internal static readonly float[] leftTrigger = new float[4], rightTrigger = new float[4];

        /// <summary>Releases everything.</summary>
        internal static void Reset()
        {
            keys.Clear();
            Array.Clear(buttons, 0, 4);
            Array.Clear(leftStick, 0, 4);
            Array.Clear(rightStick, 0, 4);
            Array.Clear(leftTrigger, 0, 4);
            Array.Clear(rightTrigger, 0, 4);
        }

        /// <summary>
        /// Holds the controls a line names and returns how many frames to hold them (0 for a blank line).
        /// </summary>
        internal static int Hold(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int frames = words.Length == 0 ? 0 : 1;
            foreach (string word in words)
            {
                int n;
                if (int.TryParse(word, NumberStyles.None, CultureInfo.InvariantCulture, out n))
                    frames = n;
                else if (!HoldWord(word))
                    Console.Error.WriteLine("Unknown input word ignored: " + word);
            }
            return frames;
        }

        static bool HoldWord(string word)
        {
            Keys key;
            if (char.IsLetter(word[0]) && Enum.TryParse(word, true, out key))
            {
                keys.Add(key);
                return true;
            }
            if (word.Length < 3 || word[1] != '.' || word[0] < '1' || word[0] > '4' || !char.IsLetter(word[2]))
                return false;

            int pad = word[0] - '1';
            string name = word.Substring(2);
            int equals = name.IndexOf('=');
            if (equals < 0)
            {
                Buttons button;
                if (!Enum.TryParse(name, true, out button))
                    return false;
                switch (button)
                {
                    case Buttons.LeftTrigger: leftTrigger[pad] = 1; break;
                    case Buttons.RightTrigger: rightTrigger[pad] = 1; break;
                    case Buttons.LeftThumbstickUp: leftStick[pad].Y = 1; break;
                    case Buttons.LeftThumbstickDown: leftStick[pad].Y = -1; break;
                    case Buttons.LeftThumbstickLeft: leftStick[pad].X = -1; break;
                    case Buttons.LeftThumbstickRight: leftStick[pad].X = 1; break;
                    case Buttons.RightThumbstickUp: rightStick[pad].Y = 1; break;
                    case Buttons.RightThumbstickDown: rightStick[pad].Y = -1; break;
                    case Buttons.RightThumbstickLeft: rightStick[pad].X = -1; break;
                    case Buttons.RightThumbstickRight: rightStick[pad].X = 1; break;
                    default: buttons[pad] |= button; break;
                }
                return true;
            }

            float value;
            if (!float.TryParse(name.Substring(equals + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;
            float stick = Math.Max(-1, Math.Min(1, value)), trigger = Math.Max(0, Math.Min(1, value));
            switch (name.Substring(0, equals).ToLowerInvariant())
            {
                case "leftstickx": leftStick[pad].X = stick; break;
                case "leftsticky": leftStick[pad].Y = stick; break;
                case "rightstickx": rightStick[pad].X = stick; break;
                case "rightsticky": rightStick[pad].Y = stick; break;
                case "lefttrigger": leftTrigger[pad] = trigger; break;
                case "righttrigger": rightTrigger[pad] = trigger; break;
                default: return false;
            }
            return true;
        }
    }
    #endregion
}
