// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Game and friends): hosts the game in a WinForms Form.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public TimeSpan TotalGameTime { get; set; }
        public TimeSpan ElapsedGameTime { get; set; }
        public bool IsRunningSlowly { get; set; }
        public GameTime() { }
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime) : this(totalGameTime, elapsedGameTime, false) { }
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            TotalGameTime = totalGameTime; ElapsedGameTime = elapsedGameTime; IsRunningSlowly = isRunningSlowly;
        }
    }

    internal class GameForm : Form
    {
        internal GraphicsDevice Device;
        public GameForm()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
            KeyPreview = true;
            StartPosition = FormStartPosition.CenterScreen;
        }
        protected override bool IsInputKey(System.Windows.Forms.Keys keyData) { return true; }
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData) { return false; }
        protected override void OnPaint(PaintEventArgs e) { if (Device != null) Device.Blit(e.Graphics, ClientSize); }
    }

    public class GameWindow
    {
        internal readonly GameForm Form;
        private bool allowUserResizing, fullScreen;
        internal GameWindow(GameForm form) { Form = form; SetBorder(false); }
        internal void SetBorder(bool fullScreen)
        {
            this.fullScreen = fullScreen;
            Form.FormBorderStyle = fullScreen ? FormBorderStyle.None : (allowUserResizing ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle);
        }
        public IntPtr Handle { get { return Form.Handle; } }
        public string Title { get { return Form.Text; } set { Form.Text = value; } }
        public bool AllowUserResizing
        {
            get { return allowUserResizing; }
            set { allowUserResizing = value; SetBorder(fullScreen); }
        }
        public Rectangle ClientBounds
        {
            get { var r = Form.RectangleToScreen(Form.ClientRectangle); return new Rectangle(r.X, r.Y, r.Width, r.Height); }
        }
        public event EventHandler<EventArgs> ClientSizeChanged;
        internal void OnClientSizeChanged() { if (ClientSizeChanged != null) ClientSizeChanged(this, EventArgs.Empty); }
    }

    public class Game : IDisposable
    {
        private readonly GameForm form = new GameForm();
        private bool exitRequested, isMouseVisible, cursorShown = true, active = true;
        internal GraphicsDeviceManager graphicsDeviceManager;
        internal bool resizing;

        public GameWindow Window { get; private set; }
        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; } }
        public bool IsFixedTimeStep { get; set; } = true;
        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);
        public bool IsActive { get { return active && form.Visible && form.WindowState != FormWindowState.Minimized; } }
        public bool IsMouseVisible
        {
            get { return isMouseVisible; }
            set { isMouseVisible = value; ApplyCursor(); }
        }

        private void ApplyCursor()
        {
            if (!form.Visible || cursorShown == isMouseVisible) return;
            cursorShown = isMouseVisible;
            if (cursorShown) Cursor.Show(); else Cursor.Hide();
        }

        public Game()
        {
            Window = new GameWindow(form);
            Content = new ContentManager(this);
            form.ClientSize = new System.Drawing.Size(800, 480);
            form.CreateControl();
            form.Activated += (s, e) => active = true;
            form.Deactivate += (s, e) => { active = false; Keyboard.Release(); };
            form.FormClosing += (s, e) => exitRequested = true;
            form.ClientSizeChanged += OnFormClientSizeChanged;
            Keyboard.Attach(form);
            Mouse.Attach(form);
        }

        private void OnFormClientSizeChanged(object sender, EventArgs e)
        {
            // A user resize gives the back buffer the new client size, then the game's handlers run.
            if (resizing || !form.Visible || form.WindowState == FormWindowState.Minimized || graphicsDeviceManager == null) return;
            var size = form.ClientSize;
            if (size.Width <= 0 || size.Height <= 0) return;
            graphicsDeviceManager.Resized(size.Width, size.Height);
            Window.OnClientSizeChanged();
        }

        public void Run()
        {
            if (graphicsDeviceManager != null) graphicsDeviceManager.CreateDevice();
            Initialize();
            TimeSpan total = TimeSpan.Zero, accumulated = TimeSpan.Zero, last = TimeSpan.Zero;
            Stopwatch clock = Stopwatch.StartNew();
            Update(new GameTime(total, TimeSpan.Zero));
            form.Device = GraphicsDevice;
            form.Show();
            ApplyCursor();
            while (!exitRequested && !form.IsDisposed)
            {
                Application.DoEvents();
                if (exitRequested) break;
                TimeSpan now = clock.Elapsed, elapsed = now - last;
                last = now;
                if (!IsFixedTimeStep)
                {
                    total += elapsed;
                    Update(new GameTime(total, elapsed));
                    DrawFrame(new GameTime(total, elapsed));
                    continue;
                }
                accumulated += elapsed;
                if (accumulated < TargetElapsedTime)
                {
                    Thread.Sleep((int)(TargetElapsedTime - accumulated).TotalMilliseconds);
                    continue;
                }
                bool slow = accumulated.Ticks >= TargetElapsedTime.Ticks * 2;
                for (int steps = 0; accumulated >= TargetElapsedTime && steps < 5 && !exitRequested; steps++)
                {
                    total += TargetElapsedTime;
                    accumulated -= TargetElapsedTime;
                    Update(new GameTime(total, TargetElapsedTime, slow));
                }
                if (accumulated >= TargetElapsedTime) accumulated = TimeSpan.Zero; // too far behind: the rest is dropped, as in XNA
                DrawFrame(new GameTime(total, TargetElapsedTime, slow));
            }
            UnloadContent();
            if (!form.IsDisposed) form.Close();
        }

        private void DrawFrame(GameTime gameTime)
        {
            if (exitRequested || GraphicsDevice == null) return;
            Draw(gameTime);
            GraphicsDevice.Present(form);
        }

        public void Exit() { exitRequested = true; }

        protected virtual void Initialize() { LoadContent(); }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            if (Content != null) Content.Unload();
            if (GraphicsDevice != null) GraphicsDevice.Dispose();
            if (!form.IsDisposed) form.Dispose();
        }
    }

    public class GraphicsDeviceManager : IDisposable
    {
        private readonly Game game;
        public GraphicsDevice GraphicsDevice { get; private set; }
        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 480;
        public bool IsFullScreen { get; set; }
        /// <summary>
        /// Only stored: frames are never synchronised with the display refresh here, unlike XNA
        /// when this is true.
        /// </summary>
        public bool SynchronizeWithVerticalRetrace { get; set; } = true;

        public GraphicsDeviceManager(Game game)
        {
            if (game == null) throw new ArgumentNullException("game");
            this.game = game;
            game.graphicsDeviceManager = this;
        }

        private int appliedWidth, appliedHeight;
        private bool appliedFullScreen;

        internal void CreateDevice() { if (GraphicsDevice == null) ApplyChanges(); }

        internal void Resized(int width, int height)
        {
            PreferredBackBufferWidth = appliedWidth = width;
            PreferredBackBufferHeight = appliedHeight = height;
            if (GraphicsDevice != null) GraphicsDevice.Reset(width, height);
        }

        public void ApplyChanges()
        {
            // As in XNA, applying unchanged settings does nothing (the game calls this once per drawn tile).
            if (GraphicsDevice != null && appliedWidth == PreferredBackBufferWidth && appliedHeight == PreferredBackBufferHeight && appliedFullScreen == IsFullScreen) return;
            appliedWidth = PreferredBackBufferWidth;
            appliedHeight = PreferredBackBufferHeight;
            appliedFullScreen = IsFullScreen;
            Form form = game.Window.Form;
            game.resizing = true;
            try
            {
                game.Window.SetBorder(IsFullScreen);
                // Full screen is a borderless window that covers the primary screen, with no
                // display-mode change as XNA makes.
                if (IsFullScreen) form.Bounds = Screen.PrimaryScreen.Bounds;
                else form.ClientSize = new System.Drawing.Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
            }
            finally { game.resizing = false; }
            if (GraphicsDevice == null) GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
            else GraphicsDevice.Reset(PreferredBackBufferWidth, PreferredBackBufferHeight);
            GraphicsDevice.PresentationParameters.IsFullScreen = IsFullScreen;
            GraphicsDevice.PresentationParameters.DeviceWindowHandle = form.Handle;
        }

        public void ToggleFullScreen() { IsFullScreen = !IsFullScreen; ApplyChanges(); }

        public void Dispose() { if (GraphicsDevice != null) GraphicsDevice.Dispose(); }
    }
}
