// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Input): keyboard and mouse report the game Form's events; no pad is connected.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    // XNA key values are the Windows virtual-key codes.
    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Kana = 21, Kanji = 25, Escape = 27,
        ImeConvert = 28, ImeNoConvert = 29, Space = 32, PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38,
        Right = 39, Down = 40, Select = 41, Print = 42, Execute = 43, PrintScreen = 44, Insert = 45, Delete = 46, Help = 47,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 91, RightWindows = 92, Apps = 93, Sleep = 95,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        NumLock = 144, Scroll = 145, LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164,
        RightAlt = 165, BrowserBack = 166, BrowserForward = 167, BrowserRefresh = 168, BrowserStop = 169, BrowserSearch = 170,
        BrowserFavorites = 171, BrowserHome = 172, VolumeMute = 173, VolumeDown = 174, VolumeUp = 175, MediaNextTrack = 176,
        MediaPreviousTrack = 177, MediaStop = 178, MediaPlayPause = 179, LaunchMail = 180, SelectMedia = 181,
        LaunchApplication1 = 182, LaunchApplication2 = 183, OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189,
        OemPeriod = 190, OemQuestion = 191, OemTilde = 192, ChatPadGreen = 202, ChatPadOrange = 203, OemOpenBrackets = 219,
        OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222, Oem8 = 223, OemBackslash = 226, ProcessKey = 229, OemCopy = 242,
        OemAuto = 243, OemEnlW = 244, Attn = 246, Crsel = 247, Exsel = 248, EraseEof = 249, Play = 250, Zoom = 251, Pa1 = 253,
        OemClear = 254
    }

    public enum KeyState { Up, Down }
    public enum ButtonState { Released, Pressed }

    public struct KeyboardState
    {
        private readonly Keys[] pressed;
        public KeyboardState(params Keys[] keys) { pressed = (Keys[])keys.Clone(); }
        public bool IsKeyDown(Keys key) { return pressed != null && Array.IndexOf(pressed, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
        public KeyState this[Keys key] { get { return IsKeyDown(key) ? KeyState.Down : KeyState.Up; } }
        public Keys[] GetPressedKeys() { return pressed == null ? new Keys[0] : (Keys[])pressed.Clone(); }
    }

    public static class Keyboard
    {
        // A key pressed and released between two polls is still reported down once, so short presses are not lost.
        private static readonly List<Keys> down = new List<Keys>(), unseen = new List<Keys>(), released = new List<Keys>();

        /// <summary>
        /// A key pressed since the last poll is also in unseen; if it is released before this call,
        /// the key-up only queues it in released, and it leaves down here after the snapshot has
        /// been taken.
        /// </summary>
        public static KeyboardState GetState()
        {
            lock (down)
            {
                KeyboardState state = new KeyboardState(down.ToArray());
                unseen.Clear();
                foreach (Keys k in released) down.Remove(k);
                released.Clear();
                return state;
            }
        }
        public static KeyboardState GetState(PlayerIndex playerIndex) { return GetState(); }

        internal static void Attach(Control form)
        {
            form.KeyDown += (s, e) =>
            {
                Keys k = Map(e.KeyCode);
                lock (down) if (k != Keys.None && !down.Contains(k)) { down.Add(k); unseen.Add(k); released.Remove(k); }
            };
            form.KeyUp += (s, e) =>
            {
                Keys k = Map(e.KeyCode);
                lock (down)
                {
                    // Under X a keypad key's key-up may carry its other meaning (KP_7 down as NumPad7, up as Home): the key held is the one released.
                    int pair = Array.IndexOf(keypadPairs, k);
                    if (!down.Contains(k) && pair >= 0 && down.Contains(keypadPairs[pair ^ 1])) k = keypadPairs[pair ^ 1];
                    if (unseen.Contains(k)) released.Add(k); else down.Remove(k);
                }
            };
        }

        // Each keypad key beside the key it stands for with Num Lock off (NumPad5 with Clear).
        private static readonly Keys[] keypadPairs =
        {
            Keys.NumPad0, Keys.Insert, Keys.NumPad1, Keys.End, Keys.NumPad2, Keys.Down, Keys.NumPad3, Keys.PageDown, Keys.NumPad4, Keys.Left,
            Keys.NumPad5, (Keys)12, Keys.NumPad6, Keys.Right, Keys.NumPad7, Keys.Home, Keys.NumPad8, Keys.Up, Keys.NumPad9, Keys.PageUp, Keys.Decimal, Keys.Delete,
        };

        internal static void Release() { lock (down) { down.Clear(); unseen.Clear(); released.Clear(); } }

        private static Keys Map(System.Windows.Forms.Keys code)
        {
            // Shift, Control and Alt always come back as the left-hand key, so RightShift,
            // RightControl and RightAlt are never reported, unlike XNA, which tells left and right
            // apart.
            switch (code)
            {
                case System.Windows.Forms.Keys.ShiftKey: return Keys.LeftShift;
                case System.Windows.Forms.Keys.ControlKey: return Keys.LeftControl;
                case System.Windows.Forms.Keys.Menu: return Keys.LeftAlt;
                default: return (Keys)(int)(code & System.Windows.Forms.Keys.KeyCode);
            }
        }
    }

    public struct MouseState
    {
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public int ScrollWheelValue { get; internal set; }
        public ButtonState LeftButton { get; internal set; }
        public ButtonState MiddleButton { get; internal set; }
        public ButtonState RightButton { get; internal set; }
        public ButtonState XButton1 { get; internal set; }
        public ButtonState XButton2 { get; internal set; }
        public static bool operator ==(MouseState a, MouseState b)
        {
            return a.X == b.X && a.Y == b.Y && a.ScrollWheelValue == b.ScrollWheelValue && a.LeftButton == b.LeftButton && a.MiddleButton == b.MiddleButton
                && a.RightButton == b.RightButton && a.XButton1 == b.XButton1 && a.XButton2 == b.XButton2;
        }
        public static bool operator !=(MouseState a, MouseState b) { return !(a == b); }
        public override bool Equals(object o) { return o is MouseState && this == (MouseState)o; }
        public override int GetHashCode() { return X ^ (Y << 16) ^ ScrollWheelValue; }
    }

    public static class Mouse
    {
        private static Control window;
        private static MouseButtons buttons, unseen, released;
        private static int wheel;

        /// <summary>
        /// Read-only here and tied to the attached form, whereas XNA lets callers set the handle.
        /// </summary>
        public static IntPtr WindowHandle { get { return window == null ? IntPtr.Zero : window.Handle; } }

        internal static void Attach(Control form)
        {
            window = form;
            form.MouseDown += (s, e) => { buttons |= e.Button; unseen |= e.Button; released &= ~e.Button; };
            form.MouseUp += (s, e) => { if ((unseen & e.Button) != 0) released |= e.Button; else buttons &= ~e.Button; };
            form.MouseWheel += (s, e) => wheel += e.Delta;
            form.LostFocus += (s, e) => buttons = unseen = released = MouseButtons.None;
        }

        public static MouseState GetState()
        {
            MouseState state = new MouseState();
            if (window == null || window.IsDisposed) return state;
            System.Drawing.Point p = window.PointToClient(Control.MousePosition);
            state.X = p.X;
            state.Y = p.Y;
            state.ScrollWheelValue = wheel;
            state.LeftButton = Button(MouseButtons.Left);
            state.MiddleButton = Button(MouseButtons.Middle);
            state.RightButton = Button(MouseButtons.Right);
            state.XButton1 = Button(MouseButtons.XButton1);
            state.XButton2 = Button(MouseButtons.XButton2);
            // Buttons pressed and released before any poll saw them are reported pressed in this
            // state and only cleared afterwards, the same deferral the keyboard uses.
            buttons &= ~released;
            unseen = released = MouseButtons.None;
            return state;
        }

        private static ButtonState Button(MouseButtons b) { return (buttons & b) != 0 ? ButtonState.Pressed : ButtonState.Released; }

        public static void SetPosition(int x, int y)
        {
            if (window != null && !window.IsDisposed) Cursor.Position = window.PointToScreen(new System.Drawing.Point(x, y));
        }
    }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32, LeftStick = 64, RightStick = 128,
        LeftShoulder = 256, RightShoulder = 512, BigButton = 2048, A = 4096, B = 8192, X = 16384, Y = 32768,
        LeftThumbstickLeft = 2097152, RightTrigger = 4194304, LeftTrigger = 8388608, RightThumbstickUp = 16777216,
        RightThumbstickDown = 33554432, RightThumbstickRight = 67108864, RightThumbstickLeft = 134217728,
        LeftThumbstickUp = 268435456, LeftThumbstickDown = 536870912, LeftThumbstickRight = 1073741824
    }

    public struct GamePadButtons
    {
        public ButtonState A, B, X, Y, Back, Start, LeftShoulder, RightShoulder, LeftStick, RightStick, BigButton;
    }

    public struct GamePadDPad
    {
        public ButtonState Up, Down, Left, Right;
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left, Right;
    }

    public struct GamePadTriggers
    {
        public float Left, Right;
    }

    // No pad is ever connected in the stand-in, so every state is the neutral one.
    public struct GamePadState
    {
        public bool IsConnected { get { return false; } }
        public int PacketNumber { get { return 0; } }
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadDPad DPad { get { return new GamePadDPad(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(); } }
        public bool IsButtonDown(Buttons button) { return false; }
        public bool IsButtonUp(Buttons button) { return true; }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
        /// <summary>
        /// Always false, the result XNA gives when no pad is connected.
        /// </summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { return false; }
    }
}
