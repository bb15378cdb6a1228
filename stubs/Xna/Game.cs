// Stand-in for the XNA Framework 1.0 host (Microsoft.Xna.Framework.Game and its parts), which
// these machines can't have. A plain stand-in: Run() shows the back buffer in a WinForms window
// and drives frames from a timer; Tick() is the one frame step, for the timer and the tests alike.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider) { services[type] = provider; }

        public object GetService(Type type)
        {
            object provider;
            return services.TryGetValue(type, out provider) ? provider : null;
        }
    }

    public class GameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game)
        {
            Visible = true;
        }

        public bool Visible { get; set; }
        public virtual void Draw(GameTime gameTime) { }
    }

    /// <summary>
    /// Components are not initialised when they are added here, so one added after the first Tick
    /// never gets Initialize; XNA initialises such a component when it is added. This stub also has
    /// no UpdateOrder or DrawOrder, so components update and draw in the order they were added.
    /// </summary>
    public class GameComponentCollection : Collection<GameComponent>
    {
    }

    public class GameWindow
    {
        public string Title { get; set; }
    }

    public interface IGraphicsDeviceManager
    {
        void CreateDevice();
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService, IGraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }

        public void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }

        public void ApplyChanges()
        {
            GraphicsDevice.ResetBackBuffer(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }

    public class Game : IDisposable
    {
        private readonly Stopwatch clock = new Stopwatch();
        private TimeSpan totalGameTime;
        private bool initialized;
        private Action present;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Window = new GameWindow();
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromTicks(166667);
        }

        public GameServiceContainer Services { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public GameWindow Window { get; private set; }
        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>
        /// Opens a window titled by Window.Title, sized to the back buffer, and runs frames until
        /// the window is closed. The arrow, letter and function keys held in it reach Keyboard.
        /// </summary>
        public void Run()
        {
            EnsureInitialized();
            GraphicsDevice device = ((IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            using (Form form = new Form())
            using (PictureBox screen = new PictureBox())
            using (Timer timer = new Timer())
            {
                form.Text = Window.Title;
                form.ClientSize = device.BackBuffer.Size;
                form.FormBorderStyle = FormBorderStyle.FixedSingle;
                form.KeyPreview = true;
                form.KeyDown += (sender, e) => Input.Keyboard.Press((Input.Keys)e.KeyCode);
                form.KeyUp += (sender, e) => Input.Keyboard.Release((Input.Keys)e.KeyCode);
                screen.Dock = DockStyle.Fill;
                screen.Image = device.BackBuffer;
                form.Controls.Add(screen);
                present = screen.Invalidate;
                timer.Interval = 1;
                timer.Tick += (sender, e) => Tick();
                timer.Start();
                Application.Run(form);
                timer.Stop();
            }
            UnloadGraphicsContent(true);
        }

        /// <summary>
        /// One frame: Update, then Draw, then present. The first call creates the device and
        /// initialises the game.
        /// </summary>
        public void Tick()
        {
            EnsureInitialized();
            // With a fixed step, each Tick adds exactly TargetElapsedTime to game time and runs
            // one Update, whatever real time has passed. XNA instead waits, or runs extra Updates,
            // to keep game time in step with real time.
            TimeSpan elapsed = IsFixedTimeStep ? TargetElapsedTime : clock.Elapsed;
            clock.Restart();
            totalGameTime += elapsed;
            GameTime gameTime = new GameTime(totalGameTime, elapsed);
            Update(gameTime);
            Draw(gameTime);
            if (present != null)
                present();
        }

        private void EnsureInitialized()
        {
            if (initialized)
                return;
            initialized = true;
            IGraphicsDeviceManager manager = (IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager));
            if (manager != null)
                manager.CreateDevice();
            Initialize();
            clock.Restart();
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components.ToArray())
                component.Initialize();
            LoadGraphicsContent(true);
        }

        protected virtual void LoadGraphicsContent(bool loadAllContent) { }

        protected virtual void UnloadGraphicsContent(bool unloadAllContent) { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.Where(c => c.Enabled).ToArray())
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().Where(c => c.Visible).ToArray())
                component.Draw(gameTime);
        }

        public void Dispose() { }
    }
}

// Game1 imports these two namespaces and uses nothing in them; a namespace exists in an assembly
// only through a type, so each holds an empty one.
namespace Microsoft.Xna.Framework.Audio
{
    static class NamespaceMarker { }
}

namespace Microsoft.Xna.Framework.Storage
{
    static class NamespaceMarker { }
}
