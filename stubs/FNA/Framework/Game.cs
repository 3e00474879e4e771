// Stand-in for FNA's Game: Run is a headless frame loop, 60 updates a second, each followed by a
// draw, until Exit is called. There is no window and no renderer.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	public class GameTime
	{
		public GameTime() { }
		public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime) { TotalGameTime = totalGameTime; ElapsedGameTime = elapsedGameTime; }
		public TimeSpan TotalGameTime { get; set; }
		public TimeSpan ElapsedGameTime { get; set; }
		public bool IsRunningSlowly { get; set; }
	}

	public class GameWindow
	{
		public string Title { get; set; } = "";
		public bool AllowUserResizing { get; set; }
		public bool IsBorderlessEXT { get; set; }
		public IntPtr Handle => IntPtr.Zero;
		public Rectangle ClientBounds { get; set; } = new Rectangle(0, 0, 1920, 1080);
		public event EventHandler<EventArgs> ClientSizeChanged;
		internal void OnClientSizeChanged() => ClientSizeChanged?.Invoke(this, EventArgs.Empty);
	}

	public class GameServiceContainer : IServiceProvider
	{
		private readonly System.Collections.Generic.Dictionary<Type, object> services = new System.Collections.Generic.Dictionary<Type, object>();
		public void AddService(Type type, object provider) => services.Add(type, provider);
		public object GetService(Type type) => services.TryGetValue(type, out object provider) ? provider : null;
	}

	public class GraphicsDeviceManager
	{
		private readonly Game game;

		public GraphicsDeviceManager(Game game)
		{
			this.game = game;
			game.graphicsDeviceManager = this;
		}

		public GraphicsDevice GraphicsDevice => game.GraphicsDevice;
		public int PreferredBackBufferWidth { get; set; } = 1920;
		public int PreferredBackBufferHeight { get; set; } = 1080;
		public bool IsFullScreen { get; set; }
		public bool SynchronizeWithVerticalRetrace { get; set; }
		public void ApplyChanges()
		{
			GraphicsDevice.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
			GraphicsDevice.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
			GraphicsDevice.Viewport = new Viewport(0, 0, PreferredBackBufferWidth, PreferredBackBufferHeight);
			game.Window.ClientBounds = new Rectangle(0, 0, PreferredBackBufferWidth, PreferredBackBufferHeight);
			game.Window.OnClientSizeChanged();
		}
		public void ToggleFullScreen() => IsFullScreen = !IsFullScreen;
	}

	public class Game : IDisposable
	{
		internal GraphicsDeviceManager graphicsDeviceManager;
		private GraphicsDevice graphicsDevice;
		private bool exitRequested;

		public GraphicsDevice GraphicsDevice => graphicsDevice ?? (graphicsDevice = new GraphicsDevice());
		public GameWindow Window { get; } = new GameWindow();
		public GameServiceContainer Services { get; } = new GameServiceContainer();
		public bool IsActive { get; set; } = true;
		public bool IsMouseVisible { get; set; }
		public bool IsFixedTimeStep { get; set; } = true;
		public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);
		public event EventHandler<EventArgs> Exiting;

		protected virtual void Initialize() { }
		protected virtual void LoadContent() { }
		protected virtual void UnloadContent() { }
		protected virtual void Update(GameTime gameTime) { }
		protected virtual void Draw(GameTime gameTime) { }
		protected virtual void OnExiting(object sender, EventArgs args) => Exiting?.Invoke(sender, args);

		public void Exit() => exitRequested = true;

		/// <summary>The headless loop: update and draw at TargetElapsedTime until Exit.</summary>
		public void Run()
		{
			Initialize();
			// Run calls LoadContent itself because Initialize here is empty; in FNA the base
			// Initialize is what calls it.
			LoadContent();
			var clock = Stopwatch.StartNew();
			TimeSpan total = TimeSpan.Zero;
			while (!exitRequested)
			{
				// Each frame gets TargetElapsedTime as its elapsed time whatever IsFixedTimeStep
				// says, and total time grows by that step, not by the clock.
				var time = new GameTime(total, TargetElapsedTime);
				Update(time);
				if (exitRequested) break;
				Draw(time);
				DrawTrace.EndFrame();
				total += TargetElapsedTime;
				TimeSpan ahead = total - clock.Elapsed;
				// A loop that is behind the clock skips the sleep but runs no catch-up updates,
				// unlike FNA's fixed step.
				if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
			}
			OnExiting(this, EventArgs.Empty);
			UnloadContent();
		}

		public void Dispose() { }
	}
}
