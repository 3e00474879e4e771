using System;
using System.Linq;
using IxbeLia.Core;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Rendering
{
	public static class WorldView
	{
		//--------------------------------------------------------------------------------
		// Rendering options, remembered between sessions.
		//--------------------------------------------------------------------------------

		[Setting("AlwaysRenderInvisibleBlocks", Remembered = true)]
		public static bool RenderInvisibleTiles = false;
		[Setting("RenderOtherWireKites", Remembered = true)]
		public static bool RenderOtherWireKites = false;
		[Setting("UseCRTShader", Remembered = true)]
		public static bool UseCrt = false;
		[Setting("UseGameBoyShader", Remembered = true)]
		public static bool UseGameBoy = false;
		[Setting("DisableBloodMoonShader", Remembered = true)]
		public static bool NoBloodMoonShader = false;
		[Setting("DisableMoonLordShader", Remembered = true)]
		public static bool NoMoonLordShader = false;
		[Setting("ParticleCursor", Remembered = true)]
		public static bool ServerSideCursor = false;
		[Setting("DontClampScreen", Remembered = true)]
		public static bool NoScreenClamp = false;   // let the screen show past the world's edge
		/// <summary>
		/// Values of -1 and -2 both give the 16-pixel border below.
		/// </summary>
		[Setting("WorldBorderSize", Remembered = true, Min = -2, Max = 40)]
		public static int WorldBorderSize = 40;   // the rim past the edge, in tiles
		[Setting("WorldBorderLighting", Remembered = true, Min = 0, Max = 255)]
		public static int OutsideWorldMapLight = 100;   // how bright the rim is
		[Setting("KeepVanillaBorder", Remembered = true)]
		public static bool KeepThinVanillaBorder = false;
		[Setting("InvisibleEnemies", Remembered = true)]
		public static bool InvisibleEnemies = false;
		// The potions' sights, without the potions.
		[Setting("ForceSpelunker", Remembered = true)]
		public static bool ForceSpelunker = false;
		[Setting("ForceHunter", Remembered = true)]
		public static bool ForceHunter = false;
		[Setting("ForceDangersense", Remembered = true)]
		public static bool ForceDangersense = false;
		[Setting("ForceBiomeSight", Remembered = true)]
		public static bool ForceBiomeSight = false;

		// Turns the hitboxes and the rendering options off, and dust back to full.
		public static void DisableAll()
		{
			// Leaves the world border, the screen clamp and Invisible Enemies as they are.
			Hitboxes.PlayerHitboxes = false;
			Hitboxes.NpcHitboxes = false;
			Hitboxes.ProjectileHitboxes = false;
			Hitboxes.ItemHitboxes = false;
			Hitboxes.HitBoxesTexture = 0;
			Hitboxes.UseExtraProjHitboxes = false;
			RenderInvisibleTiles = RenderOtherWireKites = false;
			ForceSpelunker = ForceHunter = ForceDangersense = ForceBiomeSight = false;
			UseCrt = UseGameBoy = NoBloodMoonShader = NoMoonLordShader = false;
			AntiLag.DustLevel = 100;
		}

		// Each update in a world: the forced sights are set on you, as their potions set them, and
		// echo-coated blocks and walls are seen while they are always rendered.
		public static void Update()
		{
			if (Main.gameMenu) return;
			Player me = Main.LocalPlayer;
			me.CanSeeInvisibleBlocks |= RenderInvisibleTiles;
			me.findTreasure |= ForceSpelunker;
			me.detectCreature |= ForceHunter;
			me.dangerSense |= ForceDangersense;
			me.biomeSight |= ForceBiomeSight;
		}

		// The world border in pixels: 16 when the size is -1 or less, else one tile more than
		// the size.
		public static int WorldBorderPixels()
		{
			// Size 40 gives 656 pixels, 0 gives 16, and -1 gives 16 as well.
			return WorldBorderSize <= -1 ? 16 : WorldBorderSize * 16 + 16;
		}

		// How many tiles the rim is cleared of, whichever way the camera strays past the edge.
		public static int MapEdgeTiles() { return Math.Max(1, Math.Min(40, WorldBorderSize)); }

		// Hidden while Invisible Enemies is on: any NPC that is not friendly, a town NPC, a
		// critter or a boss.
		public static bool HideNPC(NPC npc)
		{
			// A hostile boss stays visible; a null NPC is never hidden.
			if (!InvisibleEnemies || npc == null || npc.friendly || npc.townNPC || npc.isLikeATownNPC || npc.CountsAsACritter) return false;
			return !npc.boss;
		}

		internal static void InvisibleEnemiesCommand(CommandContext command)
		{
			// Only flips the setting; HideNPC reads it when deciding.
			InvisibleEnemies = !InvisibleEnemies;
			// "En" or "Dis" joins "abled" into one word.
			ClientChat.Info("Invisible Enemies " + (InvisibleEnemies ? "En" : "Dis") + "abled");
		}
		internal static void WireKitesCommand(CommandContext command)
		{
			RenderOtherWireKites = !RenderOtherWireKites;
			ClientChat.Info("Rendering other's wire kite projectiles " + (RenderOtherWireKites ? "en" : "dis") + "abled");
		}
		internal static void CrtShaderCommand(CommandContext command)
		{
			UseCrt = !UseCrt;
			ClientChat.Info("Using CRT Shader " + (UseCrt ? "en" : "dis") + "abled.");
		}
		internal static void GameBoyCommand(CommandContext command)
		{
			UseGameBoy = !UseGameBoy;
			ClientChat.Info("GameBoy Shader " + (UseGameBoy ? "en" : "dis") + "abled.");
		}
		// Echo tiles (echo-coated blocks and walls), always drawn.
		internal static void SeeInvisibleTilesCommand(CommandContext command)
		{
			RenderInvisibleTiles = !RenderInvisibleTiles;
			ClientChat.Info("Always visible echo tiles " + (RenderInvisibleTiles ? "en" : "dis") + "abled.");
		}
		internal static void MapOutsideLightCommand(CommandContext command)
		{
			if (command.Parts.Length > 1)
			{
				// byte.TryParse keeps the value within the setting's 0 to 255; a negative or
				// larger number is reported as invalid.
				if (byte.TryParse(command.Parts[1], out byte light))
				{
					OutsideWorldMapLight = light;
					ClientChat.Info("Map lighting for tiles outside the normal world border set to " + OutsideWorldMapLight);
				}
				else ClientChat.Error("Invalid light amount.");
			}
			else ClientChat.Info("Current light amount: " + OutsideWorldMapLight);
		}
	}
}
