/*
 * Turns a game item's statistics into a plain design object and back, and packs that design into
 * bytes. Capture copies an item's fields into a design. Apply writes them back onto an existing
 * item and clamps a few IDs into valid ranges. Make builds a fresh item from the type, prefix and
 * design, then sets its stack. ToBytes and FromBytes share one fixed field order, so a field
 * added, removed or resized in one must change the same way in the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Items
{
    /// <summary>
    /// Everything a custom item can do, as data that can be written out and sent
    /// around. Most fields are the matching <see cref="Item"/> fields, so applying one
    /// is just copying values. Fields with a real default (stack size, scale, shot count,
    /// placement and equipment slots) start at it; everything else starts at zero.
    /// </summary>
    public sealed class ItemDesign
    {
        public int Version = 1;
        /// <summary>
        /// May be null. Capture, Apply and Copy each call Copy on it instead of handing the same
        /// instance to both sides.
        /// </summary>
        public ItemMark Mark;

        // --- the item itself, every Item field worth saying -----------------------------
        public int Type;
        /// <summary>
        /// Capture casts the item's prefix to byte, so a prefix above 255 would wrap.
        /// </summary>
        public byte Prefix;
        /// <summary>
        /// Capture stores at least 1 here. Make uses it only when called without a positive stack.
        /// </summary>
        public int Stack = 1;
        /// <summary>
        /// Empty or whitespace means no custom name: Apply clears the name override, and ItemName
        /// falls back to the type's name.
        /// </summary>
        public string Name = "";
        public int Damage;
        public int Crit;
        public float Knockback;
        public float Scale = 1f;    // Item.scale
        public int Mana;
        public int UseTime;
        public int UseAnimation;
        public int UseStyle;
        public int HoldStyle;       // the hold pose: staff, sword, basic
        public bool AutoReuse;
        public bool UseTurn;
        public bool Channel;
        public int Shoot;
        public float ShootSpeed;
        public int UseAmmo;
        public int Ammo;            // what this item counts as when a gun reads it as its ammo
        public int TimesToShoot = 1; // Item.timesToShoot
        public int ShootStyle;      // Item.itemShootBehavior
        public bool ShootsEveryUse;
        public int HealLife;
        public int HealMana;
        public int BuffType;
        public int BuffTime;
        public int Pick;
        public int Axe;
        public int Hammer;
        public int FishingPole;
        public bool Consumable;
        public int TileBoost;
        public int CreateTile = -1; // what placing it does; -1 = it doesn't place one
        public int CreateWall = -1;
        public int PlaceStyle;      // which sub-tile of that tile
        public bool Melee;
        public bool Ranged;
        public bool Magic;
        public bool Summon;
        public bool Sentry;
        public bool DD2Summon;
        public int HeadSlot = -1;   // equipment slots: a helm, a breastplate, greaves,
        public int BodySlot = -1;   // a pair of wings; -1 = no slot
        public int LegSlot = -1;
        /// <summary>
        /// Apply casts this to sbyte with no clamp, so only -128..127 survive unchanged.
        /// </summary>
        public int WingSlot = -1;
        public bool Accessory;
        public bool Vanity;
        public int Defense;
        public int LifeRegen;
        public int ManaIncrease;
        public bool NoMelee;
        public bool NoUseGraphic;
        public bool HitsInvincible;
        /// <summary>
        /// Packed colour as a uint. Apply rebuilds the colour from it through PackedValue.
        /// </summary>
        public uint Color;
        public int Rare;
        public int Value;
        /// <summary>
        /// Set by Capture only when the item was marked as changed by item mods. ToBytes does not
        /// write it, so it is carried only by other formats such as JSON.
        /// </summary>
        public string LegacyPreset;
        /// <summary>
        /// Both timestamps come from Now. Capture and FromBytes set them to the current time
        /// instead of keeping earlier values.
        /// </summary>
        public long Created;
        public long Updated;

        /// <summary>
        /// UTC ticks, counted in 100-nanosecond units.
        /// </summary>
        public static long Now
        {
            get { return DateTime.UtcNow.Ticks; }
        }

        /// <summary>
        /// The name a tooltip shows: the mark's title if there is one, otherwise the
        /// item name.
        /// </summary>
        public string Title
        {
            // A whitespace-only mark title counts as missing.
            get { return Mark != null && !string.IsNullOrWhiteSpace(Mark.Title) ? Mark.Title : ItemName; }
        }

        /// <summary>
        /// The name the item carries: the design name, or the type's own name when the
        /// design has none.
        /// </summary>
        public string ItemName
        {
            get
            {
                // Uses the same whitespace test as Apply, so the shown name and the applied
                // override always agree.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return Lang.GetItemNameValue(Type);
                }
                return Name;
            }
        }

        /// <summary>
        /// Reads an item as it stands into a design.
        /// </summary>
        public static ItemDesign Capture(Item item)
        {
            // Reads fields straight across. Only the stack is raised to at least 1, and a null
            // name override becomes an empty string.
            return new ItemDesign
            {
                Mark = item.bellatroMark != null ? item.bellatroMark.Copy() : null,
                Type = item.type,
                Prefix = (byte)item.prefix,
                Stack = Math.Max(1, item.stack),
                Name = item.NameOverride ?? "",
                Damage = item.damage,
                Crit = item.crit,
                Knockback = item.knockBack,
                Scale = item.scale,
                Mana = item.mana,
                UseTime = item.useTime,
                UseAnimation = item.useAnimation,
                UseStyle = item.useStyle,
                HoldStyle = item.holdStyle,
                AutoReuse = item.autoReuse,
                UseTurn = item.useTurn,
                Channel = item.channel,
                Shoot = item.shoot,
                ShootSpeed = item.shootSpeed,
                UseAmmo = item.useAmmo,
                Ammo = item.ammo,
                TimesToShoot = item.timesToShoot,
                ShootStyle = item.itemShootBehavior,
                ShootsEveryUse = item.shootsEveryUse,
                HealLife = item.healLife,
                HealMana = item.healMana,
                BuffType = item.buffType,
                BuffTime = item.buffTime,
                Pick = item.pick,
                Axe = item.axe,
                Hammer = item.hammer,
                FishingPole = item.fishingPole,
                Consumable = item.consumable,
                TileBoost = item.tileBoost,
                CreateTile = item.createTile,
                CreateWall = item.createWall,
                PlaceStyle = item.placeStyle,
                Melee = item.melee,
                Ranged = item.ranged,
                Magic = item.magic,
                Summon = item.summon,
                Sentry = item.sentry,
                DD2Summon = item.DD2Summon,
                HeadSlot = item.headSlot,
                BodySlot = item.bodySlot,
                LegSlot = item.legSlot,
                Accessory = item.accessory,
                Vanity = item.vanity,
                WingSlot = item.wingSlot,
                Defense = item.defense,
                LifeRegen = item.lifeRegen,
                ManaIncrease = item.manaIncrease,
                NoMelee = item.noMelee,
                NoUseGraphic = item.noUseGraphic,
                HitsInvincible = item.hitsInvincibleNpc,
                Color = item.color.PackedValue,
                Rare = item.rare,
                Value = item.value,
                LegacyPreset = item.modifiedByItemMods ? item.itemModPresetName : null,
                Created = Now,
                Updated = Now
            };
        }

        /// <summary>
        /// Puts the design onto an item, setting the visible statistics directly.
        /// </summary>
        public void Apply(Item item)
        {
            // Apply sets type-independent fields only. Type, prefix and stack are left as they
            // are, and Make handles them.
            item.damage = Damage;
            item.crit = Crit;
            item.knockBack = Knockback;
            item.scale = Scale;
            item.mana = Mana;
            // Use time may be 0, but use animation is kept at 1 or more. For example, UseAnimation
            // 0 is applied as 1.
            item.useTime = Math.Max(0, UseTime);
            item.useAnimation = Math.Max(1, UseAnimation);
            item.useStyle = UseStyle;
            item.holdStyle = HoldStyle;
            item.autoReuse = AutoReuse;
            item.useTurn = UseTurn;
            item.channel = Channel;
            // Keeps the projectile inside the game's ID table. For example, -5 becomes 0.
            item.shoot = Utils.Clamp(Shoot, 0, ProjectileID.Count - 1);
            item.shootSpeed = ShootSpeed;
            item.useAmmo = UseAmmo;
            item.ammo = Ammo;
            // Clamped before the ushort cast, so the cast never wraps. A stored 0 is applied as 1.
            item.timesToShoot = (ushort)Utils.Clamp(TimesToShoot, 1, 1000);
            // Bounded to 0..93 here; the stored value is left as it was.
            item.itemShootBehavior = Utils.Clamp(ShootStyle, 0, 93);
            item.shootsEveryUse = ShootsEveryUse;
            item.healLife = HealLife;
            item.healMana = HealMana;
            // Same range guard as Shoot, against the buff ID table.
            item.buffType = Utils.Clamp(BuffType, 0, BuffID.Count - 1);
            item.buffTime = BuffTime;
            item.pick = Pick;
            item.axe = Axe;
            item.hammer = Hammer;
            item.fishingPole = FishingPole;
            item.consumable = Consumable;
            item.tileBoost = TileBoost;
            // The lower bound is -1 rather than 0, so "places nothing" survives the clamp.
            item.createTile = Utils.Clamp(CreateTile, -1, TileID.Count - 1);
            item.createWall = Utils.Clamp(CreateWall, -1, WallID.Count - 1);
            item.placeStyle = PlaceStyle;
            item.melee = Melee;
            item.ranged = Ranged;
            item.magic = Magic;
            item.summon = Summon;
            item.sentry = Sentry;
            item.DD2Summon = DD2Summon;
            item.headSlot = HeadSlot;
            item.bodySlot = BodySlot;
            item.legSlot = LegSlot;
            item.accessory = Accessory;
            item.vanity = Vanity;
            item.wingSlot = (sbyte)WingSlot;
            item.defense = Defense;
            item.lifeRegen = LifeRegen;
            item.manaIncrease = ManaIncrease;
            item.noMelee = NoMelee;
            item.noUseGraphic = NoUseGraphic;
            item.hitsInvincibleNpc = HitsInvincible;
            item.color = new Microsoft.Xna.Framework.Color { PackedValue = Color };
            item.rare = Rare;
            item.value = Value;
            // A whitespace-only name removes any override the item had.
            if (!string.IsNullOrWhiteSpace(Name)) item.SetNameOverride(Name);
            else item.ClearNameOverride();
            item.bellatroMark = Mark != null ? Mark.Copy() : null;
            // A null preset leaves the item's mod flags as they were; Apply never clears them.
            if (LegacyPreset != null)
            {
                item.modifiedByItemMods = true;
                item.itemModPresetName = LegacyPreset;
            }
            // Cleared on every apply, whatever the item had before.
            item.modifiedByServer = false;
        }

        /// <summary>
        /// A real item in the design's shape, for sending to another player or dropping
        /// somewhere.
        /// </summary>
        public Item Make(int stack = 0)
        {
            // An out-of-range type returns this blank item unchanged.
            Item item = new Item();
            if (Type <= 0 || Type >= ItemID.Count) return item;
            // Order matters here. SetDefaults resets the item to its type, Prefix adjusts that,
            // and Apply then overwrites the statistics with the design's exact values.
            item.SetDefaults(Type);
            if (Prefix > 0) item.Prefix(Prefix);
            Apply(item);
            // A positive argument wins over Stack, and the result is clamped to 1..maxStack. For
            // an item with maxStack 30, Make(0) with Stack 50 gives 30.
            item.stack = Utils.Clamp(stack > 0 ? stack : Stack, 1, Math.Max(1, item.maxStack));
            return item;
        }

        public ItemDesign Copy()
        {
            // MemberwiseClone is shallow. Mark is the only field of a mutable reference type here,
            // so it alone gets its own copy.
            ItemDesign copy = (ItemDesign)MemberwiseClone();
            copy.Mark = Mark != null ? Mark.Copy() : null;
            return copy;
        }

        /// <summary>
        /// The item as a list of bytes: a format byte, the mark, type, prefix and name,
        /// then the fields in a fixed order, then a tail marked 2 with the mark's info and
        /// shown creator. Strings are written with their length first.
        /// </summary>
        public byte[] ToBytes()
        {
            // BinaryWriter writes each string with its UTF-8 byte count first, in a 7-bit
            // variable-length prefix.
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                // Format byte; FromBytes returns null for any other value.
                writer.Write((byte)1);
                ItemMark mark = Mark ?? new ItemMark();
                // Str cuts each text to a maximum number of characters before writing.
                Str(writer, mark.Id, 12);
                Str(writer, mark.Title, 40);
                Str(writer, mark.Description, 220);
                writer.Write(mark.Tag);
                Str(writer, mark.Creator, 24);
                writer.Write(mark.CreatorId);
                // Many fields are narrowed to short, so values outside -32768..32767 wrap when
                // written and read back differently.
                writer.Write((short)mark.NetId);
                writer.Write((short)Type);
                writer.Write(Prefix);
                Str(writer, Name, 40);
                // Damage, BuffTime and Value keep their full 32 bits.
                writer.Write(Damage);
                writer.Write((short)Crit);
                writer.Write(Knockback);
                writer.Write(Scale);
                writer.Write((short)Mana);
                writer.Write((short)UseTime);
                writer.Write((short)UseAnimation);
                // Byte fields keep only the low 8 bits. For example, a UseStyle of 300 is read
                // back as 44.
                writer.Write((byte)UseStyle);
                writer.Write((byte)HoldStyle);
                // Eight flags per byte, with the first argument in bit 0. For example, AutoReuse
                // and Channel alone give 1 | 4 = 5. FromBytes tests the same masks in the same
                // order.
                writer.Write(Bits(AutoReuse, UseTurn, Channel, ShootsEveryUse, Consumable, Melee, Ranged, Magic));
                writer.Write(Bits(Summon, Sentry, DD2Summon, Accessory, Vanity, NoMelee, NoUseGraphic, HitsInvincible));
                writer.Write((short)Shoot);
                writer.Write(ShootSpeed);
                writer.Write((short)UseAmmo);
                writer.Write((short)Ammo);
                writer.Write((short)TimesToShoot);
                writer.Write((byte)ShootStyle);
                writer.Write((short)HealLife);
                writer.Write((short)HealMana);
                writer.Write((short)BuffType);
                writer.Write(BuffTime);
                writer.Write((short)Pick);
                writer.Write((short)Axe);
                writer.Write((short)Hammer);
                writer.Write((short)FishingPole);
                writer.Write((short)TileBoost);
                writer.Write((short)CreateTile);
                writer.Write((short)CreateWall);
                writer.Write((short)PlaceStyle);
                writer.Write((short)HeadSlot);
                writer.Write((short)BodySlot);
                writer.Write((short)LegSlot);
                writer.Write((short)WingSlot);
                writer.Write((short)Defense);
                writer.Write((short)LifeRegen);
                writer.Write((short)ManaIncrease);
                writer.Write(Color);
                writer.Write((short)Rare);
                writer.Write(Value);
                // Tail marker. FromBytes reads the two tail strings only if bytes remain and this
                // value is at least 2, so data that ends before it still loads.
                writer.Write((byte)2);

                Str(writer, mark.Info, 900);
                Str(writer, mark.CreatorShown, 24);

                return stream.ToArray();
            }
        }

        /// <summary>
        /// A null string is written as empty. The limit counts UTF-16 characters, not encoded
        /// bytes.
        /// </summary>
        private static void Str(BinaryWriter w, string s, int max)
        {
            s = s ?? "";
            w.Write(s.Length > max ? s.Substring(0, max) : s);
        }

        /// <summary>
        /// Used on read for optional mark texts. An empty string written for a null value reads
        /// back as null again.
        /// </summary>
        private static string NullIfEmpty(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }

        /// <summary>
        /// Sets bit i for each true argument i. Only the low 8 bits survive the byte cast.
        /// </summary>
        private static byte Bits(params bool[] bits)
        {
            int value = 0;
            for (int i = 0; i < bits.Length; i++) if (bits[i]) value |= 1 << i;
            return (byte)value;
        }

        /// <summary>
        /// Returns null for a wrong format byte, a type outside 1..ItemID.Count-1, an empty mark
        /// Id, or any exception while reading.
        /// </summary>
        public static ItemDesign FromBytes(byte[] data, int offset = 0)
        {
            try
            {
                // Reads from offset to the end of the array. A bad offset throws here and is
                // caught below.
                using (MemoryStream stream = new MemoryStream(data, offset, data.Length - offset))
                using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
                {
                    if (reader.ReadByte() != 1) return null;
                    // Starts from field defaults. Every field ToBytes wrote is then overwritten,
                    // while LegacyPreset stays null.
                    ItemDesign d = new ItemDesign();
                    // A mark is always created on read, even if the writer had none.
                    d.Mark = new ItemMark();
                    d.Mark.Id = reader.ReadString();
                    d.Mark.Title = NullIfEmpty(reader.ReadString());
                    d.Mark.Description = NullIfEmpty(reader.ReadString());
                    // Keeps the tag at most TagArt.Count - 1.
                    d.Mark.Tag = (byte)Math.Min(reader.ReadByte(), TagArt.Count - 1);
                    d.Mark.Creator = reader.ReadString();
                    d.Mark.CreatorId = reader.ReadUInt64();
                    d.Mark.NetId = reader.ReadInt16();
                    // Short and byte reads widen back to int, with shorts sign-extended. A slot
                    // written as -1 therefore reads back as -1.
                    d.Type = reader.ReadInt16();
                    d.Prefix = reader.ReadByte();
                    d.Name = reader.ReadString();
                    d.Damage = reader.ReadInt32();
                    d.Crit = reader.ReadInt16();
                    d.Knockback = reader.ReadSingle();
                    d.Scale = reader.ReadSingle();
                    d.Mana = reader.ReadInt16();
                    d.UseTime = reader.ReadInt16();
                    d.UseAnimation = reader.ReadInt16();
                    d.UseStyle = reader.ReadByte();
                    d.HoldStyle = reader.ReadByte();
                    // Both flag bytes are read before decoding, in the order ToBytes wrote them.
                    int bits1 = reader.ReadByte();
                    int bits2 = reader.ReadByte();
                    d.AutoReuse = (bits1 & 1) != 0;
                    d.UseTurn = (bits1 & 2) != 0;
                    d.Channel = (bits1 & 4) != 0;
                    d.ShootsEveryUse = (bits1 & 8) != 0;
                    d.Consumable = (bits1 & 16) != 0;
                    d.Melee = (bits1 & 32) != 0;
                    d.Ranged = (bits1 & 64) != 0;
                    d.Magic = (bits1 & 128) != 0;
                    d.Summon = (bits2 & 1) != 0;
                    d.Sentry = (bits2 & 2) != 0;
                    d.DD2Summon = (bits2 & 4) != 0;
                    d.Accessory = (bits2 & 8) != 0;
                    d.Vanity = (bits2 & 16) != 0;
                    d.NoMelee = (bits2 & 32) != 0;
                    d.NoUseGraphic = (bits2 & 64) != 0;
                    d.HitsInvincible = (bits2 & 128) != 0;
                    d.Shoot = reader.ReadInt16();
                    d.ShootSpeed = reader.ReadSingle();
                    d.UseAmmo = reader.ReadInt16();
                    d.Ammo = reader.ReadInt16();
                    d.TimesToShoot = reader.ReadInt16();
                    d.ShootStyle = reader.ReadByte();
                    d.HealLife = reader.ReadInt16();
                    d.HealMana = reader.ReadInt16();
                    d.BuffType = reader.ReadInt16();
                    d.BuffTime = reader.ReadInt32();
                    d.Pick = reader.ReadInt16();
                    d.Axe = reader.ReadInt16();
                    d.Hammer = reader.ReadInt16();
                    d.FishingPole = reader.ReadInt16();
                    d.TileBoost = reader.ReadInt16();
                    d.CreateTile = reader.ReadInt16();
                    d.CreateWall = reader.ReadInt16();
                    d.PlaceStyle = reader.ReadInt16();
                    d.HeadSlot = reader.ReadInt16();
                    d.BodySlot = reader.ReadInt16();
                    d.LegSlot = reader.ReadInt16();
                    d.WingSlot = reader.ReadInt16();
                    d.Defense = reader.ReadInt16();
                    d.LifeRegen = reader.ReadInt16();
                    d.ManaIncrease = reader.ReadInt16();
                    d.Color = reader.ReadUInt32();
                    d.Rare = reader.ReadInt16();
                    d.Value = reader.ReadInt32();
                    // Checks the position first, so a stream that ends after Value returns a
                    // design without the tail instead of throwing.
                    if (stream.Position < stream.Length && reader.ReadByte() >= 2)
                    {
                        d.Mark.Info = NullIfEmpty(reader.ReadString());
                        d.Mark.CreatorShown = NullIfEmpty(reader.ReadString());
                    }
                    // Validation runs only after the whole record is read, so a failed check still
                    // consumes the full record.
                    if (d.Type <= 0 || d.Type >= ItemID.Count || string.IsNullOrEmpty(d.Mark.Id)) return null;
                    // Timestamps are not part of the format and are set to the time of reading.
                    d.Created = d.Updated = Now;
                    return d;
                }
            }
            catch
            {
                // Truncated or malformed data: nothing usable to read.
                return null;
            }
        }
    }
}
