// Stand-in for the game's Main: the frame of the headless game. It reads the input the driver
// feeds, handles the chat line, keeps the menu/world state, and calls the client's hooks
// (Main.Hooks.cs) at the places where the shipped game was patched. It draws no world.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria.GameInput;
using Terraria.IO;

namespace Terraria
{
	public partial class Main : Game
	{
		public static Main instance;
		public static string SavePath;
		public static SpriteBatch spriteBatch;
		public static GraphicsDeviceManager graphics;

		public static int screenWidth = 1920;
		public static int screenHeight = 1080;
		public static bool gameMenu = true;
		public static int menuMode;
		public static int netMode;
		public static bool dedServ;
		public static bool hasFocus = true;
		public static uint GameUpdateCount;

		public static KeyboardState keyState;
		public static KeyboardState oldKeyState;
		public static int mouseX;
		public static int mouseY;
		public static bool mouseLeft;
		public static bool mouseLeftRelease;
		public static bool mouseRight;
		public static bool mouseRightRelease;

		public static bool drawingPlayerChat;
		public static string chatText = "";
		public static bool chatRelease = true;
		public static bool inputTextEnter;

		public static int myPlayer;
		public static Player[] player = new Player[256];
		public static Player LocalPlayer => player[myPlayer];

		public static int maxTilesX;
		public static int maxTilesY;
		public static Tile[,] tile;
		public static double worldSurface;
		public static double rockLayer;
		public static int spawnTileX;
		public static int spawnTileY;
		public static string worldName = "";

		public static Preferences Configuration;
		public static GameTime gameTimeCache = new GameTime();
		public static event Action<GameTime> OnPostDraw;
		private static readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();

		public static readonly List<string> MenuItems = new List<string> { "Single Player", "Multiplayer", "Achievements", "Workshop", "Settings", "Credits", "Exit" };

		public Main()
		{
			instance = this;
			graphics = new GraphicsDeviceManager(this);
			for (int i = 0; i < player.Length; i++)
				player[i] = new Player { whoAmI = i };
			for (int i = 0; i < npc.Length; i++)
				npc[i] = new NPC { whoAmI = i };
			for (int i = 0; i < projectile.Length; i++)
				projectile[i] = new Projectile { whoAmI = i };
			for (int i = 0; i < item.Length; i++)
				item[i] = new WorldItem();
			for (int i = 0; i < dust.Length; i++)
				dust[i] = new Dust();
			for (int i = 0; i < gore.Length; i++)
				gore[i] = new Gore();
		}

		protected override void Initialize()
		{
			base.Initialize();
			LoadSettings();
			LoadRecent();
			PlayerInput.Load();
			TextInputEXT.TextInput += OnCharacterTyped;
			OnClientStart();
			if (Program.LaunchParameters.TryGetValue("-connect", out string server))
				ConnectAtStart(server);
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			LoadContentSources();
			ID.ContentSamples.Initialize();
			// The default player plays from its own file once one was saved.
			string playerFile = GetPlayerPathFromName("Player", false);
			if (File.Exists(playerFile))
				player[myPlayer] = (ActivePlayerFileData = Player.LoadPlayer(playerFile, false)).Player;
			_isAsyncLoadComplete = true;
		}

		/// <summary>Closing the game in a world leaves the world first, as Save & Exit does.</summary>
		protected override void OnExiting(object sender, EventArgs args)
		{
			if (!gameMenu)
				WorldGen.SaveAndQuit();
			base.OnExiting(sender, args);
		}

		/// <summary>The settings the game owns, kept in config.json under the save path.</summary>
		public static void SaveSettings()
		{
			Configuration.Put("MusicVolume", musicVolume);
			Configuration.Put("SoundVolume", soundVolume);
			Configuration.Put("AmbientVolume", ambientVolume);
			Configuration.Put("HidePassword", HidePassword);
			Configuration.Save();
		}

		public static void LoadSettings()
		{
			Configuration = new Preferences(Path.Combine(SavePath, "config.json"));
			if (!Configuration.Load())
				return;
			musicVolume = Configuration.Get("MusicVolume", musicVolume);
			soundVolume = Configuration.Get("SoundVolume", soundVolume);
			ambientVolume = Configuration.Get("AmbientVolume", ambientVolume);
			HidePassword = Configuration.Get("HidePassword", HidePassword);
		}

		/// <summary>Runs the action on the game's thread at the start of the next update.</summary>
		public static void QueueMainThreadAction(Action action) => mainThreadActions.Enqueue(action);

