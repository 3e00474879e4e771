// Stand-in for the game's Main: the menu's state. The multiplayer lobby's fields and the
// recent-server list (kept in servers.json under the save path), the player and world lists read
// from the save path, Host & Play (on the game server stand-in), and the keyboard text input.
// Opening the multiplayer menu's pages (and the in-game invite page) is a hook the client
// implements, since those pages are the client's copies.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria.IO;

namespace Terraria
{
	public partial class Main
	{
		/// <summary>One entry of the recent-server list.</summary>
		public class RecentServerInfo
		{
			public string World = "";
			public string IP = "";
			public int Port = 7777;
			public string Password = "";
			public int SizeX;
			public bool Crimson;
			public short GameMode;
			public bool HardMode;
			public bool Favorite;
			public bool SkyWorldSeed;
		}

		public enum WorldPreparationState { AwaitingData, ProcessingData, Ready }

		public static RecentServerInfo[] RecentServer = Enumerable.Range(0, 10).Select(i => new RecentServerInfo()).ToArray();
		public static string getIP = "";
		public static string getPort = "7777";
		public static bool autoPass;
		public static bool LocalModeServer;
		public static bool ServerHasRemoteIP;
		public static bool ServerHasPassword;
		public static IPAddress ServerRemoteIP = IPAddress.Any;
		public static int ServerRemotePort = 7777;
		public static bool HidePassword;
		public static ServerMode MenuServerMode = ServerMode.Lobby | ServerMode.FriendsCanJoin;
		public static bool menuMultiplayer;
		public static string newWorldName = "";
		public static string statusText = "";
		public static Action _pendingCharacterSelect;
		public static string clientUUID = Guid.NewGuid().ToString();
		public static bool _isAsyncLoadComplete;
		public static WorldPreparationState preparationState = WorldPreparationState.Ready;

		public static List<PlayerFileData> PlayerList = new List<PlayerFileData>();
		public static List<WorldFileData> WorldList = new List<WorldFileData>();
		public static PlayerFileData ActivePlayerFileData = new PlayerFileData();
		public static WorldFileData ActiveWorldFileData;
		public static string PlayerPath => Path.Combine(SavePath, "Players");
		public static string WorldPath => Path.Combine(SavePath, "Worlds");

		public static int keyCount;
		public static int[] keyInt = new int[10];
		public static string[] keyString = new string[10];
		public static KeyboardState inputText;
		public static KeyboardState oldInputText;
		public static bool inputTextEscape;
		public static bool imeCompositionActive;
		public static object CurrentInputTextTakerOverride;

		/// <summary>The client opens the menu page named by <paramref name="page"/> (Lobby, LobbyJoin,
		/// Connect, WorldSelect, HostOptions, Invite, or Edit with the lobby entry to edit).</summary>
		static partial void OnOpenMenuPage(string page, object entry);

		public static void OpenMPLobbyUI()
		{
			menuMode = 888;
			OnOpenMenuPage("Lobby", null);
		}

		public static void OpenMPLobbyUI_SetJoinPage()
		{
			menuMode = 888;
			OnOpenMenuPage("LobbyJoin", null);
		}

		public static void OpenMPConnect()
		{
			menuMode = 888;
			OnOpenMenuPage("Connect", null);
		}

		public static void EditMPConnect(object entry)
		{
			menuMode = 888;
			OnOpenMenuPage("Edit", entry);
		}

		public static void GoToWorldSelect()
		{
			menuMode = 888;
			OnOpenMenuPage("WorldSelect", null);
		}

		/// <summary>The host options of the world just chosen in the multiplayer menu.</summary>
		public static void OpenHostOptions()
		{
			menuMode = 888;
			OnOpenMenuPage("HostOptions", null);
		}

		/// <summary>The in-game invite page.</summary>
		public static void OpenInviteMenu() => OnOpenMenuPage("Invite", null);

		/// <summary>The server Host and Play started; it ends with the game (or with the next Host and Play).</summary>
		private static Process hostedServer;

