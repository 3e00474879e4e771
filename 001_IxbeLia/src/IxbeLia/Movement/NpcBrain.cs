using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Movement
{
	/// <summary>
	/// NPC Brain: your character moves with the AI of any NPC. A body of that NPC stands where you
	/// stand; each update its own AI runs, chasing the target, and you take the speed it chose.
	/// </summary>
	public static class NpcBrain
	{
		public static readonly string[] TargetModes = { "Closest player", "A player", "The cursor", "Closest enemy" };

		public static bool Active;

		/// <summary>The NPC whose AI moves you (its net id).</summary>
		[Setting("NpcBrainType")] public static int Type = 1; // the Blue Slime

		/// <summary>Who it goes after: an index of <see cref="TargetModes"/>.</summary>
		[Setting("NpcBrainTarget", Min = 0, Max = 3)] public static int TargetMode;

		/// <summary>The player picked for "A player".</summary>
		public static int TargetPlayer = -1;

		[Setting("NpcBrainSkin")] public static bool ShowSkin = true;
		[Setting("NpcBrainHide")] public static bool HidePlayer = true;
		[Setting("NpcBrainShoot")] public static bool AllowShoot;
		[Setting("NpcBrainSummon")] public static bool AllowSummon;

		private static NPC _body;
		private static readonly Dictionary<int, NPC> _models = new Dictionary<int, NPC>();

		/// <summary>Whether <paramref name="netId"/> names an NPC of the game.</summary>
		public static bool Valid(int netId) => netId != 0 && netId > -66 && netId < NPCID.Count;

		/// <summary>An NPC of that id as the game makes it (not in the world); null for an id that is none.</summary>
		public static NPC Model(int netId)
		{
			if (!Valid(netId))
				return null;
			if (!_models.TryGetValue(netId, out NPC model))
			{
				model = new NPC();
				model.SetDefaults(netId);
				_models[netId] = model;
			}
			return model;
		}

		/// <summary>The NPC ids whose name (or internal name, or id) holds the text; every one for no text.</summary>
		public static List<int> Find(string query)
		{
			string wanted = RainbowText.Normalize(query ?? "").Trim();
			string plain = wanted.Replace(" ", "");
			var found = new List<int>();
			for (int id = -65; id < NPCID.Count; id++)
			{
				if (id == 0)
					continue;
				if (wanted.Length == 0 || id.ToString() == wanted
					|| RainbowText.Normalize(Lang.GetNPCNameValue(id)).Contains(wanted)
					|| (NPCID.Search.TryGetName(id, out string raw) && raw.ToLowerInvariant().Contains(plain)))
					found.Add(id);
			}
			return found;
		}

		/// <summary>Starts moving you as NPC <paramref name="netId"/> (another movement mode stops).</summary>
		public static void Start(int netId)
		{
			if (Main.gameMenu || !Valid(netId))
				return;
			if (PixieMode.Active)
				PixieMode.Stop();
			Type = netId;
			_body = new NPC();
			_body.SetDefaults(netId);
			_body.whoAmI = Main.maxNPCs;
			_body.active = true;
			_body.Bottom = Main.LocalPlayer.Bottom;
			Active = true;
			ClientSettings.Save();
		}

		/// <summary>You move as yourself again; <paramref name="why"/>, when given, is said in the chat.</summary>
		public static void Stop(string why = null)
		{
			Active = false;
			_body = null;
			if (why != null)
				ClientChat.Info(why);
		}

		/// <summary>Where the body should go: a player's index whose spot it chases, or the point that stands in for one.</summary>
		private static Vector2? TargetPoint(Player me, out int player)
		{
			player = -1;
			if (TargetMode == 1 && TargetPlayer >= 0 && TargetPlayer < Main.maxPlayers && Main.player[TargetPlayer].active && TargetPlayer != me.whoAmI)
			{
				player = TargetPlayer;
				return null;
			}
			if (TargetMode == 3)
			{
				NPC best = null;
				float bestDistance = float.MaxValue;
				for (int i = 0; i < Main.maxNPCs; i++)
				{
					NPC n = Main.npc[i];
					if (!n.active || n.friendly || n.townNPC || n.CountsAsACritter || n.dontTakeDamage)
						continue;
					float d = Vector2.Distance(n.Center, me.Center);
					if (d < bestDistance) { bestDistance = d; best = n; }
				}
				if (best != null)
					return best.Center;
			}
			if (TargetMode <= 1)
			{
				float bestDistance = float.MaxValue;
				for (int i = 0; i < Main.maxPlayers; i++)
				{
					Player p = Main.player[i];
					if (i == me.whoAmI || !p.active || p.dead)
						continue;
					float d = Vector2.Distance(p.Center, me.Center);
					if (d < bestDistance) { bestDistance = d; player = i; }
				}
				if (player >= 0)
					return null;
			}
			return Main.MouseWorld;
		}

		/// <summary>
		/// Each update in a world: the body stands on you and its AI runs once; you take its speed
		/// and facing. What it made (shots, summons) is kept as yours only where allowed.
		/// </summary>
		public static void Update()
		{
			Player me = Main.LocalPlayer;
			if (!Active)
				return;
			if (Main.gameMenu || me == null || _body == null)
			{
				Stop();
				return;
			}
			if (me.dead)
				return;
			NPC body = _body;
			body.Bottom = me.Bottom;
			body.velocity = me.velocity;
			body.timeLeft = 750;
			Vector2? point = TargetPoint(me, out int player);
			// The AI chases a player: for a point, you stand there while it thinks (you are its target).
			body.target = point.HasValue ? me.whoAmI : player;
			Vector2 where = me.position;
			if (point.HasValue)
				me.Center = point.Value;
			bool[] projectiles = Taken(Main.projectile), npcs = Taken(Main.npc);
			NPC spare = Main.npc[Main.maxNPCs];
			Main.npc[Main.maxNPCs] = body;
			try
			{
				body.AI();
			}
			finally
			{
				Main.npc[Main.maxNPCs] = spare;
				me.position = where;
			}
			for (int i = 0; i < Main.maxProjectiles; i++)
			{
				Projectile made = Main.projectile[i];
				if (projectiles[i] || made == null || !made.active)
					continue;
				if (!AllowShoot)
					made.active = false;
				else
				{
					made.owner = me.whoAmI;
					made.hostile = false;
					made.friendly = true;
				}
			}
			for (int i = 0; i < Main.maxNPCs; i++)
				if (!npcs[i] && Main.npc[i] != null && Main.npc[i].active && (!AllowSummon || Main.netMode != NetmodeID.SinglePlayer))
					Main.npc[i].active = false;
			me.velocity = body.velocity;
			if (body.direction != 0)
				me.direction = body.direction;
		}

		private static bool[] Taken(Projectile[] all)
		{
			bool[] taken = new bool[Main.maxProjectiles];
			for (int i = 0; i < taken.Length; i++)
				taken[i] = all[i] != null && all[i].active;
			return taken;
		}

		private static bool[] Taken(NPC[] all)
		{
			bool[] taken = new bool[Main.maxNPCs];
			for (int i = 0; i < taken.Length; i++)
				taken[i] = all[i] != null && all[i].active;
			return taken;
		}

		/// <summary>.npcai [id or name | off]: become that NPC, or stop.</summary>
		internal static void NpcAiCommand(CommandContext command)
		{
			string what = command.Rest.Trim();
			if (what.Length == 0 ? Active : what.Equals("off", StringComparison.OrdinalIgnoreCase) || what.Equals("stop", StringComparison.OrdinalIgnoreCase))
			{
				Stop("You move as yourself again.");
				return;
			}
			int netId = Type;
			if (what.Length > 0 && !Combat.TryParseNpc(what, out netId, out _))
			{
				ClientChat.Error("No NPC matches '" + what + "'.");
				return;
			}
			if (!Valid(netId) || Main.gameMenu)
			{
				ClientChat.Error(Main.gameMenu ? "Enter a world first." : "Invalid NPC type.");
				return;
			}
			Start(netId);
			ClientChat.Info("You move as " + Lang.GetNPCNameValue(netId) + " (ID " + netId + ") now, after " + TargetModes[TargetMode].ToLowerInvariant() + ". " + ChatCommands.CommandSpecifier + "npcai again stops.");
		}
	}
}