		public static Task RunOnMainThread(Action action)
		{
			var done = new TaskCompletionSource<object>();
			QueueMainThreadAction(() =>
			{
				try
				{
					action();
					done.SetResult(null);
				}
				catch (Exception e)
				{
					done.SetException(e);
				}
			});
			return done.Task;
		}

		protected override void Update(GameTime gameTime)
		{
			gameTimeCache = gameTime;
			while (mainThreadActions.TryDequeue(out Action action))
				action();
			HeadlessDriver.Tick(this);
			PlayerInput.UpdateInput();
			oldKeyState = keyState;
			keyState = Keyboard.GetState();
			MouseState mouse = Mouse.GetState();
			mouseX = mouse.X;
			mouseY = mouse.Y;
			mouseLeftRelease = !mouseLeft;
			mouseLeft = mouse.LeftButton == ButtonState.Pressed;
			mouseRightRelease = !mouseRight;
			mouseRight = mouse.RightButton == ButtonState.Pressed;
			// Each frame starts with the mouse over no interface; what the frame draws over marks it again.
			if (player[myPlayer] != null)
				player[myPlayer].mouseInterface = false;
			DoUpdate_HandleChat();
			UpdateInventoryKey();
			if (gameMenu && menuMode == 0 && mouseLeft && mouseLeftRelease)
				ClickMenuItem();
			if (gameMenu && menuMode == 888)
				MenuUI.Update(gameTime);
			if (!gameMenu && netMode == 1 && !inFancyUI && mouseLeft && mouseLeftRelease && InviteButton.Contains(mouseX, mouseY))
				OpenInviteMenu();
			if (!gameMenu && inFancyUI)
				InGameUI.Update(gameTime);
			if (netMode == 1)
			{
				Netplay.Connection.TimeOutTimer++;
				if (NetMessage.buffer[256].checkBytes)
					NetMessage.CheckBytes();
			}
			if (!gameMenu)
				DoUpdateInWorld();
			OnClientUpdate();
			DoUpdate_TypeChat();
			UpdateAudio();
			GameUpdateCount++;
			timeForVisualEffects += 1.0;
			GlobalTimeWrappedHourly = (float)(gameTime.TotalGameTime.TotalSeconds % 3600.0);
		}

		/// <summary>Enter opens the chat, unless a text field kept it (chatRelease) since Enter was last up.</summary>
		private static void DoUpdate_HandleChat()
		{
			bool enter = keyState.IsKeyDown(Keys.Enter) && !oldKeyState.IsKeyDown(Keys.Enter);
			inputTextEnter = false;
			chatRelease |= !keyState.IsKeyDown(Keys.Enter);
			if (enter && chatRelease && !drawingPlayerChat)
			{
				OpenPlayerChat();
				clrInput();
			}
		}

		/// <summary>The open chat takes the characters typed that the client's update left, and Enter
		/// typed (by the chat or the client's chat box) submits the line.</summary>
		private static void DoUpdate_TypeChat()
		{
			if (!drawingPlayerChat)
				return;
			if (keyCount > 0)
				chatText = GetInputText(chatText);
			if (!inputTextEnter)
				return;
			string text = chatText;
			ClosePlayerChat();
			bool handled = false;
			OnChatSubmit(text, ref handled);
			if (!handled && text.Trim().Length > 0)
				SendChatFromClient(text);
		}

		/// <summary>What the game does with a chat line that nobody took: alone it is shown with the
		/// player's name; on a server it is sent as the player's chat message.</summary>
		public static void SendChatFromClient(string text)
		{
			OnChatSent(text);
			if (netMode == 0)
				NewText("<" + LocalPlayer.name + "> " + text);
			else if (netMode == 1)
				NetMessage.SendChatMessageFromClient(text);
		}

		/// <summary>A chat line the game sends (after the client's own handling).</summary>
		static partial void OnChatSent(string text);

		/// <summary>The world the server sent has been entered.</summary>
		internal static void EnteredWorld() => OnEnterWorld();

		/// <summary>In a server's world, the button that opens the invite page.</summary>
		private static Rectangle InviteButton => new Rectangle(screenWidth - 120, 8, 84, 30);

		/// <summary>-connect ip [-port n] [-password p]: joins that server right away.</summary>
		private static void ConnectAtStart(string server)
		{
			Program.LaunchParameters.TryGetValue("-port", out string port);
			Program.LaunchParameters.TryGetValue("-password", out string password);
			Netplay.ListenPort = int.TryParse(port, out int number) ? number : 7777;
			Netplay.ServerPassword = password ?? "";
			getIP = server;
			Netplay.SetRemoteIPAsync(server);
		}

