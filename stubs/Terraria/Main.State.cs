// Stand-in for the game's Main: the plain state the game keeps (screen, world, entities, tile and
// buff tables, colours, sound volumes). Nothing here draws or simulates.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria.Achievements;
using Terraria.Audio;
using Terraria.DataStructures;
using Terraria.Enums;
using Terraria.GameContent.UI.Chat;
using Terraria.Graphics;
using Terraria.Graphics.Renderers;
using Terraria.ID;
using Terraria.Map;
using Terraria.UI;
using Terraria.Utilities;

namespace Terraria
{
	public partial class Main
	{
		public const int maxPlayers = 255;
		public const int maxNPCs = 200;
		public const int maxItems = 400;
		public const int maxProjectiles = 1000;
		public static int maxNetPlayers = 255;
		public static string versionNumber = "v1.4.6.2";

		public static IAssetRepository Assets = new AssetRepository(null);
		public static AchievementManager Achievements = new AchievementManager();
		public static IAudioSystem audioSystem = new LegacyAudioSystem();
		public static IChatMonitor chatMonitor = new RemadeChatMonitor();
		public static Camera Camera = new Camera();
		public static IPlayerRenderer PlayerRenderer = new LegacyPlayerRenderer();
		public static MapHeadRenderer MapPlayerRenderer = new MapHeadRenderer();
		public static MapItemIconRenderer ItemMapIconRenderer = new MapItemIconRenderer();
		public static SpriteViewMatrix GameViewMatrix = new SpriteViewMatrix();
		public static UserInterface MenuUI = new UserInterface();
		public static UserInterface InGameUI = new UserInterface();
		public static WorldMap Map;
		public static WorldSections sectionManager;
		public static Effect tileShader;
		public static UnifiedRandom rand = new UnifiedRandom();

		public static NPC[] npc = new NPC[maxNPCs + 1];
		public static Projectile[] projectile = new Projectile[maxProjectiles + 1];
		public static WorldItem[] item = new WorldItem[maxItems + 1];
		public static Dust[] dust = new Dust[6001];
		public static Gore[] gore = new Gore[601];
		public static Player clientPlayer = new Player();
		public static Item mouseItem = new Item();
		public static Item HoverItem = new Item();
		public static string hoverItemName = "";
		public static DrawAnimation[] itemAnimations = new DrawAnimation[ItemID.Count];

		public static bool[] tileSolid = new bool[TileID.Count];
		public static bool[] tileSolidTop = new bool[TileID.Count];
		public static bool[] tileFrameImportant = new bool[TileID.Count];
		public static bool[] tileNoAttach = new bool[TileID.Count];
		public static bool[] tileCut = new bool[TileID.Count];
		public static bool[] tileAlch = new bool[TileID.Count];
		public static bool[] tileSand = new bool[TileID.Count];
		public static bool[] tileMoss = new bool[TileID.Count];
		public static bool[] wallDungeon = new bool[WallID.Count];
		public static bool[] vanityPet = new bool[BuffID.Count];
		public static bool[] lightPet = new bool[BuffID.Count];
		public static bool[] meleeBuff = new bool[BuffID.Count];
		public static bool[] buffNoTimeDisplay = new bool[BuffID.Count];
		public static bool[] projHostile = new bool[ProjectileID.Count];
		public static int[] projFrames = new int[ProjectileID.Count];
		public static int[] npcFrameCount = new int[NPCID.Count];
		public static bool[] countsAsHostForGameplay = new bool[256];

		public static Vector2 screenPosition;
		public static bool screenBorderless;
		public static float UIScale = 1f;
		public static Matrix UIScaleMatrix = Matrix.Identity;
		public static float GameZoomTarget = 1f;
		public static float cursorScale = 1f;
		public static int cursorOverride = -1;
		public static float inventoryScale = 0.85f;
		public static float[] hotbarScale = { 1f, 0.75f, 0.75f, 0.75f, 0.75f, 0.75f, 0.75f, 0.75f, 0.75f, 0.75f };
		public static Color inventoryBack = new Color(220, 220, 220, 220);
		public static byte mouseTextColor = 255;
		public static Color OurFavoriteColor = new Color(255, 231, 69);
		public static Color creativeModeColor = new Color(255, 110, 190);
		public static Color hcColor = new Color(200, 125, 255);
		public static Color mcColor = new Color(125, 125, 255);
		public static Color imeCompositionStringColor = Color.White;
		public static Color[] teamColor = { new Color(255, 255, 255), new Color(218, 59, 59), new Color(59, 218, 85), new Color(59, 149, 218), new Color(242, 221, 100), new Color(224, 100, 242) };
		public static int frameRate = 60;
		public static double timeForVisualEffects;
		public static float GlobalTimeWrappedHourly;
		public static SamplerState DefaultSamplerState => SamplerState.LinearClamp;
		public static SamplerState SamplerStateForCursor => SamplerState.LinearClamp;
		/// <summary>
		/// The mouse position plus the screen position, with nothing more in this stub; the game
		/// also mirrors the Y value when the local player's gravity is reversed.
		/// </summary>
		public static Vector2 MouseWorld => new Vector2(mouseX, mouseY) + screenPosition;

