using System;
using System.Collections.Generic;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
	/// <summary>
	/// Combat cheats: the kill aura that hurts the enemies around you every update, butchering every
	/// enemy, and spawning NPCs; and reading an NPC from its id or name.
	/// </summary>
	public static class Combat
	{
		/// <summary>The game's packet that hits an NPC.</summary>
		private const int StrikeNpcMessage = 28;

		[Setting("KillAura", Remembered = true)] public static bool KillAura;

		/// <summary>How far the kill aura reaches past your hitbox, in tiles.</summary>
		[Setting("KillAuraSize", Remembered = true, Min = 0, Max = 100)] public static int KillAuraSize = 6;

		/// <summary>The damage of one hit of the aura.</summary>
		public static int KillAuraDamage = 9999;

		/// <summary>An NPC the aura and butcher leave alone: town NPCs, critters, friendly and unhittable ones.</summary>
		private static bool Spared(NPC npc) =>
			!npc.active || npc.friendly || npc.townNPC || npc.isLikeATownNPC || npc.CountsAsACritter || npc.dontTakeDamage || npc.life <= 0;

		/// <summary>Each update: with the aura on, hits the enemies within its size.</summary>
		public static void Update()
		{
			if (KillAura && KillAuraSize > 0 && !Main.gameMenu && !Main.LocalPlayer.dead)
				KillBubble(KillAuraSize);
		}

		/// <summary>Hits every enemy within <paramref name="tiles"/> tiles of your hitbox; returns how many.</summary>
		public static int KillBubble(int tiles)
		{
			Player me = Main.LocalPlayer;
			if (Main.gameMenu || me == null || me.dead)
				return 0;
			Rectangle reach = me.Hitbox;
			reach.Inflate(tiles * 16, tiles * 16);
			int hit = 0;
			for (int i = 0; i < Main.maxNPCs; i++)
			{
				NPC npc = Main.npc[i];
				if (Spared(npc) || npc.immune[me.whoAmI] > 0 || !reach.Intersects(npc.Hitbox))
					continue;
				Strike(npc, KillAuraDamage, npc.Center.X < me.Center.X ? -1 : 1);
				npc.immune[me.whoAmI] = 10;
				hit++;
			}
			return hit;
		}

		/// <summary>A hit of <paramref name="damage"/>: online it goes to the server, alone the NPC takes it here.</summary>
		private static void Strike(NPC npc, int damage, int direction)
		{
			if (Main.netMode == NetmodeID.MultiplayerClient)
			{
				NetMessage.SendData(StrikeNpcMessage, -1, -1, null, npc.whoAmI, damage, 0f, direction);
				return;
			}
			npc.life -= Math.Max(1, damage - npc.defense / 2);
			npc.HitEffect(direction, damage);
			if (npc.life <= 0)
			{
				npc.life = 0;
				npc.active = false;
			}
		}

		/// <summary>
		/// An NPC from its id (-65 and up) or its name (in your language or the internal one: an
		/// exact match, else the only one that contains the text).
		/// </summary>
		public static bool TryParseNpc(string text, out int netId, out string name)
		{
			netId = 0;
			name = null;
			if (string.IsNullOrWhiteSpace(text))
				return false;
			if (int.TryParse(text.Trim(), out netId))
			{
				name = netId == 0 ? "" : Lang.GetNPCNameValue(netId);
				return true;
			}
			string wanted = RainbowText.Normalize(text);
			string plain = wanted.Replace(" ", "");
			var partial = new List<int>();
			for (int id = -65; id < NPCID.Count; id++)
			{
				if (id == 0)
					continue;
				string shown = RainbowText.Normalize(Lang.GetNPCNameValue(id));
				string inner = NPCID.Search.TryGetName(id, out string raw) ? raw.ToLowerInvariant() : "";
				if (shown == wanted || inner == plain)
				{
					netId = id;
					name = Lang.GetNPCNameValue(id);
					return true;
				}
				if ((shown.Length > 0 && shown.Contains(wanted)) || (inner.Length > 0 && inner.Contains(plain)))
					partial.Add(id);
			}
			if (partial.Count != 1)
				return false;
			netId = partial[0];
			name = Lang.GetNPCNameValue(netId);
			return true;
		}

		internal static void KillAuraCommand(CommandContext command)
		{
			if (command.ArgumentCount > 0 && int.TryParse(command.Parts[1], out int size))
			{
				KillAuraSize = Utils.Clamp(size, 1, 100);
				KillAura = true;
			}
			else
				KillAura = !KillAura;
			ClientSettings.Save();
			ClientChat.Info(KillAura ? "Kill aura on (" + KillAuraSize + " tiles)." : "Kill aura off.");
		}

		internal static void ButcherCommand(CommandContext command)
		{
			int killed = 0;
			for (int i = 0; i < Main.maxNPCs; i++)
			{
				NPC npc = Main.npc[i];
				if (Spared(npc))
					continue;
				Strike(npc, npc.lifeMax * 2 + npc.defense * 2 + 1, 1);
				killed++;
			}
			ClientChat.Info("Butchered " + killed + " enem" + (killed == 1 ? "y." : "ies."));
		}

		/// <summary>.spawnmob &lt;id or name&gt; [count]: NPCs at the cursor (single player).</summary>
		internal static void SpawnMobCommand(CommandContext command)
		{
			List<string> args = ChatCommands.SplitArguments(command.Rest);
			if (Main.netMode != NetmodeID.SinglePlayer)
			{
				ClientChat.Error("This only works offline.");
				return;
			}
			int count = 1;
			if (args.Count > 1 && int.TryParse(args[args.Count - 1], out int n))
			{
				count = Utils.Clamp(n, 1, 200);
				args.RemoveAt(args.Count - 1);
			}
			if (args.Count == 0 || !TryParseNpc(string.Join(" ", args), out int type, out string name) || type == 0 || type <= -66 || type >= NPCID.Count)
			{
				ClientChat.Error("Usage: .spawnmob <npc id or name> [count]");
				return;
			}
			Vector2 at = Main.MouseWorld;
			int made = 0;
			for (int i = 0; i < count; i++)
				if (NPC.NewNPC(null, (int)at.X, (int)at.Y, type) < Main.maxNPCs)
					made++;
			ClientChat.Info("Spawned " + made + " " + (string.IsNullOrEmpty(name) ? NPCID.Search.GetName(type) : name) + " (ID " + type + ").");
		}
	}
}
