/*
 * Defines the custom items, which use ids from 6196 up to the end of the item table, and how they
 * appear in multiplayer. SetDefaults fills in the stats of each custom item, and NetId replaces a
 * custom id with its twin vanilla id while connected as a client. PotsWand builds a placing wand
 * for one tile type the first time it is read and returns that same wand afterwards.
 */
using IxbeLia.Networking;
using Terraria;
using Terraria.Enums;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
    /// <summary>
    /// Custom items: their defaults, the vanilla items they are sent as and the pots placing wand.
    /// </summary>
    public static class LegacyItems
    {
        private static FlexibleTileWand _potsWand;

        /// <summary>
        /// Every id from 6196 to ItemID.Count - 1 counts as custom.
        /// </summary>
        public static bool IsCustom(int type)
        {
            return type >= 6196 && type < ItemID.Count;
        }

        /// <summary>
        /// The custom items have no server-side definition, so while connected one is sent as the
        /// vanilla item it copies.
        /// </summary>
        public static int VanillaTwin(int type)
        {
            // Any id without an entry, custom or not, maps to itself.
            switch (type)
            {
                case 6196: return 5069;
                case 6197: return ItemID.TrueExcalibur;
                case 6198: return ItemID.TrueNightsEdge;
                case 6199: return ItemID.TerraBlade;
                case 6200: return 5329;
                default: return type;
            }
        }

        public static int NetId(int type)
        {
            // The twin is used only when connected as a multiplayer client; in single player
            // custom ids go through the usual conversion unchanged.
            if (Main.netMode == NetmodeID.MultiplayerClient && IsCustom(type)) return VanillaTwin(type);
            return Compat1456.ItemNetId(type);
        }

        /// <summary>
        /// Item types without a case here are left unchanged, so calling this for any item is
        /// harmless.
        /// </summary>
        public static void SetDefaults(Item item)
        {
            switch (item.type)
            {
                // Each case sets full stats on the item passed in, overwriting whatever values it
                // already had.
                case 6196:
                    item.damage = 32000;
                    item.crit = 100;
                    item.useStyle = ItemUseStyleID.Swing;
                    item.shootSpeed = 10f;
                    item.shoot = 953;
                    item.UseSound = SoundID.Item44;
                    item.useAnimation = 3;
                    item.useTime = 3;
                    item.rare = ItemRarityID.Master;
                    item.noMelee = true;
                    item.knockBack = 2f;
                    item.value = Item.sellPrice(5);
                    item.autoReuse = true;
                    item.reuseDelay = 0;
                    item.itemShootBehavior = 93;
                    item.hitsInvincibleNpc = true;
                    break;

                case 6197:
                    item.useStyle = ItemUseStyleID.Swing;
                    item.useAnimation = 16;
                    item.useTime = 16;
                    item.shoot = ProjectileID.LightBeam;
                    item.shootSpeed = 11f;
                    item.knockBack = 4.5f;
                    item.damage = 70;
                    item.scale = 1.05f;
                    item.UseSound = SoundID.Item1;
                    item.rare = ItemRarityID.Yellow;
                    item.value = Item.sellPrice(0, 10);
                    item.melee = true;
                    break;

                case 6198:
                    item.useStyle = ItemUseStyleID.Swing;
                    item.useAnimation = 26;
                    item.useTime = 26;
                    item.shoot = ProjectileID.NightBeam;
                    item.shootSpeed = 10f;
                    item.knockBack = 4.75f;
                    item.damage = 105;
                    item.scale = 1.15f;
                    item.UseSound = SoundID.Item1;
                    item.rare = ItemRarityID.Yellow;
                    item.value = Item.sellPrice(0, 10);
                    item.melee = true;
                    break;

                case 6199:
                    item.rare = ItemRarityID.Yellow;
                    item.UseSound = SoundID.Item1;
                    item.useStyle = ItemUseStyleID.Swing;
                    item.damage = 115;
                    item.useAnimation = 14;
                    item.useTime = 14;
                    item.shoot = ProjectileID.TerraBeam;
                    item.scale = 1.1f;
                    item.shootSpeed = 12f;
                    item.knockBack = 6.5f;
                    item.melee = true;
                    item.value = Item.sellPrice(0, 20);
                    item.autoReuse = true;
                    break;

                case 6200:
                    // Places tile 647 and then changes the defaults that the helper set: one per
                    // stack, not consumed when placed, and 3 extra tiles of reach.
                    item.DefaultToPlaceableTile((ushort)647, 0);
                    item.SetShopValues(ItemRarityColor.StrongRed10, Item.sellPrice(0, 5));
                    item.maxStack = 1;
                    item.consumable = false;
                    item.tileBoost = 3;
                    break;
            }
        }

        /// <summary>
        /// The wand is built on the first read and stored in _potsWand, so every later read returns
        /// the same instance.
        /// </summary>
        public static FlexibleTileWand PotsWand
        {
            get
            {
                if (_potsWand == null)
                {
                    FlexibleTileWand wand = new FlexibleTileWand();
                    ushort pots = 653;
                    // Each call links the item in the first argument to a row of styles of the
                    // pots tile, with 3 as the style multiplier.
                    wand.AddVariations_ByRow(133, pots, 3, 0, 1, 2, 3);
                    wand.AddVariations_ByRow(664, pots, 3, 4, 5, 6);
                    wand.AddVariations_ByRow(176, pots, 3, 7, 8, 9);
                    wand.AddVariations_ByRow(154, pots, 3, 10, 11, 12);
                    wand.AddVariations_ByRow(173, pots, 3, 13, 14, 15);
                    wand.AddVariations_ByRow(61, pots, 3, 16, 17, 18);
                    wand.AddVariations_ByRow(150, pots, 3, 19, 20, 21);
                    wand.AddVariations_ByRow(836, pots, 3, 22, 23, 24);
                    wand.AddVariations_ByRow(607, pots, 3, 25, 26, 27);
                    wand.AddVariations_ByRow(1101, pots, 3, 28, 29, 30);
                    wand.AddVariations_ByRow(3081, pots, 3, 31, 32, 33);
                    // Item 607 is registered a second time here, for styles 34 to 36, so it is
                    // linked to two rows.
                    wand.AddVariations_ByRow(607, pots, 3, 34, 35, 36);
                    _potsWand = wand;
                }
                return _potsWand;
            }
        }
    }
}