		public static bool hideUI;
		public static bool playerInventory;
		public static bool mapEnabled = true;
		public static bool mapFullscreen;
		public static int mapStyle = 1;
		public static Vector2 mapFullscreenPos;
		public static float mapFullscreenScale = 4f;
		public static bool grabbingMap;
		public static bool ingameOptionsWindow;
		public static bool inFancyUI;
		public static bool editSign;
		public static bool editChest;
		public static bool blockInput;
		public static bool bannerMouseOver;
		public static bool armorHide;
		public static bool InGuideCraftMenu;
		public static bool InReforgeMenu;
		public static string npcChatText = "";

		public static float musicVolume = 0.75f;
		public static float soundVolume = 1f;
		public static float ambientVolume = 0.75f;
		public static float musicPitch;
		public static float[] musicFade = new float[100];
		public static bool swapMusic;
		public static bool _shouldUseStormMusic;
		public static bool _shouldUseWindyDayMusic;

		public static int GameMode;
		public static double time;
		public static bool dayTime = true;
		public static bool ServerSideCharacter;
		public static bool hardMode;
		public static bool bloodMoon;
		public static bool eclipse;
		public static int moonPhase;
		public static int moonType;
		public static float maxRaining;
		public static int sundialCooldown;
		public static int moondialCooldown;
		public static int worldID;
		public static int dungeonX;
		public static int dungeonY;
		public static int UnderworldLayer => maxTilesY - 200;
		public static float leftWorld;
		public static float topWorld;
		public static float rightWorld = 134400f;
		public static float bottomWorld = 38400f;
		public static int maxSectionsX;
		public static int maxSectionsY;
		public static int iceBackStyle;
		public static int jungleBackStyle;
		public static int hellBackStyle;
		public static int snowDust;
		public static int invasionType;
		public static int invasionSize;
		public static int invasionDelay;
		public static int invasionWarn;
		public static double invasionX;
		public static bool drunkWorld;
		public static bool getGoodWorld;
		public static bool tenthAnniversaryWorld;
		public static bool dontStarveWorld;
		public static bool notTheBeesWorld;
		public static bool remixWorld;
		public static bool noTrapsWorld;
		public static bool zenithWorld;
		public static bool skyblockWorld;

		public static MoonPhase GetMoonPhase() => (MoonPhase)moonPhase;

		/// <summary>
		/// Only records the type and clears the delay in this stub, while the game first checks
		/// whether the invasion may start and then sets its size, warning and position.
		/// </summary>
		public static void StartInvasion(int type = 1)
		{
			invasionType = type;
			invasionDelay = 0;
		}

		/// <summary>
		/// Empty in this stub, so no event starts; the game starts the Pumpkin Moon here, and in
		/// startSnowMoon the Frost Moon.
		/// </summary>
		public static void startPumpkinMoon() { }

		public static void startSnowMoon() { }

		/// <summary>
		/// Always false in this stub; the game gives true when the local player can see echo blocks
		/// and walls.
		/// </summary>
		public static bool ShouldShowInvisibleBlocksAndWalls() => false;

		/// <summary>
		/// Gives the box unchanged in this stub; the game flips it vertically within the screen
		/// when the local player's gravity is reversed.
		/// </summary>
		public static Rectangle ReverseGravitySupport(Rectangle box) => box;

		public static void FixUIScale() { }

		public static Vector3 rgbToHsl(Color newColor)
		{
			float r = newColor.R / 255f, g = newColor.G / 255f, b = newColor.B / 255f;
			float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
			float h = 0f, s = 0f, l = (max + min) / 2f;
			if (max != min)
			{
				float d = max - min;
				s = l > 0.5f ? d / (2f - max - min) : d / (max + min);
				h = max == r ? (g - b) / d + (g < b ? 6f : 0f) : max == g ? (b - r) / d + 2f : (r - g) / d + 4f;
				h /= 6f;
			}
			return new Vector3(h, s, l);
		}

		public static Color hslToRgb(float Hue, float Saturation, float Luminosity, byte a = 255)
		{
			float q = Luminosity < 0.5f ? Luminosity * (1f + Saturation) : Luminosity + Saturation - Luminosity * Saturation;
			float p = 2f * Luminosity - q;
			Color c = new Color(HueToRgb(p, q, Hue + 1f / 3f), HueToRgb(p, q, Hue), HueToRgb(p, q, Hue - 1f / 3f));
			c.A = a;
			return c;
		}

		private static float HueToRgb(float p, float q, float t)
		{
			if (t < 0f) t += 1f;
			if (t > 1f) t -= 1f;
			if (t < 1f / 6f) return p + (q - p) * 6f * t;
			if (t < 0.5f) return q;
			if (t < 2f / 3f) return p + (q - p) * (2f / 3f - t) * 6f;
			return p;
		}
	}
}
