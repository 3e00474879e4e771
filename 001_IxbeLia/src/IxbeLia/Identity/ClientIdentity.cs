using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Net.Pipe;
using Newtonsoft.Json.Linq;
using Terraria;

namespace IxbeLia.Identity
{
	/// <summary>
	/// A number that belongs to the install rather than to a character, kept on disk and
	/// exchanged with other players' clients over the pipe channel.
	/// </summary>
	public static class ClientIdentity
	{
		/// <summary>Our own mod-to-mod channel.</summary>
		public const byte Channel = 0x49;

		/// <summary>
		/// The first byte of every 10-byte message; the next 8 bytes are the sender's id, the last
		/// whether the sender shows as an IxbeLia user (PlayerListPanel.ShareMyInfo).
		/// </summary>
		const byte Hello = 1;
		const byte Reply = 2;
		const byte Announce = 3;
		/// <summary>How often the id is announced again while connected.</summary>
		const double AnnounceTicks = 9000; // 2.5 min of game time

		static ulong _id;
		static bool _hooked;
		static bool _said;
		/// <summary>
		/// In Main.timeForVisualEffects units.
		/// </summary>
		static double _nextAnnounce;
		/// <summary>The id each slot has answered with, since the character may be reassigned.</summary>
		static readonly ulong[] _peers = new ulong[256];

		/// <summary>A player's id, first seen in a slot.</summary>
		public static event Action<int, ulong> PeerSeen;

		/// <summary>This person's id - the one the server and the bestiary know them by.</summary>
		public static ulong Id
		{
			get
			{
				// Zero means not loaded yet; LoadOrCreate never returns zero, so this loads at
				// most once.
				if (_id == 0) _id = LoadOrCreate();
				return _id;
			}
		}

		/// <summary>Raised with the old and the new id when a new one is made.</summary>
		public static event Action<ulong, ulong> Rotated;

		/// <summary>A new random id, told everywhere; <see cref="Rotated"/> carries the old one.</summary>
		public static ulong Rotate()
		{
			// Reading Id first loads or creates the current id, so old is never zero.
			ulong old = Id;
			ulong fresh = NewId();
			Write(fresh);
			_id = fresh;
			_said = false; // the new one is told again
			Rotated?.Invoke(old, fresh);
			return fresh;
		}

		/// <summary>`.isaid` to learn the id, `.isaid new` to move onto a fresh one.</summary>
		public static void IdCommand(CommandContext command)
		{
			string sub = command.Rest.Trim().ToLowerInvariant();
			if (sub == "new" || sub == "rotate" || sub == "reset")
			{
				// Taken before Rotate, while Text still shows the old id.
				string old = Text;
				Rotate();
				ClientChat.Info("Your new IxbeLia ID is:");
				ClientChat.Info(Text);
				ClientChat.Info(L10n.F("The old one ({0}) is gone; your scores moved to the new one.", old));
				return;
			}
			ClientChat.Info("Your IxbeLia ID is:");
			ClientChat.Info(Text);
			ClientChat.Info("The same for all your characters: players with IxbeLia see it, the scores use it and reports include it. .isaid new makes another one.");
		}

		/// <summary>In hex (16 chars).</summary>
		public static string Text { get { return Hex(Id); } }
		public static string Hex(ulong id) { return id.ToString("X16"); }

		/// <summary>The id this client heard said for a player (0: unknown - or they are us).</summary>
		public static ulong Of(int player)
		{
			// The own slot answers from Id, never from the peer table.
			if (player == Main.myPlayer) return Id;
			if (player < 0 || player >= 255) return 0;
			return _peers[player];
		}

		/// <summary>The local slot holding that id right now, -1 if none.</summary>
		public static int PlayerWith(ulong id)
		{
			if (id == 0) return -1;
			// At the menu our id maps to no slot.
			if (id == Id && !Main.gameMenu) return Main.myPlayer;
			for (int i = 0; i < 255; i++)
				if (_peers[i] == id && Main.player[i] != null && Main.player[i].active) return i;
			return -1;
		}

