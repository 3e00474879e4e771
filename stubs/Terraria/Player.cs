// Stand-in for the game's Player: plain state (body, colours, stats, equipment, buffs, flags).
// Nothing simulates, animates or draws a player; buffs are kept in their arrays.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Terraria.DataStructures;
using Terraria.ID;

namespace Terraria
{
	public partial class Player
	{
		public const int maxBuffs = 44;
		public const int nameLen = 20;

		/// <summary>The text shown over a player's head after they chat.</summary>
		public struct OverheadMessage
		{
			public string chatText;
			public int timeLeft;

			public void NewMessage(string message, int displayTime)
			{
				chatText = message;
				timeLeft = displayTime;
			}
		}

		/// <summary>Per-player values saved beside the player, outside its fields.</summary>
		public class SavedPlayerDataWithAnnoyingRules { }

		public int whoAmI;
		public bool active;
		public string name = "";
		public Vector2 position;
		public Vector2 velocity;
		public int width = 20;
		public int height = 42;
		public int direction = 1;
		public float fullRotation;
		public float gfxOffY;
		public float gravDir = 1f;
		public Vector2? netCameraTarget;

		public byte difficulty;
		public bool Male { get; set; } = true;
		public int hair;
		public byte hairDye;
		public Color hairDyeColor;
		public float hairDyeVar;
		public int skinVariant;
		public int voiceVariant = 1;
		public float voicePitchOffset;
		public Color hairColor = Color.White;
		public Color skinColor = Color.White;
		public Color eyeColor = Color.White;
		public Color shirtColor = Color.White;
		public Color underShirtColor = Color.White;
		public Color pantsColor = Color.White;
		public Color shoeColor = Color.White;
		public int head = -1;
		public int body = -1;
		public int legs = -1;
		public Rectangle headFrame;
		public Rectangle bodyFrame;
		public Rectangle legFrame;

		public int statLife = 100;
		public int statLifeMax = 100;
		public int statLifeMax2 = 100;
		/// <summary>What hurt the player last (a hurt packet), and how much.</summary>
		public PlayerDeathReason lastHurtReason;
		public int lastHurtDamage;
		public int statMana = 20;
		public int statManaMax = 20;
		public int statManaMax2 = 20;
		public int statDefense;
		public float manaCost = 1f;
		public bool dead;
		public bool ghost;
		public int respawnTimer;
		public bool immune;
		public int immuneTime;
		public bool hostile;
		public int team;
		public bool invis;
		public bool wet;
		public int fallStart;
		public int fallStart2;
		public bool spawned;
		public int loadStatus;
		public bool socialIgnoreLight;
		public bool mouseInterface;
		public int talkNPC = -1;
		public int sign = -1;
		public int chest = -1;
		public int emoteTime;
		public OverheadMessage chatOverhead;
		public PlayerSittingHelper sitting;
		public Mount mount = new Mount();
		public SavedPlayerDataWithAnnoyingRules savedPerPlayerFieldsThatArentInThePlayerClass = new SavedPlayerDataWithAnnoyingRules();

		public bool controlUseItem;
		public bool controlUseTile;
		public bool releaseUseItem;
		public bool channel;
		public int selectedItem;
		public int itemAnimation;
		public int itemAnimationMax;
		public int itemTime;
		public int itemTimeMax;
		public float itemRotation;
		public int heldProj = -1;

		public Item[] inventory = NewItems(59);
		public Item[] armor = NewItems(20);
		public Item[] dye = NewItems(10);
		public Item[] miscEquips = NewItems(5);
		public Item[] miscDyes = NewItems(5);
		public Item trashItem = new Item();
		public Chest bank = new Chest(true);
		public Chest bank2 = new Chest(true);
		public Chest bank3 = new Chest(true);
		public Chest bank4 = new Chest(true);
		public EquipmentLoadout[] Loadouts = { new EquipmentLoadout(), new EquipmentLoadout(), new EquipmentLoadout() };
		public int CurrentLoadoutIndex;
		public bool[] hideVisibleAccessory = new bool[10];
		public BitsByte hideMisc;
		public int[] buffType = new int[maxBuffs];
		public int[] buffTime = new int[maxBuffs];
		public bool[] npcTypeNoAggro = new bool[NPCID.Count];

