using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Net.Pipe;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.Drawing;
using Terraria.ID;

namespace IxbeLia.Rendering
{
	public static class LucyChorus
	{
		public static readonly Color LucyColor = new Color(184, 96, 98) * 1.15f;

		[Setting("LucyRate")] public static int Rate = 4;
		[Setting("LucyLinesMode", Min = 0, Max = 2)] public static int Lines;       // 0 Lucy's, 1 yours, 2 a mix of both
		[Setting("LucyOthersSeeLucy")] public static bool OthersSeeLucy = true;
		[Setting("LucyCustomLines")] public static string Custom = "Hey! Chop some trees!\nWe make a good team!\nChop chop chop. Heh.";
		[Setting("LucyKind", Min = 0, Max = 7)] public static int Kind;               // which of Lucy's lines: 0 any, 1 idle ... 7 a cactus
		public static int Target = -1;                                                // -1 you, -2 the mouse, -3 everyone, else a player's index

		public static readonly string[] LineModes = { "Lucy's lines", "Your lines", "Both, mixed" };
		public static readonly string[] Kinds = { "Any", "Idle", "Storage", "Thrown away", "Picked up", "Chopped a tree", "Gem tree", "Cactus" };
		public static readonly string[] Targets = { "You", "The mouse", "Everyone" };

