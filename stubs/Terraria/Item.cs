// Stand-in for the game's Item: plain item state. SetDefaults sets the type, a stack of one and the
// common stack cap, and what the block and wall items named in ItemID place; no other item data. The
// name comes from the id.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Terraria.Audio;
using Terraria.DataStructures;
using Terraria.Enums;
using Terraria.GameContent.Items;
using Terraria.ID;

namespace Terraria
{
	public partial class Item
	{
		public const int CommonMaxStack = 9999;

		public bool active;
		public Vector2 position;
		public Vector2 velocity;
		public int width;
		public int height;
		public int whoAmI;

		public int type;
		public int netID;
		public int stack;
		public int maxStack;
		public byte prefix;
		public bool favorited;
		public int value;
		public int rare;
		public bool expert;
		public Color color;
		public float scale = 1f;

		public int damage;
		public int crit;
		public float knockBack;
		public int mana;
		public bool melee;
		public bool ranged;
		public bool magic;
		public bool summon;
		public bool sentry;
		public bool DD2Summon;
		public bool noMelee;
		public bool noUseGraphic;
		public bool autoReuse;
		public bool useTurn;
		public bool channel;
		public bool consumable;
		public int useStyle;
		public int holdStyle;
		public int useTime;
		public int useAnimation;
		public int reuseDelay;
		public LegacySoundStyle UseSound;
		public int shoot;
		public float shootSpeed;
		public int useAmmo;
		public int ammo;
		public bool notAmmo;
		public bool shootsEveryUse;

		public int createTile = -1;
		public int createWall = -1;
		public int placeStyle;
		public int tileBoost;
		public int tileWand = -1;
		public int pick;
		public int axe;
		public int hammer;
		public int fishingPole;
		public int healLife;
		public int healMana;
		public int buffType;
		public int buffTime;

		public int headSlot = -1;
		public int bodySlot = -1;
		public int legSlot = -1;
		public sbyte wingSlot = -1;
		public bool accessory;
		public bool vanity;
		public int defense;
		public int lifeRegen;
		public int manaIncrease;

		public bool modifiedByItemMods;
		public string itemModPresetName;
		public bool modifiedByServer;
		public string BestiaryNotes;

		private string _nameOverride;

		/// <summary>The tile each block item named in ItemID places, by the game's numbers.</summary>
		private static readonly Dictionary<int, ushort> PlacedTiles = new Dictionary<int, ushort>
		{
			{ ItemID.Torch, 4 }, // TileID.Torches
			{ ItemID.SilverBrick, TileID.SilverBrick },
			{ ItemID.HellstoneBrick, TileID.HellstoneBrick },
			{ ItemID.SapphireGemsparkBlock, TileID.SapphireGemspark },
			{ ItemID.RubyGemsparkBlock, TileID.RubyGemspark },
			{ ItemID.DiamondGemsparkBlock, TileID.DiamondGemspark },
		};

		public bool IsAir => type <= 0 || stack <= 0;

		/// <summary>The game's IsACoin, renamed in this client's sources.</summary>
		public bool BellaTroCoin => type >= ItemID.CopperCoin && type <= ItemID.PlatinumCoin;

		public string NameOverride => _nameOverride;
		/// <summary>The override, else the id's name; an id the stand-in has no name for reads "Item" and its number.</summary>
		public string Name => _nameOverride ?? (type <= 0 || Lang.GetItemNameValue(type).Length > 0 ? Lang.GetItemNameValue(type) : "Item " + type);
		public Vector2 Center => new Vector2(position.X + width / 2f, position.Y + height / 2f);
		public Rectangle Hitbox => new Rectangle((int)position.X, (int)position.Y, width, height);

		public string AffixName() => Name;
		public void SetNameOverride(string name) => _nameOverride = name;
		public void ClearNameOverride() => _nameOverride = null;

		public void SetDefaults(int Type, ItemVariant variant = null)
		{
			Item fresh = new Item();
			fresh.active = active; fresh.position = position; fresh.velocity = velocity; fresh.whoAmI = whoAmI;
			CopyFrom(fresh);
			type = netID = Type;
			if (Type <= 0)
				return;
			stack = 1;
			maxStack = CommonMaxStack;
			width = height = 20;
			if (PlacedTiles.TryGetValue(Type, out ushort tile))
				DefaultToPlaceableTile(tile);
			if (Type == ItemID.StoneWall)
				createWall = 1; // WallID.Stone
			OnSetDefaults(this);
		}

		/// <summary>At the end of SetDefaults, for an item that is not air.</summary>
		static partial void OnSetDefaults(Item item);

		internal void CopyFrom(Item from)
		{
			foreach (var field in typeof(Item).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
				field.SetValue(this, field.GetValue(from));
		}

		public void TurnToAir(bool fullReset = false)
		{
			if (fullReset)
			{
				SetDefaults(0);
				return;
			}
			type = netID = 0;
			stack = 0;
			prefix = 0;
			_nameOverride = null;
		}

		public Item Clone() => (Item)MemberwiseClone();

		public bool IsTheSameAs(Item compareItem) => netID == compareItem.netID && type == compareItem.type;

		/// <summary>Sets the prefix; the stand-in has no table of which prefix fits which item, so any prefix id is taken.</summary>
		public bool Prefix(int prefixWeWant)
		{
			if (prefixWeWant < 0 || prefixWeWant >= PrefixID.Count || IsAir)
				return false;
			prefix = (byte)prefixWeWant;
			return true;
		}

		public int[] GetRollablePrefixes() => null;

		public void DefaultToPlaceableTile(ushort tileIDToPlace, int tileStyleToPlace = 0)
		{
			createTile = tileIDToPlace;
			placeStyle = tileStyleToPlace;
			width = height = 14;
			useStyle = 1;
			useTime = 10;
			useAnimation = 15;
			maxStack = CommonMaxStack;
			consumable = true;
			useTurn = true;
			autoReuse = true;
		}

		public void SetShopValues(ItemRarityColor rarity, int coinValue)
		{
			rare = (int)rarity;
			value = coinValue;
		}

		/// <summary>The value that sells for the given coins (an item sells for a fifth of its value).</summary>
		public static int sellPrice(int platinum = 0, int gold = 0, int silver = 0, int copper = 0) => (copper + silver * 100 + gold * 10000 + platinum * 1000000) * 5;

		/// <summary>Puts an item into the first free world item slot; returns its index, or Main.maxItems when all are taken.</summary>
		public static int NewItem(IEntitySource source, Vector2 pos, int Type, int Stack = 1, int prefixGiven = 0, NewItemOwnership ownership = NewItemOwnership.None, Vector2 velocity = default, Item sourceItem = null, bool noGrabDelay = false)
		{
			for (int i = 0; i < Main.maxItems; i++)
			{
				WorldItem item = Main.item[i] ?? (Main.item[i] = new WorldItem());
				if (item.active)
					continue;
				if (sourceItem != null)
					item.CopyFrom(sourceItem);
				else
					item.SetDefaults(Type);
				item.whoAmI = i;
				item.active = true;
				item.stack = Stack;
				item.Prefix(prefixGiven);
				item.position = pos - new Vector2(item.width / 2f, item.height / 2f);
				item.velocity = velocity;
				item.grabDelayTime = noGrabDelay ? 0 : 100;
				// Alone in a world the item is the player's to take; on a server the server says whose it is.
				item.playerIndexTheItemIsReservedFor = Main.netMode == 0 ? Main.myPlayer : 255;
				return i;
			}
			return Main.maxItems;
		}
	}

	public enum NewItemOwnership
	{
		None
	}
}