		public bool extraAccessory;
		public bool ateArtisanBread;
		public bool usedAegisCrystal;
		public bool usedAegisFruit;
		public bool usedArcaneCrystal;
		public bool usedGalaxyPearl;
		public bool usedGummyWorm;
		public bool usedAmbrosia;
		public bool unlockedBiomeTorches;
		public bool unlockedSuperCart;
		public bool enabledSuperCart = true;
		public bool merman;
		public bool forceMerman;
		public bool hideMerman;
		public bool wereWolf;
		public bool forceWerewolf;
		public bool hideWolf;
		public bool findTreasure, detectCreature, dangerSense, biomeSight, CanSeeInvisibleBlocks;

		public BitsByte zone1;
		public BitsByte zone2;
		public BitsByte zone3;
		public BitsByte zone4;
		public BitsByte zone5;
		public bool ZoneDungeon { get; set; }
		public bool ZoneCorrupt { get; set; }
		public bool ZoneHallow { get; set; }
		public bool ZoneJungle { get; set; }
		public bool ZoneSnow { get; set; }
		public bool ZoneCrimson { get; set; }
		public bool ZoneDesert { get; set; }
		public bool ZoneGlowshroom { get; set; }
		public bool ZoneSkyHeight { get; set; }
		public bool ZoneBeach { get; set; }
		public bool ZoneGranite { get; set; }
		public bool ZoneMarble { get; set; }
		public bool ZoneHive { get; set; }
		public bool ZoneLihzhardTemple { get; set; }
		public bool ZoneGraveyard { get; set; }
		public bool ZoneDirtLayerHeight => position.Y / 16f >= Main.worldSurface && position.Y / 16f < Main.rockLayer;
		public bool ZoneRockLayerHeight => position.Y / 16f >= Main.rockLayer && !ZoneUnderworldHeight;
		public bool ZoneUnderworldHeight => position.Y / 16f > Main.UnderworldLayer;

		public Vector2 Center
		{
			get => new Vector2(position.X + width / 2f, position.Y + height / 2f);
			set => position = new Vector2(value.X - width / 2f, value.Y - height / 2f);
		}

		public Vector2 Top => new Vector2(position.X + width / 2f, position.Y);
		public Vector2 Bottom
		{
			get => new Vector2(position.X + width / 2f, position.Y + height);
			set => position = new Vector2(value.X - width / 2f, value.Y - height);
		}
		public Vector2 BottomLeft => new Vector2(position.X, position.Y + height);
		public Vector2 BottomRight => new Vector2(position.X + width, position.Y + height);
		/// <summary>
		/// Here the mounted center is just Center; the game's MountedCenter also moves it by the
		/// mount's offset.
		/// </summary>
		public Vector2 MountedCenter => Center;
		public Rectangle Hitbox => new Rectangle((int)position.X, (int)position.Y, width, height);
		public Item HeldItem => inventory[selectedItem];

		private static Item[] NewItems(int count) => Enumerable.Range(0, count).Select(i => new Item()).ToArray();

		public int FindBuffIndex(int type) => type <= 0 ? -1 : Array.IndexOf(buffType, type);

		/// <summary>
		/// This stub ignores quiet and foodHack. A buff already held keeps the longer of its two
		/// times, a new one takes the first empty slot, and with no free slot it is dropped.
		/// </summary>
		public void AddBuff(int type, int timeToAdd, bool quiet = true, bool foodHack = false)
		{
			int index = FindBuffIndex(type);
			if (index < 0)
				index = Array.IndexOf(buffType, 0);
			if (index < 0)
				return;
			buffType[index] = type;
			buffTime[index] = Math.Max(buffTime[index], timeToAdd);
		}

		public void DelBuff(int b)
		{
			for (int i = b; i < maxBuffs - 1; i++)
			{
				buffType[i] = buffType[i + 1];
				buffTime[i] = buffTime[i + 1];
			}
			buffType[maxBuffs - 1] = 0;
			buffTime[maxBuffs - 1] = 0;
		}

