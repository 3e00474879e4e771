/*
 * Shows another player's items and equipment as a UI state reached from the classic panel. Open
 * points the viewer at a slot and sets the state. Every update, CloneFromIndex copies the target's
 * live fields into the shared OurPlayer before the child elements run. Arrays such as the
 * inventory and equipment are assigned by reference, so the grid reads the live arrays. ItemGrid
 * draws the storage tabs, the chosen storage's slots and three equipment rows from OurPlayer. A
 * picked loadout number swaps the previewed equipment without touching the target.
 */
using System;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.UI.Elements;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Menu
{
    /// <summary>
    /// Another player's inventory in the classic panel: the side panel with their portrait and the
    /// buttons that act on them, and their items, storages and equipment. The shown copy follows
    /// the live player every update.
    /// </summary>
    public class InventoryViewer : UIState
    {
        private static InventoryViewer _instance;
        /// <summary>
        /// Created on first use and reused, so the viewer keeps its elements and the static
        /// selection across openings.
        /// </summary>
        public static InventoryViewer Instance => _instance ?? (_instance = new InventoryViewer());

        /// <summary>The slot of the player shown.</summary>
        public static int TargetPlayer;

        /// <summary>The copy drawn and read by the panel: the target, with a previewed loadout when one is picked.</summary>
        public static Player OurPlayer = new Player();

        /// <summary>Which storage is shown: 0 the inventory, then Piggy Bank, Safe, Defender's Forge and Void Vault.</summary>
        public static int Storage;

        /// <summary>A loadout shown in place of the one worn; -1 shows the worn one.</summary>
        public static int TemporaryLoadoutIndex = -1;

        // Chest, Piggy Bank, Safe, Defender's Forge, Void Vault.
        public static readonly int[] _storageIcons = { 48, 87, 346, 3813, 4076 };
        /// <summary>
        /// Matches _storageIcons by index, and both are indexed by Storage, where 0 is the
        /// inventory and 1 to 4 are the banks.
        /// </summary>
        public static readonly string[] _storageNames = { "Inventory", "Piggy Bank", "Safe", "Defender's Forge", "Void Vault" };

        public static bool MousedOver;

        private UIElement _area;
        private InventoryViewerButtons _buttons;

        /// <summary>Shows player <paramref name="index"/> in the classic panel.</summary>
        public static void Open(int index)
        {
            Select(index);
            Instance._buttons?.FillInfoForEntry();
            MenuState.CustomUI2.SetState(Instance);
        }

        /// <summary>Points the viewer at player <paramref name="index"/>: their worn loadout, their inventory.</summary>
        public static void Select(int index)
        {
            // Clamped to 0 through 254, so slot 255, which the Players tab can list, is never
            // chosen as the target.
            TargetPlayer = Utils.Clamp(index, 0, 254);
            // A new target starts on their worn loadout and their main inventory.
            TemporaryLoadoutIndex = -1;
            Storage = 0;
            CloneFromIndex();
        }

        /// <summary>Refreshes <see cref="OurPlayer"/> from the target: looks, stats and items, shared with the live player.</summary>
        public static void CloneFromIndex()
        {
            Player owner = Main.player[TargetPlayer];
            Player view = OurPlayer;
            view.whoAmI = owner.whoAmI;
            view.active = owner.active;
            view.name = owner.name;
            view.difficulty = owner.difficulty;
            view.team = owner.team;
            view.hostile = owner.hostile;
            view.dead = owner.dead;
            view.ghost = owner.ghost;
            view.position = owner.position;
            view.statLife = owner.statLife;
            view.statLifeMax = owner.statLifeMax;
            view.statLifeMax2 = owner.statLifeMax2;
            view.statMana = owner.statMana;
            view.statManaMax = owner.statManaMax;
            view.statManaMax2 = owner.statManaMax2;
            view.statDefense = owner.statDefense;
            Gameplay.CharacterPresets.CopyLook(owner, view);
            // The arrays below are shared by reference with the live player, so the grid shows the
            // target's current contents.
            view.inventory = owner.inventory;
            view.selectedItem = owner.selectedItem;
            view.trashItem = owner.trashItem;
            view.bank = owner.bank;
            view.bank2 = owner.bank2;
            view.bank3 = owner.bank3;
            view.bank4 = owner.bank4;
            view.miscEquips = owner.miscEquips;
            view.miscDyes = owner.miscDyes;
            view.hideMisc = owner.hideMisc;
            view.buffType = owner.buffType;
            view.buffTime = owner.buffTime;
            view.Loadouts = owner.Loadouts;
            view.extraAccessory = owner.extraAccessory;
            view.IxbeLiaKind = owner.IxbeLiaKind;
            view.ZoneDungeon = owner.ZoneDungeon;
            view.ZoneCorrupt = owner.ZoneCorrupt;
            view.ZoneCrimson = owner.ZoneCrimson;
            view.ZoneHallow = owner.ZoneHallow;
            view.ZoneJungle = owner.ZoneJungle;
            view.ZoneSnow = owner.ZoneSnow;
            view.ZoneDesert = owner.ZoneDesert;
            view.ZoneGlowshroom = owner.ZoneGlowshroom;
            view.ZoneSkyHeight = owner.ZoneSkyHeight;
            view.ZoneBeach = owner.ZoneBeach;
            view.ZoneGraveyard = owner.ZoneGraveyard;
            int loadout = TemporaryLoadoutIndex;
            // The preview is used only when the index is a valid loadout other than the worn one.
            // Otherwise the worn equipment is shown, for example when the index is -1 or equals
            // CurrentLoadoutIndex.
            if (loadout >= 0 && loadout < owner.Loadouts.Length && loadout != owner.CurrentLoadoutIndex)
            {
                // The preview takes that loadout's own armor, dye and hide arrays. The target's
                // worn loadout is not changed.
                view.armor = owner.Loadouts[loadout].Armor;
                view.dye = owner.Loadouts[loadout].Dye;
                view.hideVisibleAccessory = owner.Loadouts[loadout].Hide;
                view.CurrentLoadoutIndex = loadout;
            }
            else
            {
                view.armor = owner.armor;
                view.dye = owner.dye;
                view.hideVisibleAccessory = owner.hideVisibleAccessory;
                view.CurrentLoadoutIndex = owner.CurrentLoadoutIndex;
            }
            // Fixed facing, gravity and lighting keep the copy drawn upright and lit, whatever the
            // target is doing.
            view.direction = 1;
            view.gravDir = 1f;
            view.socialIgnoreLight = true;
            view.bellatroAlwaysLit = true;
        }

        public override void OnInitialize()
        {
            _area = new UIElement();
            // The area is 87.5% of the screen width, capped at 900 pixels, and starts 120 pixels
            // down.
            _area.Width.Set(0f, 0.875f);
            _area.MaxWidth.Set(900f, 0f);
            _area.Top.Set(120f, 0f);
            _area.Height.Set(-200f, 1f);
            _area.HAlign = 0.5f;
            Append(_area);

            _buttons = new InventoryViewerButtons();
            _area.Append(_buttons);

            UIPanel items = new UIPanel();
            // The items panel sits 240 pixels from the left and takes the rest of the area's
            // width.
            items.Left.Set(240f, 0f);
            items.Width.Set(-240f, 1f);
            items.Height.Set(0f, 1f);
            items.BackgroundColor = new Color(33, 43, 79) * 0.8f;
            items.Append(new ItemGrid { Width = StyleDimension.Fill, Height = StyleDimension.Fill });
            _area.Append(items);

            MenuSimpleItem back = new MenuSimpleItem(() => "Back", new Color(63, 82, 151));
            back.Width.Set(120f, 0f);
            back.Height.Set(CheatPanel.RowHeight, 0f);
            // Placed one row height plus 6 pixels above the area's top, at its right edge.
            back.Top.Set(-CheatPanel.RowHeight - 6f, 0f);
            back.HAlign = 1f;
            back.OnLeftClick += (a, b) =>
            {
                SoundEngine.PlaySound(SoundID.MenuClose);
                // Back hands the state to the classic panel's shared instance.
                MenuState.CustomUI2.SetState(CheatPanel.UiStateNewCheatPanel);
            };
            _area.Append(back);
        }

        public override void Update(GameTime gameTime)
        {
            // The refresh runs before base.Update, so this frame's children read the target's
            // current data.
            CloneFromIndex();
            base.Update(gameTime);
            MousedOver = _area.IsMouseHovering || _buttons.IsMouseHovering;
            if (MousedOver)
                Main.LocalPlayer.mouseInterface = true;
        }

        /// <summary>The storage tabs, then the items of the chosen storage, then the equipment.</summary>
        private sealed class ItemGrid : UIElement
        {
            /// <summary>
            /// A slot's step in pixels. Each slot's hover box is 4 pixels smaller.
            /// </summary>
            private const int Slot = 44;

            protected override void DrawSelf(SpriteBatch sb)
            {
                CalculatedStyle box = GetInnerDimensions();
                Player view = OurPlayer;
                Point mouse = new Point(Main.mouseX, Main.mouseY);
                float x = box.X, y = box.Y;
                for (int n = 0; n < _storageIcons.Length; n++)
                {
                    // Storage icons sit 40 pixels apart along the top, centred 16 pixels in.
                    Vector2 center = new Vector2(x + 16 + n * 40, y + 16);
                    if (MenuIcon.DrawItem(sb, _storageIcons[n], center, mouse, Storage == n ? Color.White : Color.Gray))
                    {
                        // The tooltip warns when StorageSync reports that this storage has not
                        // been received for the target.
                        Main.instance.MouseText(L10n.T(_storageNames[n] + (StorageSync.Received(TargetPlayer, n) ? "" : "\nNot received from the server: may be empty or old.")));
                        if (Main.mouseLeft && Main.mouseLeftRelease)
                        {
                            Main.mouseLeftRelease = false;
                            Storage = n;
                            SoundEngine.PlaySound(SoundID.MenuTick);
                        }
                    }
                }
                Utils.DrawBorderString(sb, L10n.T(_storageNames[Storage]), new Vector2(x + _storageIcons.Length * 40 + 10, y + 6), Color.White);
                y += 44;
                Item[] items = Storage switch { 1 => view.bank.item, 2 => view.bank2.item, 3 => view.bank3.item, 4 => view.bank4.item, _ => view.inventory };
                // The main inventory shows only its first 50 slots. A bank shows every slot it
                // has.
                int count = Storage == 0 ? 50 : items.Length;
                for (int i = 0; i < count; i++)
                    DrawSlot(sb, items, Storage == 0 ? ItemSlot.Context.InventoryItem : ItemSlot.Context.BankItem, i, new Vector2(x + i % 10 * Slot, y + i / 10 * Slot), mouse);
                // Moves down by whole rows of ten. For 40 bank slots that is 4 rows, 4 * 44 + 10 =
                // 186 pixels.
                y += (count + 9) / 10 * Slot + 10;
                Utils.DrawBorderString(sb, L10n.T("Equipment"), new Vector2(x, y), Color.White);
                y += 26;
                // Row one is armor slots 0 to 9, row two is armor slots 10 to 19 with the vanity
                // context, and row three is dye slots 0 to 9.
                for (int i = 0; i < 10; i++)
                {
                    DrawSlot(sb, view.armor, ItemSlot.Context.EquipArmor, i, new Vector2(x + i * Slot, y), mouse);
                    DrawSlot(sb, view.armor, ItemSlot.Context.EquipArmorVanity, i + 10, new Vector2(x + i * Slot, y + Slot), mouse);
                    DrawSlot(sb, view.dye, ItemSlot.Context.EquipDye, i, new Vector2(x + i * Slot, y + Slot * 2), mouse);
                }
            }

            private static void DrawSlot(SpriteBatch sb, Item[] items, int context, int slot, Vector2 at, Point mouse)
            {
                // Slots past the array's end are skipped, since the grid always asks for ten per
                // row.
                if (slot >= items.Length)
                    return;
                // ItemSlot.Draw reads the global inventory scale, so it is set for this draw and
                // then put back.
                float old = Main.inventoryScale;
                Main.inventoryScale = 0.8f;
                ItemSlot.Draw(sb, items, context, slot, at);
                Main.inventoryScale = old;
                if (new Rectangle((int)at.X, (int)at.Y, Slot - 4, Slot - 4).Contains(mouse))
                {
                    Main.LocalPlayer.mouseInterface = true;
                    // Hovering shows the item's tooltip, and the mouseInterface flag keeps the
                    // hover from reaching the game.
                    ItemSlot.MouseHover(items, context, slot);
                }
            }
        }
    }
}
