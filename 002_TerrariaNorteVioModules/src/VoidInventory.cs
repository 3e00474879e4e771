/*
 * Keeps a hidden list of Item objects outside the player's inventory and moves items between it
 * and main inventory slots 10 to 49. Hotkeys swap, sort and bulk-store items, Alt + right click
 * stores a single slot, and GetItem diverts pickups into the list when that type is already stored
 * or the first 50 slots are nearly full. StoreItem is the way in: it caps unstackable duplicates,
 * merges into stored stacks and turns the source item to air. RetrieveItem is the way out. Both
 * change the shared list and the player's Item objects in place, so callers that need the original
 * amount clone first.
 */
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Terraria;
using Terraria.Audio;

namespace Terraria_NorteVio.Modules
{
    internal class VoidInventory : Module
    {
        /// <summary>
        /// Hidden storage. Each entry is its own Item object, and retrieval moves that same object
        /// back into the inventory.
        /// </summary>
        protected List<Item> items = new List<Item>();
        /// <summary>
        /// Limit for unstackable items: StoreItem keeps up to MaxDuplicates + 1 copies, and -1
        /// turns the limit off.
        /// </summary>
        public int MaxDuplicates = 10;

        protected override string GetHelpText()
        {
            return $"Void Inventory:\nV: Switch current Items\nAlt + V: Sort void inventory by name\nCtrl + V: Put all non favorites into void inventory\nAlt + RightClick: Put item into void inventory\n.void maxduplicates (md): Set max duplicate stack count";
        }

        public override void OnInitialize()
        {
            Hotkeys.Add(new Hotkey
            {
                Key = Keys.V,
                InGameOnly = true,
                Action = SwitchInventorySide
            });
            Hotkeys.Add(new Hotkey
            {
                Key = Keys.V,
                Control = true,
                InGameOnly = true,
                Action = QuickStoreItems
            });
            Hotkeys.Add(new Hotkey
            {
                Key = Keys.V,
                Alt = true,
                InGameOnly = true,
                Action = () =>
                {
                    // Replaces the list with a copy ordered by display name. Stack sizes are
                    // unchanged.
                    items = items.OrderBy(i => i.Name).ToList();
                    Utils.ChatMessage($"{items.Count} items have been ordered alphabetically!");
                }
            });
        }

        public override bool OnCommand(string cmd, string[] args)
        {
            if (cmd != ".void") return false;
            if (args.Length < 1)
            {
                Utils.ChatMessage("Missing arguments for .void command!");
                return true;
            }
            switch (args[0])
            {
                case "maxduplicates":
                case "md":
                    {
                        var limit = new ParseableInt();
                        // With no value, the literal 10 is parsed, which restores the starting
                        // limit. An unparsable value breaks out without changing anything, but the
                        // command still counts as handled.
                        if (args.Length < 2) limit.TryParse("10", -1);
                        else if (!limit.TryParse(args[1], 2)) break;
                        MaxDuplicates = (int)limit.Value;

                        Utils.ChatMessage($"Set max duplicate item stacks to {limit.Value}!");
                        break;
                    }

                default:
                    Utils.ChatMessage("Unknown argument for command .void! (" + args[0] + ")");
                    return true;
            }
            return true;
        }

        protected void QuickStoreItems()
        {
            var inv = Main.LocalPlayer.inventory;
            // Only slots 10 to 49 are touched, so the hotbar and anything past the main grid stay
            // put.
            for (int i = 10; i < 50; i++)
            {
                var item = inv[i];
                if (item.IsAir || item.favorited) continue;
                StoreItem(item);
            }
        }

        protected void SwitchInventorySide()
        {
            var inv = Main.LocalPlayer.inventory;
            for (int i = 10; i < 50; i++)
            {
                if (!items.Any()) break;
                var item = inv[i];
                if (item.favorited) continue;
                // Storing first empties the slot and appends the item or merges it into an
                // existing stack. Retrieving index 0 then usually brings an older stored entry
                // into the freed slot. The loop stops once storage is empty.
                if (!item.IsAir) StoreItem(item);
                RetrieveItem(0);
            }
        }