		public static bool On = false;
		/// <summary>
		/// Re-read from the saved text on every use: lines are trimmed, blank ones dropped, and a
		/// null setting gives an empty list.
		/// </summary>
		public static List<string> CustomLines => (Custom ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
		/// <summary>
		/// Newline separates lines in the saved text, so a newline inside a line becomes a space;
		/// every change is saved at once.
		/// </summary>
		public static void SetCustomLines(IEnumerable<string> lines) { Custom = string.Join("\n", lines.Select(l => l.Replace("\n", " ").Trim()).Where(l => l.Length > 0)); ClientSettings.Save(); }

		public static string TargetName
		{
			get
			{
				switch (Target)
				{
					case -1: return "you";
					case -2: return "the mouse";
					case -3: return "everyone";
				}
				return Target >= 0 && Target < Main.maxPlayers && Main.player[Target].active ? Main.player[Target].name : "you";
			}
		}

		// A Lucy message with a variation from StandIn up stands in for a line that comes
		// over the pipe, so it isn't shown as one of her own.
		public const byte Channel = 77;
		public const int StandIn = 200;
		public static bool ShowsNetLine(byte variation) { return variation < StandIn; }

		public static void LucyCommand(CommandContext command)
		{
			string[] parts = command.Parts;
			string mode = parts.Length > 1 ? parts[1].ToLowerInvariant() : "";
			string params_ = parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : "";

			switch (mode)
			{
				// One line of your own, over you.
				case "say":
					if (params_.Length == 0)
					{
						ClientChat.Error("Usage: .lucy say <text>");
						return;
					}
					Popup(-1, params_);
					Send(-1, new List<string> { params_ });
					return;

				// Your own lines, beside Lucy's ones.
				case "add":
					if (params_.Length == 0)
					{
						ClientChat.Error("Usage: .lucy add <text>");
						return;
					}
					SetCustomLines(CustomLines.Concat(new[] { params_ }));
					ClientChat.Info("Lucy line added (" + CustomLines.Count + " now). .lucy lines lists them.");
					return;
				case "lines":
				{
					List<string> mine = CustomLines;
					ClientChat.Info(mine.Count == 0
						? "No lines of yours yet: .lucy add <text>."
						: "Your Lucy lines: " + string.Join("  ", mine.Select((l, i) => "[" + (i + 1) + "] " + l)));
					return;
				}
				case "remove":
				{
					List<string> mine = CustomLines;
					if (!int.TryParse(params_, out int n) || n < 1 || n > mine.Count)
					{
						ClientChat.Error("Usage: .lucy remove <number> (see .lucy lines).");
						return;
					}
					mine.RemoveAt(n - 1);
					SetCustomLines(mine);
					ClientChat.Info("Removed. " + mine.Count + " left.");
					return;
				}
				case "clear":
					SetCustomLines(new List<string>());
					ClientChat.Info("Your Lucy lines are cleared.");
					return;
				case "stop":
				case "off":
					Stop();
					return;
			}

			// A bare .lucy toggles: it stops her if she is running, else says one line over you.
			if (mode.Length == 0)
			{
				if (On) Stop();
				else One(-1);
				return;
			}

			int target = ParseTarget(parts[1], out string error);
			if (error != null)
			{
				ClientChat.Error(error);
				return;
			}
			// `.lucy me 6` sets the rate and starts her; a bare `.lucy me` says one line over
			// that one.
			if (parts.Length > 2 && int.TryParse(parts[2], out int rate))
			{
				Rate = Math.Max(1, rate);
				ClientSettings.Save();
				Start(target);
			}
			else One(target);
		}

		// A word is yourself, the mouse, everyone or a player's name.
		private static int ParseTarget(string word, out string error)
		{
			error = null;
			switch (word.ToLowerInvariant())
			{
				case "me": return -1;
				case "mouse":
				case "cursor": return -2;
				case "all":
				case "everyone": return -3;
			}
			Player player = ChatTools.FindPlayer(word, out error);
			return player == null ? -1 : player.whoAmI;
		}

		public static void Start(int target)
		{
			Target = target;
			On = true;
			// Clears the leftover fraction, so the first line comes a full interval after the
			// start.
			_due = 0;
			ClientChat.Info("Lucy: " + Rate + " a second over " + TargetName + ". .lucy stop stops her.");
		}

		public static void Stop()
		{
			if (On) ClientChat.Info("Lucy is quiet now.");
			On = false;
		}

		private sealed class Waiting { public int At; public int Target; public Vector2? Point; public string Text; }

		private static readonly List<string> _batch = new List<string>();
		private static readonly List<Waiting> _waiting = new List<Waiting>();
		private static float _due;
		private static int _tick;
		private static bool _hooked;

		public static void Update()
		{
			// Hooked once, on the first update, so the pipe handler is never added twice.
			if (!_hooked) { _hooked = true; PipeNet.OnMessage += OnPipe; }
			_tick++;
			// Runs before the On check, so lines from others still show while Lucy is quiet.
			ShowWaiting();
			// netMode 2 is the server; whatever was batched is dropped so it isn't sent when she
			// talks again.
			if (!On || Main.gameMenu || Main.netMode == 2)
			{
				_batch.Clear();
				return;
			}
			if (Target >= 0 && (Target >= Main.maxPlayers || !Main.player[Target].active))
			{
				ClientChat.Info("Lucy's target left: she stops.");
				On = false;
				return;
			}
			// Fractions carry over: Rate 4 adds 4/60 a tick, one line every 15 ticks; above 60 the
			// loop says several in one tick.
			_due += Math.Max(1, Rate) / 60f;
			while (_due >= 1)
			{
				_due -= 1;
				Talk(Target, _batch);
			}
			// What she said goes out over the pipe once a second.
			if (_tick % 60 == 0 && _batch.Count > 0)
			{
				Send(Target, _batch.ToList());
				_batch.Clear();
			}
		}

		// One given line over the current target.
		public static void SayNow(string text) { Popup(Target, text); Send(Target, new List<string> { text }); }

		public static void One(int target)
		{
			List<string> heard = new List<string>();
			Talk(target, heard);
			Send(target, heard);
		}

		// What Lucy says, and where she stands to say it: her axe's own words, the player's own
		// lines, or both mixed.
		private static void Talk(int target, List<string> batch)
		{
			Vector2 at = PositionOver(target);
			Vector2 velocity = Velocity();
			// Kind 0 picks one of the seven sources at random; otherwise Kind counts from 1, so
			// Kind 7 is source 6.
			LucyAxeMessage.MessageSource source = (LucyAxeMessage.MessageSource)(Kind == 0 ? Main.rand.Next(7) : Kind - 1);
			List<string> mine = CustomLines;
			if (mine.Count > 0 && (Lines == 1 || (Lines == 2 && Main.rand.Next(2) == 0)))
			{
				string line = mine[Main.rand.Next(mine.Count)];
				PopupAt(at, line);
				batch.Add(line);
				if (OthersSeeLucy && Main.netMode == 1)
				{
					// Others hear Lucy too; with the pipe up the variation is a stand-in, so
					// they see the line that comes over the pipe instead.
					int seed = PipeNet.CanSend ? 200 + Main.rand.Next(50) : Main.rand.Next(99);
					NetMessage.SendData(MessageID.LucyAxeMessage, -1, -1, null, (int)source, seed, velocity.X, velocity.Y, (int)at.X, (int)at.Y);
				}
				return;
			}
			// Her own words are not batched, so they never go over the pipe.
			LucyAxeMessage.Create(source, at, velocity, true, (byte)Main.rand.Next(99));
		}

		// The lines go over the pipe to the others running this client: who they were meant
		// for, whether for everyone, where the mouse was, then each line after its length.
		private static void Send(int target, List<string> lines)
		{
			if (!PipeNet.CanSend || lines.Count == 0) return;
			Vector2 mouse = Main.MouseWorld;  // where the words went, for the mouse
			// Byte 0 is 1, byte 1 the player index or 255 for the mouse and everyone, byte 2 the
			// everyone flag, bytes 3 to 10 the mouse X and Y, then the lines.
			List<byte> data = new List<byte>
			{
				1,
				(byte)(target >= 0 ? target : target == -1 ? Main.myPlayer : 255),  // who I meant
				(byte)(target == -3 ? 1 : 0),
			};
			data.AddRange(BitConverter.GetBytes((int)mouse.X));
			data.AddRange(BitConverter.GetBytes((int)mouse.Y));
			foreach (string line in lines)
			{
				// At most 80 characters a line, and the message under 700 bytes.
				byte[] text = Encoding.UTF8.GetBytes(line.Length > 80 ? line.Substring(0, 80) : line);
				// Stops at the first line that won't fit, so the ones after it are dropped too.
				if (data.Count + 1 + text.Length > 700) break;
				data.Add((byte)text.Length);
				data.AddRange(text);
			}
			PipeNet.Broadcast(Channel, data.ToArray());
		}

		private static void OnPipe(PipeInbound m)
		{
			// Anything shorter than the 11-byte header, or not marked 1, is ignored.
			if (m.Channel != Channel || m.Data == null || m.Data.Length < 11 || m.Data[0] != 1) return;
			try
			{
				int target = m.Data[1];
				bool everyone = m.Data[2] == 1;
				Vector2 mouse = new Vector2(BitConverter.ToInt32(m.Data, 3), BitConverter.ToInt32(m.Data, 7));
				List<string> lines = new List<string>();
				for (int i = 11; i < m.Data.Length;)
				{
					int size = m.Data[i++];
					// A length running past the end ends the parse; the lines before it still
					// show.
					if (i + size > m.Data.Length) break;
					lines.Add(Encoding.UTF8.GetString(m.Data, i, size));
					i += size;
				}
				// At most 600 wait; a message's lines spread over one second, so 3 lines land at
				// ticks +0, +20 and +40. Only a mouse target without the everyone flag keeps a
				// point.
				for (int i = 0; i < lines.Count && _waiting.Count < 600; i++)
					_waiting.Add(new Waiting { At = _tick + i * 60 / lines.Count, Target = everyone ? -3 : target, Point = everyone || target != 255 ? (Vector2?)null : mouse, Text = lines[i] });
			}
			catch (Exception exception) { ClientLog.LogException(exception); }
		}

		private static void ShowWaiting()
		{
			for (int i = _waiting.Count - 1; i >= 0; i--)
			{
				Waiting waiting = _waiting[i];
				if (waiting.At > _tick) continue;
				_waiting.RemoveAt(i);
				// Removed first, so lines that fall due in the menu are dropped rather than piling
				// up.
				if (Main.gameMenu) continue;
				if (waiting.Point.HasValue) PopupAt(waiting.Point.Value, waiting.Text);
				else Popup(waiting.Target, waiting.Text);
			}
		}

		/// <summary>
		/// Sideways up to 7 either way, upwards between 2 and 4.
		/// </summary>
		private static Vector2 Velocity() { return new Vector2(Utils.NextFloatDirection(Main.rand) * 7f, -2f + Utils.NextFloat(Main.rand) * -2f); }

		private static Vector2 PositionOver(int target)
		{
			if (target == -2) return Main.MouseWorld;
			if (target == -3)
			{
				List<Player> everyone = Main.player.Take(Main.maxPlayers).Where(p => p != null && p.active && !p.dead).ToList();
				return everyone.Count > 0 ? everyone[Main.rand.Next(everyone.Count)].Top : Main.LocalPlayer.Top;
			}
			return (target >= 0 && target < Main.maxPlayers && Main.player[target].active ? Main.player[target] : Main.LocalPlayer).Top;
		}

		// A bubble over their head in Lucy's colour, with her voice.
		private static void Popup(int target, string text) { PopupAt(PositionOver(target), text); }

		private static void PopupAt(Vector2 position, string text)
		{
			if (Main.dedServ || string.IsNullOrEmpty(text)) return;
			// 420 frames is seven seconds at 60 a second.
			PopupText.NewText(new AdvancedPopupRequest { Text = text, DurationInFrames = 420, Velocity = Velocity(), Color = LucyColor }, position);
			SoundEngine.PlaySound(SoundID.LucyTheAxeTalk, position);
		}
	}
}