		public static void Update()
		{
			if (!_hooked)
			{
				_hooked = true;
				PipeNet.OnMessage += OnMessage;
			}
			// Outside a multiplayer client session, peers are forgotten and the next session
			// starts with a fresh hello.
			if (Main.gameMenu || Main.netMode != 1 || !PipeNet.Enabled || !PipeNet.Ready)
			{
				if (_said) { _said = false; Array.Clear(_peers, 0, _peers.Length); }
				return;
			}
			// A freed slot loses its id, so whoever takes it next does not inherit it.
			for (int i = 0; i < 255; i++)
				if (_peers[i] != 0 && (Main.player[i] == null || !Main.player[i].active))
				{
					_peers[i] = 0;
					if (Main.player[i] != null) Main.player[i].IxbeLiaKind = 0;
				}
			// Once at the start of a visit, then down the game's own clock once in a while - so
			// identifying someone does not depend on whether they happened to see this.
			double snow = Main.timeForVisualEffects;
			if (!_said)
			{
				_said = true;
				_nextAnnounce = snow + AnnounceTicks;
				PipeNet.Broadcast(Channel, Message(Hello));
			}
			else if (snow > _nextAnnounce)
			{
				_nextAnnounce = snow + AnnounceTicks;
				PipeNet.Broadcast(Channel, Message(Announce));
			}
		}

		static void OnMessage(PipeInbound m)
		{
			// Anything shorter than kind plus id is dropped; bytes past the share flag are ignored.
			if (m.Channel != Channel || m.Data == null || m.Data.Length < 9) return;
			if (m.FromPlayer < 0 || m.FromPlayer >= 255 || m.FromPlayer == Main.myPlayer) return;
			try
			{
				// BitConverter uses machine byte order, as Message does when packing.
				ulong id = BitConverter.ToUInt64(m.Data, 1);
				if (id == 0) return;
				// Compared before overwriting, so a slot's new id counts as unknown.
				bool known = _peers[m.FromPlayer] == id;
				_peers[m.FromPlayer] = id;
				// The sender shows as an IxbeLia user unless its share flag is off.
				Main.player[m.FromPlayer].IxbeLiaKind = m.Data.Length > 9 && m.Data[9] == 0 ? 0 : 1;
				byte kind = m.Data[0];
				// Answer a hello, and an announce from someone not yet known.
				if (kind == Hello || (kind == Announce && !known))
					PipeNet.SendTo(m.FromPlayer, Channel, Message(Reply));
				if (!known) PeerSeen?.Invoke(m.FromPlayer, id);
			}
			catch (Exception ex) { ClientLog.LogException(ex); }
		}

		static byte[] Message(byte kind)
		{
			byte[] data = new byte[10];
			data[0] = kind;
			Buffer.BlockCopy(BitConverter.GetBytes(Id), 0, data, 1, 8);
			data[9] = (byte)(Community.PlayerListPanel.ShareMyInfo ? 1 : 0);
			return data;
		}

		public static string FilePath { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "identity.json"); } }

		/// <summary>
		/// Made once, then kept in the settings folder; deleting the file makes a new identity.
		/// </summary>
		static ulong LoadOrCreate()
		{
			try
			{
				// A file with no usable Id falls through to the text file, then to a new id that
				// overwrites it.
				if (File.Exists(FilePath))
				{
					JObject data = JObject.Parse(File.ReadAllText(FilePath));
					ulong id;
					if (Parse((string) data["Id"], out id)) return id;
				}
				// The older plain text file is moved over.
				string legacy = Path.Combine(ClientSettings.IxbeLiaFolder, "identity.txt");
				ulong migrated;
				if (File.Exists(legacy) && Parse(File.ReadAllText(legacy), out migrated))
				{
					Write(migrated);
					File.Delete(legacy);
					return migrated;
				}
			}
			catch (Exception ex) { ClientLog.LogException(ex); }
			ulong made = NewId();
			Write(made);
			return made;
		}

		static ulong NewId()
		{
			byte[] buffer = new byte[8];
			ulong id;
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
				do
				{
					random.GetBytes(buffer);
					id = BitConverter.ToUInt64(buffer, 0);
				}
				while (id == 0); // 0 is "nobody"
			return id;
		}

		/// <summary>Hex, as it is always written.</summary>
		static bool Parse(string text, out ulong id)
		{
			id = 0;
			// Plain hex digits only: a "0x" prefix, more than 16 digits or zero all fail.
			return text != null
			       && ulong.TryParse(text.Trim(), NumberStyles.HexNumber, null, out id)
			       && id != 0;
		}

		static void Write(ulong id)
		{
			// A failed write is only logged; the id in memory is still used this session.
			try
			{
				Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
				File.WriteAllText(FilePath, new JObject {["Id"] = Hex(id)}.ToString());
			}
			catch (Exception ex) { ClientLog.LogException(ex); }
		}
	}
}