        public bool StoreItem(Item item)
        {
            int similarItems = items.Count(i => i.IsTheSameAs(item));
            // Example with MaxDuplicates 10: with 10 matching copies stored, a new one is
            // accepted. With 11 stored, the new one goes to the trash slot instead, replacing
            // whatever was there.
            if(item.maxStack <= 1 && MaxDuplicates > -1 && similarItems >= MaxDuplicates + 1)
            {
                Utils.LocalPlayer.trashItem = item.Clone();
                item.TurnToAir(false);
                return true;
            }

            foreach (var stored in items)
            {
                if (stored.IsTheSameAs(item))
                {
                    // Moves as much as fits. With 990 of 999 stored and 30 incoming, 9 move and 21
                    // remain for the next matching stack or a new entry.
                    var space = stored.maxStack - stored.stack;
                    if (space > item.stack) space = item.stack;

                    stored.stack += space;
                    item.stack -= space;
                }
                if (item.stack < 1) break;
            }
            if (item.stack > 0)
            {
                // Only the remainder is kept, as a copy, because the source object is turned to
                // air right after.
                items.Add(item.Clone());
            }
            item.TurnToAir(false);
            return true;
        }

        public void RetrieveItem(int index)
        {
            var inv = Main.LocalPlayer.inventory;

            Item stored = items[index];
            // The query is lazy and covers the whole inventory array, not only slots 10 to 49, so
            // matching stacks anywhere are topped up first.
            var same = inv.Where(i => i.IsTheSameAs(stored));

            foreach (var held in same)
            {
                var space = held.maxStack - held.stack;
                if (space > stored.stack) space = stored.stack;

                held.stack += space;
                stored.stack -= space;
                if (stored.stack < 1)
                {
                    stored.TurnToAir(false);
                    items.RemoveAt(index);
                    return;
                }
            }
            // If nothing absorbed the rest, the stored object itself moves into the first empty
            // main slot. With no empty slot, it stays in storage with its reduced stack.
            for (int i = 10; i < 50; i++)
            {
                if (inv[i].IsAir)
                {
                    inv[i] = stored;
                    items.RemoveAt(index);
                    break;
                }
            }
        }

        public override void UpdateEquipsPre(Player player)
        {
            if (player.whoAmI != Main.myPlayer) return;
            // Applies the equipment effect of each item in bank4, for the local player only.
            foreach (Item item in player.bank4.item)
            {
                player.ApplyEquipmentEffect(item);
            }
        }

        public override void UpdateEquipsPost(Player player)
        {
            if (player.whoAmI != Main.myPlayer) return;
            player.IsVoidVaultEnabled = false;
        }

        public override bool GetItem(Player player, Item pickup, GetItemSettings settings)
        {
            if (player.whoAmI != Main.myPlayer) return false;
            int type = pickup.type;
            // Diverts the pickup when its type is already stored or fewer than two of the first 50
            // slots are empty. Otherwise it returns false with the pickup untouched.
            if (items.Any(i => i.type == type) || player.inventory.Take(50).Count(i => i.IsAir) < 2)
            {
                // Stackable pickups first top up every inventory stack of the same type, with a
                // sound and popup for each one visited. The loop stops once nothing is left.
                // Example: picking up 30 wood with a 990/999 stack puts 9 there and stores 21.
                if (pickup.maxStack > 1)
                {
                    foreach (var item in player.inventory)
                    {
                        if (item.type != type) continue;
                        var space = item.maxStack - item.stack;
                        if (space > pickup.stack) space = pickup.stack;

                        item.stack += space;
                        pickup.stack -= space;

                        SoundEngine.PlaySound(pickup.BellaTroCoin ? 38 : 7, (int)player.position.X, (int)player.position.Y, 1, 1f, 0f);
                        PopupText.NewText(PopupTextContext.RegularItemPickup, pickup, space, noStack: false, settings.LongText);
                        if (pickup.stack <= 0)
                        {
                            pickup.TurnToAir(false);
                            return true;
                        }
                    }
                }
                // Cloned first because StoreItem turns the pickup to air, and the popup needs the
                // original stack size.
                var clone = pickup.Clone();
                if (!StoreItem(pickup))
                    return false;
                SoundEngine.PlaySound(clone.BellaTroCoin ? 38 : 7, (int)player.position.X, (int)player.position.Y, 1, 1f, 0f);
                PopupText.NewText(PopupTextContext.ItemPickupToVoidContainer, clone, clone.stack, noStack: false, settings.LongText);
                return true;
            }
            return false;
        }

        public override bool RightClick_ItemSlot(Item[] inv, int context, int slot)
        {
            // Acts only on a right click with left Alt held. Air and favorited slots still consume
            // the click but store nothing.
            if (!Main.mouseRight) return false;
            if (!Main.keyState.IsKeyDown(Keys.LeftAlt)) return false;
            var item = inv[slot];
            if (item.IsAir || item.favorited) return true;
            var clone = item.Clone();
            if (StoreItem(item))
            {
                Utils.ChatMessage($"Stored {clone.stack}x {clone.Name} into the nothingness");
            }
            return true;
        }

    }
}
