// Stand-in for the game's ServerAutoFinder: the lists of games found on the local network and
// among friends. Finding them needs the game's servers and a platform's friend list, which are
// not rebuilt, so the lists stay empty.
using System.Collections.Generic;
using System.Net;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Steamworks;

namespace Terraria
{
	public static class ServerAutoFinder
	{
		public enum ServerAutoFinderStage { Idle, SettingUp, Searching }

		public class SearchServerResult
		{
			public IPAddress ServerAddress;
			public int ServerPort;
			public string WorldName = "";
			public string HostName = "";
			public int NumberOfPlayers;
			public int MaxPlayers;
			public int WorldXSize;
			public bool Corruption;
			public short GameMode;
			public bool HardMode;
			public bool SkyWorld;
			public ulong SourceSession;
			public int FriendsPlayingCount;
			public CSteamID[] FriendsPlaying = new CSteamID[4];
		}

		public class FriendData
		{
			public string Name = "";
			public Asset<Texture2D> Image = Asset<Texture2D>.Empty;
		}

		public static readonly List<SearchServerResult> Results = new List<SearchServerResult>();
		public static readonly List<SearchServerResult> DisplayFriendResults = new List<SearchServerResult>();
		public static ServerAutoFinderStage Stage;

		public static void StartSearching() => Stage = ServerAutoFinderStage.Searching;

		public static void StopSearching() => Stage = ServerAutoFinderStage.Idle;

		public static void UpdateResults() { }

		public static FriendData GetFriendData(CSteamID id) => new FriendData { Name = id.ToString() };
	}

	[System.Flags]
	public enum ServerMode : byte
	{
		None = 0,
		Lobby = 1,
		FriendsCanJoin = 2,
		FriendsOfFriends = 4
	}
}