		/// <summary>A click on the title menu: Single Player opens the world list, Multiplayer the multiplayer lobby.</summary>
		private static void ClickMenuItem()
		{
			foreach (string item in new[] { "Single Player", "Multiplayer" })
			{
				int index = MenuItems.IndexOf(item);
				var box = new Rectangle(screenWidth / 2 - MenuItems[index].Length * 7, 220 + index * 50, MenuItems[index].Length * 14, 40);
				if (!box.Contains(mouseX, mouseY))
					continue;
				menuMultiplayer = item == "Multiplayer";
				if (menuMultiplayer)
					OpenMPLobbyUI();
				else
					GoToWorldSelect();
			}
		}

		public static void OpenPlayerChat()
		{
			drawingPlayerChat = true;
			chatText = "";
		}

		public static void ClosePlayerChat()
		{
			drawingPlayerChat = false;
			chatText = "";
		}

		/// <summary>Chat text shown to the player goes into the chat list and is printed to standard output.</summary>
		public static void NewText(string newText, byte R = 255, byte G = 255, byte B = 255)
		{
			chatMonitor.NewText(newText, R, G, B);
			Console.WriteLine(newText);
		}

		public static void NewText(object o, Color? color = null)
		{
			Color c = color ?? Color.White;
			NewText(o?.ToString() ?? "", c.R, c.G, c.B);
		}

		protected override void Draw(GameTime gameTime)
		{
			OnBeforeGameDraw();
			spriteBatch.Begin();
			if (gameMenu)
			{
				if (menuMode == 0)
					for (int i = 0; i < MenuItems.Count; i++)
						DrawTrace.Text(MenuItems[i], new Vector2(screenWidth / 2 - MenuItems[i].Length * 7, 220 + i * 50));
				if (menuMode == 888)
					MenuUI.Draw(spriteBatch, gameTime);
				if (menuMode == 14)
					DrawTrace.Text(statusText, new Vector2(screenWidth / 2 - statusText.Length * 7, 300));
				OnClientDrawMenu();
			}
			else
			{
				DrawNPCs();
				OnBeginDrawInventory();
				DrawInventory();
				OnEndDrawInventory();
				if (netMode == 1 && !inFancyUI)
					DrawTrace.Text("Invite", new Vector2(InviteButton.X, InviteButton.Y));
				if (inFancyUI)
					InGameUI.Draw(spriteBatch, gameTime);
				(chatMonitor as GameContent.UI.Chat.RemadeChatMonitor)?.DrawChat(drawingPlayerChat);
				OnClientDrawInGame();
				DrawMouseOver();
			}
			if (drawingPlayerChat)
				DrawTrace.Text(chatText + "|", new Vector2(88, screenHeight - 36));
			OnDrawCursor();
			spriteBatch.End();
			OnPostDraw?.Invoke(gameTime);
		}

		/// <summary>Stand-in only: enters a small blank single-player world with the default player.</summary>
		public static void EnterBlankWorld()
		{
			maxTilesX = 400;
			maxTilesY = 300;
			worldSurface = 100;
			rockLayer = 150;
			worldName = "Blank World";
			rightWorld = maxTilesX * 16f;
			bottomWorld = maxTilesY * 16f;
			maxSectionsX = maxTilesX / 200;
			maxSectionsY = maxTilesY / 150;
			sectionManager = new WorldSections(maxSectionsX, maxSectionsY);
			for (int x = 0; x < maxSectionsX; x++)
				for (int y = 0; y < maxSectionsY; y++)
					sectionManager.SetSectionLoaded(x, y);
			ActiveWorldFileData = new WorldFileData(GetWorldPathFromName(worldName, false), false) { Name = worldName, WorldSizeX = maxTilesX, WorldSizeY = maxTilesY };
			tile = new Tile[maxTilesX, maxTilesY];
			for (int x = 0; x < maxTilesX; x++)
				for (int y = 0; y < maxTilesY; y++)
					tile[x, y] = new Tile();
			spawnTileX = maxTilesX / 2;
			spawnTileY = (int)worldSurface;
			netMode = 0;
			myPlayer = 0;
			Player me = player[myPlayer];
			me.active = true;
			if (string.IsNullOrEmpty(me.name))
				me.name = "Player";
			me.position = new Vector2(spawnTileX * 16, spawnTileY * 16 - me.height);
			if (ActivePlayerFileData.Player != me)
				ActivePlayerFileData = new PlayerFileData(GetPlayerPathFromName(me.name, false), false) { Name = me.name, Player = me };
			gameMenu = false;
			menuMode = 0;
			OnEnterWorld();
		}
	}
}