		/// <summary>Host and Play: starts the server program (the game server stand-in: GameServer.exe beside the
		/// game, else the repository's build of it) with the chosen world, password and port, and joins it once
		/// it listens.</summary>
		public static void HostAndPlay()
		{
			string here = AppDomain.CurrentDomain.BaseDirectory;
			string exe = Path.Combine(here, "GameServer.exe");
			if (!File.Exists(exe))
				exe = Path.GetFullPath(Path.Combine(here, "..", "..", "..", "..", "stubs", "GameServer", "bin", "Debug", "net48", "GameServer.exe"));
			string arguments = "-port " + Netplay.ListenPort + " -world \"" + ActiveWorldFileData.Name + "\" -password \"" + Netplay.ServerPassword + "\"";
			if (hostedServer == null)
				instance.Exiting += (sender, args) => { if (!hostedServer.HasExited) hostedServer.Kill(); };
			else if (!hostedServer.HasExited)
			{
				hostedServer.Kill();
				hostedServer.WaitForExit();
			}
			Process server = hostedServer = Process.Start(new ProcessStartInfo(Program.IsMono ? "mono" : exe, (Program.IsMono ? "\"" + exe + "\" " : "") + arguments)
				{ UseShellExecute = false, RedirectStandardOutput = true });
			menuMode = 14;
			statusText = "Starting server...";
			// The server says one line once it listens, or ends without a word.
			new Thread(() =>
			{
				bool listening = server.StandardOutput.ReadLine() != null;
				QueueMainThreadAction(() =>
				{
					if (!listening)
						statusText = "The server did not start.";
					else
					{
						getIP = "127.0.0.1";
						Netplay.SetRemoteIPAsync(getIP);
					}
				});
			}) { IsBackground = true, Name = "Host & Play" }.Start();
		}

		public static void ClearPendingPlayerSelectCallbacks() => _pendingCharacterSelect = null;

		public static bool IsGoodPortAddress(string port) => ushort.TryParse(port, out ushort value) && value > 0;

		public static bool TrySetPreparationState(WorldPreparationState state)
		{
			preparationState = state;
			return true;
		}

		/// <summary>Removes an entry of the recent-server list; the later ones move up.</summary>
		public static void DeleteMPConnect(int index)
		{
			if (index < 0 || index >= RecentServer.Length)
				return;
			for (int i = index; i < RecentServer.Length - 1; i++)
				RecentServer[i] = RecentServer[i + 1];
			RecentServer[RecentServer.Length - 1] = new RecentServerInfo();
			SaveRecent();
		}

		private static string RecentPath => Path.Combine(SavePath, "servers.json");

		public static void SaveRecent()
		{
			var file = new Preferences(RecentPath);
			file.Put("RecentServer", RecentServer);
			file.Save();
		}

		public static void LoadRecent()
		{
			var file = new Preferences(RecentPath);
			if (!file.Load())
				return;
			RecentServerInfo[] saved = file.Get<RecentServerInfo[]>("RecentServer", null);
			for (int i = 0; saved != null && i < saved.Length && i < RecentServer.Length; i++)
				RecentServer[i] = saved[i] ?? new RecentServerInfo();
		}

		public static void LoadPlayers()
		{
			Directory.CreateDirectory(PlayerPath);
			PlayerList = Directory.GetFiles(PlayerPath, "*.plr").Select(path => Player.GetFileData(path, false))
				.Where(data => data != null).OrderBy(data => data.Name).ToList();
		}

		public static void LoadWorlds()
		{
			Directory.CreateDirectory(WorldPath);
			WorldList = Directory.GetFiles(WorldPath, "*.wld").Select(path => WorldFile.GetAllMetadata(path, false))
				.Where(data => data != null).OrderBy(data => data.Name).ToList();
		}

		public static string GetPlayerPathFromName(string playerName, bool cloudSave) => Path.Combine(PlayerPath, CleanFileName(playerName) + ".plr");

		public static string GetWorldPathFromName(string worldName, bool cloudSave) => Path.Combine(WorldPath, CleanFileName(worldName) + ".wld");

		private static string CleanFileName(string name)
		{
			string clean = new string((name ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
			return clean.Length > 0 ? clean : "_";
		}

		/// <summary>The window's text input: each character typed waits in keyInt/keyString until a
		/// text field takes it; past ten waiting, characters are dropped.</summary>
		private static void OnCharacterTyped(char character)
		{
			if (keyCount >= keyInt.Length)
				return;
			keyInt[keyCount] = character;
			keyString[keyCount] = character.ToString();
			keyCount++;
		}

		/// <summary>The text field's text after the characters typed since the last take: Back takes a
		/// character off, Enter sets inputTextEnter, the others are added.</summary>
		public static string GetInputText(string oldString, bool allowMultiLine = false)
		{
			string text = oldString ?? "";
			inputTextEnter = false;
			for (int i = 0; i < keyCount; i++)
			{
				if (keyInt[i] == 13)
					inputTextEnter = true;
				else if (keyInt[i] == 8 && text.Length > 0)
					text = text.Substring(0, text.Length - 1);
				else if (keyInt[i] >= 32 && keyInt[i] != 127)
					text += keyString[i];
			}
			keyCount = 0;
			return text;
		}

		public static void clrInput() => keyCount = 0;

		public void HandleIME() { }

		public void SetIMEPanelAnchor(Vector2 position, float yOffset) { }
	}
}