		/// <summary>
		/// Every slot counts as usable in this stub, while the game locks the extra accessory slots
		/// behind the Demon Heart and master mode.
		/// </summary>
		public bool IsItemSlotUnlockedAndUsable(int slot) => true;

		public bool CanDemonHeartAccessoryBeShown() => extraAccessory;

		public bool CanMasterModeAccessoryBeShown() => Main.GameMode == GameModeID.Master;

		/// <summary>
		/// Here the item's own damage is returned; the game's GetWeaponDamage also applies the
		/// player's damage bonuses.
		/// </summary>
		public int GetWeaponDamage(Item sItem) => sItem.damage;

		/// <summary>
		/// Only the item's crit in this stub; the game adds the player's own crit chance.
		/// </summary>
		public int GetWeaponCrit(Item sItem) => sItem.crit;

		/// <summary>
		/// No source in this stub: null is returned, where the game builds one.
		/// </summary>
		public IEntitySource GetItemSource_Misc(int itemSourceId) => null;

		public IEntitySource GetProjectileSource_Misc(int projectileSourceId) => null;

		/// <summary>
		/// Only the life maximum is reset here; the game's ResetEffects also clears the many
		/// per-update bonuses and flags.
		/// </summary>
		public void ResetEffects() => statLifeMax2 = statLifeMax;

		public void ResetVisibleAccessories() { }

		public void UpdateMiscCounter() { }

		public void UpdateDyes() { }

		public void PlayerFrame() { }

		public void WingFrame(bool wingFlap) { }

		public void PlayDrums(float pitch) { }

		public void PlayGuitarChord(float pitch) { }

		/// <summary>Copies the looks (body, colours, equipment) of another player.</summary>
		public void CopyVisuals(Player other)
		{
			Male = other.Male;
			hair = other.hair;
			hairDye = other.hairDye;
			skinVariant = other.skinVariant;
			hairColor = other.hairColor;
			skinColor = other.skinColor;
			eyeColor = other.eyeColor;
			shirtColor = other.shirtColor;
			underShirtColor = other.underShirtColor;
			pantsColor = other.pantsColor;
			shoeColor = other.shoeColor;
			armor = other.armor.Select(i => i.Clone()).ToArray();
			dye = other.dye.Select(i => i.Clone()).ToArray();
			miscEquips = other.miscEquips.Select(i => i.Clone()).ToArray();
			miscDyes = other.miscDyes.Select(i => i.Clone()).ToArray();
			hideVisibleAccessory = (bool[])other.hideVisibleAccessory.Clone();
		}

		/// <summary>Keeps a copy of this player's state in <paramref name="clone"/>.</summary>
		public void clientClone(Player clone)
		{
			clone.CopyVisuals(this);
			clone.name = name;
			clone.difficulty = difficulty;
			clone.inventory = inventory.Select(i => i.Clone()).ToArray();
		}

		/// <summary>A copy that shares no item or array with this player.</summary>
		public Player SerializedClone()
		{
			var copy = (Player)MemberwiseClone();
			copy.CopyVisuals(this);
			copy.inventory = inventory.Select(i => i.Clone()).ToArray();
			copy.trashItem = trashItem.Clone();
			copy.buffType = (int[])buffType.Clone();
			copy.buffTime = (int[])buffTime.Clone();
			copy.npcTypeNoAggro = (bool[])npcTypeNoAggro.Clone();
			return copy;
		}

		public Player SafeSerializedClone() => SerializedClone();
	}

	/// <summary>Whether a player sits, and on what.</summary>
	public struct PlayerSittingHelper
	{
		public bool isSitting;
		public int sittingIndex;
		public Vector2 offsetForSeat;
	}

	/// <summary>One of a player's equipment sets.</summary>
	public class EquipmentLoadout
	{
		public Item[] Armor = Enumerable.Range(0, 20).Select(i => new Item()).ToArray();
		public Item[] Dye = Enumerable.Range(0, 10).Select(i => new Item()).ToArray();
		public bool[] Hide = new bool[10];
	}
}
