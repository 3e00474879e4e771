/*
 * Parses chat commands that create items, give buffs, heal through heart pickups, copy another
 * player's character and set item-related switches kept in public static fields. Item and buff
 * arguments are resolved by id or by name, and a result is used only when exactly one match
 * remains; with several matches, up to 20 are listed and nothing happens. Every item drop,
 * including heart pickups, goes through SpawnItem. The toggle and setting commands only write the
 * static fields, and they report the new value in chat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Community;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
    /// <summary>
    /// Item, buff and heal commands plus a few item toggles. Items are only created in a single player world.
    /// </summary>
    public static class ItemTools
    {
        /// <summary>
        /// Public switches that the commands below flip or set; other code reads them as plain
        /// static state.
        /// </summary>
        public static bool KeepDeprecatedItems = true;
        public static bool ReflectAllMyProjectiles;
        public static bool UnlimitedRopeSnakes;
        public static bool UnlimitedIce;
        public static bool RopeSnakeHeightOverride;
        public static int CustomRopeSnakeHeight;

        // Zenith projectile item (-1 = off)
        public static int ZenithItem = -1;

        /// <summary>Fished up item override (0 = off).</summary>
        public static int FishItem;

        /// <summary>Resolves an item from an id or its name (exact match first, then substring).</summary>
        public static List<int> SearchItems(string query)
        {
            // A numeric query is never looked up by name: an id from 1 to ItemID.Count - 1 gives
            // one result, and anything else gives an empty list.
            List<int> results = new List<int>();
            if (int.TryParse(query, out int id))
            {
                if (id > 0 && id < ItemID.Count) results.Add(id);
                return results;
            }
            string normalized = RainbowText.Normalize(query);
            // Internal item names have no spaces, so they are compared with this space-free form
            // of the query.
            string plain = normalized.Replace(" ", "");

            // Partial matches are kept apart so that any exact match hides them.
            List<int> partial = new List<int>();
            for (int type = 1; type < ItemID.Count; type++)
            {
                string name = RainbowText.Normalize(Lang.GetItemNameValue(type));
                // Items without an internal name get an empty string, and the Length check below
                // keeps that from counting as a substring match.
                string internal_ = ItemID.Search.TryGetName(type, out string raw) ? raw.ToLowerInvariant() : "";
                if (name == normalized || internal_ == plain)
                    results.Add(type);
                else if (name.Contains(normalized) || (internal_.Length > 0 && internal_.Contains(plain)))
                    partial.Add(type);
            }
            // Partial matches are used only when nothing matched exactly, so an exact name hit
            // returns just the exact hits.
            if (results.Count == 0) results.AddRange(partial);
            return results;
        }

        /// <summary>
        /// Gives the local player one buff, chosen by id or name, for a number of seconds or
        /// permanently; the default is 30 seconds.
        /// </summary>
        internal static void BuffCommand(CommandContext command)
        {
            string[] args = command.Parts;
            if (args.Length < 2)
            {
                ClientChat.Error("Usage: .buff <id or name> [seconds, -1 = permanent]");
                return;
            }
            var parts = ChatCommands.SplitArguments(string.Join(" ", args.Skip(1)));
            int seconds = 30;
            // A trailing number counts as the duration only when there is more than one argument,
            // so ".buff 5" looks up buff 5 and does not set 5 seconds.
            if (parts.Count > 1 && int.TryParse(parts[parts.Count - 1], out int parsedSeconds))
            {
                seconds = parsedSeconds;
                parts.RemoveAt(parts.Count - 1);
            }
            string query = string.Join(" ", parts);

            List<int> matches = new List<int>();
            if (int.TryParse(query, out int id))
            {
                if (id > 0 && id < BuffID.Count) matches.Add(id);
            }
            else
            {
                string normalized = RainbowText.Normalize(query);
                for (int type = 1; type < BuffID.Count; type++)
                {
                    string name = RainbowText.Normalize(Lang.GetBuffName(type));
                    // An exact display-name match throws away all partial matches found so far and
                    // ends the search.
                    if (name == normalized) { matches = new List<int> { type }; break; }
                    // Unlike SearchItems, the internal buff name must equal the space-free query;
                    // a substring of it is not enough.
                    if (name.Contains(normalized) || (BuffID.Search.TryGetName(type, out string raw) && raw.ToLowerInvariant() == normalized.Replace(" ", "")))
                        matches.Add(type);
                }
            }

            // With several matches, the first 20 are listed on one line with a count of the rest,
            // and no buff is given.
            if (matches.Count == 0) { ClientChat.Error($"No buff matches '{query}'."); return; }
            if (matches.Count > 1)
            {
                ClientChat.Notice($"Buffs matching '{query}':");
                ClientChat.Notice(string.Join("  ", matches.Take(20).Select(b => $"{Lang.GetBuffName(b)} ({b})")) + (matches.Count > 20 ? $"  ... +{matches.Count - 20}" : ""));
                return;
            }

            int buff = matches[0];
            // Seconds become game ticks at 60 per second, so 5 seconds gives 300; zero is raised
            // to 1 second, and any negative value takes the fixed long duration and the permanent
            // flag.
            int duration = seconds < 0 ? 108000000 : Math.Max(1, seconds) * 60;
            if (BuffTools.Give(buff, duration, seconds < 0))
                ClientChat.Info($"Added buff {Lang.GetBuffName(buff)}{(seconds < 0 ? " permanently." : $" for {seconds} second{(seconds == 1 ? "" : "s")}.")}");
            else
                ClientChat.Error($"Failed to add buff {Lang.GetBuffName(buff)}.");
        }

        /// <summary>.i - spawn one or many items at the mouse cursor with an optional stack, prefix and owner.</summary>
        internal static void ItemCommand(CommandContext command)
        {
            // The text after the leading command character is split into arguments, so args[0] is
            // the command word itself.
            List<string> args = ChatCommands.SplitArguments(command.Text.Substring(1));
            // [0] code, [1] name/id + optional trailing owner, rest = [stack [prefix]] [owner] [-c count]
            if (args.Count < 2)
            {
                ClientChat.Error("Usage: .i \"name or id\" [stack] [prefix] [\"player\"] [-c count]");
                return;
            }

            string query = args[1];
            List<string> numbers = args.Skip(2).ToList();

            int times = 1;
            // "-c N" can appear anywhere after the name and sets how many times the spawn repeats;
            // if N is missing or not a number, only "-c" is removed.
            int count = numbers.IndexOf("-c");
            if (count >= 0)
            {
                if (count + 1 < numbers.Count && int.TryParse(numbers[count + 1], out int t))
                {
                    times = t;
                    numbers.RemoveAt(count + 1);
                }
                numbers.RemoveAt(count);
            }

            string targetName = null;
            // && binds tighter than ||, so a non-numeric last value is always taken as the player,
            // and with three values the third is taken even when it is a number: "dirt 10 5" gives
            // stack 10 and prefix 5, while "dirt 10 5 3" targets player "3".
            if (numbers.Count > 0 && !int.TryParse(numbers[numbers.Count - 1], out _) || numbers.Count == 3)
            {
                targetName = numbers[numbers.Count - 1];
                numbers.RemoveAt(numbers.Count - 1);
            }

            int stack = 1, prefix = 0;
            // A failed parse leaves 0, and the clamp below then turns a stack of 0 into 1.
            if (numbers.Count > 0) int.TryParse(numbers[0], out stack);
            if (numbers.Count > 1) int.TryParse(numbers[1], out prefix);

            List<int> matches = SearchItems(query);
            if (matches.Count == 0) { ClientChat.Error($"No item matches '{query}'."); return; }
            if (matches.Count > 1)
            {
                ClientChat.Notice($"Items matching '{query}':");
                foreach (var group in matches.Take(20).Select((v, i) => new { v, i }).GroupBy(x => x.i / 4, x => x.v))
                    ClientChat.Notice(string.Join("  ", group.Select(m => $"[i:{m}] {Lang.GetItemNameValue(m)} ({m})")));
                if (matches.Count > 20) ClientChat.Error($"... and {matches.Count - 20} more.");
                return;
            }

            int itemType = matches[0];
            // The clamps bound the work: at most 400 repeats of at most 999999 items each.
            stack = Utils.Clamp(stack, 1, 999999);
            prefix = Utils.Clamp(prefix, 0, PrefixID.Count - 1);
            times = Utils.Clamp(times, 1, 400);

            Player target = Main.LocalPlayer;
            if (targetName != null)
            {
                target = ChatTools.FindPlayer(targetName, out string findError);
                if (target == null) { ClientChat.Error(findError); return; }
            }

            // With a named player, items drop 32 units above that player's centre; otherwise they
            // drop at the mouse.
            Vector2 spawn = targetName != null ? target.Center - new Vector2(0, 32) : Main.MouseWorld;

            long total = 0;
            // Items without a content sample use 9999 as their largest stack, and Math.Max keeps
            // this at least 1 so the loop below always ends.
            int maxStack = Math.Max(1, ContentSamples.ItemsByType.TryGetValue(itemType, out Item sample) ? sample.maxStack : 9999);
            for (int t = 0; t < times; t++)
            {
                // Repeated spawns get a random push: x from -3 to 3 and y from -6 to -2, so the
                // drops scatter upward; a single spawn falls straight down.
                Vector2 velocity = times > 1 ? new Vector2(Main.rand.NextFloat() * 6 - 3, Main.rand.NextFloat() * 4 - 6) : Vector2.Zero;
                int remaining = stack;
                while (remaining > 0)
                {
                    // Large stacks are split into full drops plus a remainder: 2500 with a largest
                    // stack of 999 gives 999, 999 and 502, and total counts all 2500.
                    int chunk = Math.Min(remaining, maxStack);
                    SpawnItem(itemType, chunk, prefix, spawn, velocity);
                    total += chunk;
                    remaining -= Math.Min(remaining, maxStack);
                }
            }

            // The chat tag shows the item icon, with the total count when more than one was
            // spawned.
            string glyph = total > 1 ? $"[i/s{total}:{itemType}]" : $"[i:{itemType}]";
            ClientChat.Info($"Spawned {glyph} {Lang.GetItemNameValue(itemType)}{(prefix > 0 ? $" [{Lang.prefix[prefix].Value}]" : "")}{(times > 1 ? $" (x{times} times)" : "")}{(targetName != null ? $" on {target.name}" : " at the cursor")}.");
        }

        internal static void HealCommand(CommandContext command)
        {
            // Skip(1) drops the command word, leaving an optional player name and an optional
            // heart count.
            var args = ChatCommands.SplitArguments(command.Text.Substring(1)).Skip(1).ToList();
            int hearts = 50;
            // A lone number counts as the heart count only when no player has that name: ".heal 7"
            // gives 7 hearts, unless a player is named "7", and then that player gets 50.
            if (args.Count > 0 && int.TryParse(args[args.Count - 1], out int parsedHearts))
            {
                // Numeric amount afterwards, OR a player literally named with a number.
                if (args.Count > 1 || ChatTools.FindPlayer(args[0], out _) == null)
                {
                    hearts = parsedHearts;
                    args.RemoveAt(args.Count - 1);
                }
            }
            // The default is 50 hearts, and every amount is clamped to 1 through 400 pickups.
            hearts = Utils.Clamp(hearts, 1, 400);

            Player target = Main.LocalPlayer;
            // Whatever arguments remain are joined with spaces to form the player name; with none
            // left, the local player is healed.
            if (args.Count > 0)
            {
                string query = string.Join(" ", args);
                target = ChatTools.FindPlayer(query, out string findError);
                if (target == null) { ClientChat.Error(findError); return; }
            }
            Heal(target, hearts);
        }

        // .heal: spawns one heart pickup (item 58) per heart just above the player
        internal static void Heal(Player player, int hearts)
        {
            // Pickups start 32 units above the player's centre, and each one gets the same random
            // upward scatter as repeated item spawns.
            Vector2 spawn = player.Center - new Vector2(0, 32);
            for (int i = 0; i < hearts; i++)
                SpawnItem(58, 1, 0, spawn, new Vector2(Main.rand.NextFloat() * 6 - 3, Main.rand.NextFloat() * 4 - 6));
            ClientChat.Info($"Healing {(player.whoAmI == Main.myPlayer ? "you" : player.name)} with [i/s{hearts}:58] {hearts} hearts.");
        }

        /// <summary>Creates an item in a single player world.</summary>
        internal static void SpawnItem(int type, int stack, int prefix, Vector2 position, Vector2 velocity)
        {
            // Outside single player, nothing is created.
            if (Main.netMode != NetmodeID.SinglePlayer) return;

            int index = Item.NewItem(Main.LocalPlayer.GetItemSource_Misc(0), position, type, stack, prefix, NewItemOwnership.None, velocity, null, false);
            // The returned slot is checked against the item array size before its velocity is set
            // again to the requested value.
            if (index >= 0 && index < Main.maxItems)
                Main.item[index].velocity = velocity;
        }

        /// <summary>
        /// Copies chosen parts of another player's character onto the local player, or brings back
        /// the player's own character.
        /// </summary>
        internal static void WearCommand(CommandContext command)
        {
            string[] args = command.Parts;
            if (args.Length < 2)
            {
                ClientChat.Error("Usage: .wear <player name|index> [look|inv|gear|stats|all]   .wear restore");
                return;
            }
            // "restore" and "off" are both accepted, in any case, and only act while a copied
            // character is being worn.
            if (args[1].Equals("restore", StringComparison.OrdinalIgnoreCase) || args[1].Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                if (!CharacterPresets.Wearing) { ClientChat.Notice("You are already wearing your own character."); return; }
                CharacterPresets.Restore(false);
                return;
            }

            WearParts parts = WearParts.All;
            string query = args[1];
            if (args.Length > 2)
            {
                WearParts? selected;
                // A recognised last word picks which parts to copy, and every word between it and
                // the command makes up the name; an unknown last word is kept as part of the name:
                // ".wear Some Player look" copies only the look of "Some Player".
                switch (args[args.Length - 1].ToLowerInvariant())
                {
                    case "look": case "appearance": selected = WearParts.Look; break;
                    case "inv": case "inventory": selected = WearParts.Inventory; break;
                    case "gear": case "equipment": selected = WearParts.Equipment; break;
                    case "stats": selected = WearParts.Stats; break;
                    case "all": selected = WearParts.All; break;
                    default: selected = null; break;
                }
                if (selected.HasValue)
                {
                    parts = selected.Value;
                    query = string.Join(" ", args, 1, args.Length - 2);
                }
                else query = string.Join(" ", args, 1, args.Length - 1);
            }

            Player target = CharacterPresets.FindOnline(query);
            // The local player can't be copied, so a match on yourself gets the same error as no
            // match.
            if (target == null || target == Main.LocalPlayer) { ClientChat.Error($"No other player matches '{query}'."); return; }
            CharacterPresets.Wear(target, parts, target.name);
        }

        /// <summary>.fish [item id] - override what is hooked; without an id the override is turned off.</summary>
        internal static void FishItemCommand(CommandContext command)
        {
            if (command.Parts.Length > 1)
            {
                // Only ids from 1 to ItemID.Count - 1 are stored; 0 means off and is set only by
                // giving no argument.
                if (int.TryParse(command.Parts[1], out int item) && item > 0 && item < ItemID.Count)
                {
                    FishItem = item;
                    ClientChat.Info($"{Lang.GetItemNameValue(item)} (ID {item}) will now be fished up every time you reel in.");
                }
                else ClientChat.Error("Invalid Item ID.");
            }
            else
            {
                FishItem = 0;
                ClientChat.Info("No longer overriding fished up items.");
            }
        }

        /// <summary>.zenithitem - 0 or an invalid id shows the default blank-weapon texture, -1 turns it off.</summary>
        internal static void ZenithItemCommand(CommandContext command)
        {
            if (command.Parts.Length > 1)
            {
                // Any integer from -1 upward is stored, including 0 and ids past ItemID.Count;
                // those two cases only get a warning that a fallback texture will be drawn.
                if (int.TryParse(command.Parts[1], out int item) && item >= -1)
                {
                    ZenithItem = item;
                    if (item == -1) ClientChat.Info("Zenith projectile item modifier disabled.");
                    else if (item == 0 || item >= ItemID.Count)
                        ClientChat.Error($"Zenith projectile's displayed item set to ID {item}. It is not a valid item, a fallback texture will be used.");
                    else ClientChat.Info($"Zenith projectile's displayed item set to {Lang.GetItemNameValue(item)} (ID: {item}).");
                }
                else ClientChat.Error("Invalid item ID.");
            }
            else
            {
                // With no argument, the current value is shown, with "?" in place of a name when
                // it is 0 or out of range.
                ClientChat.Info(ZenithItem == -1 ? "No Zenith projectile item override (-1)."
                    : $"Current Zenith projectile item override: {(ZenithItem > 0 && ZenithItem < ItemID.Count ? Lang.GetItemNameValue(ZenithItem) : "?")} (ID: {ZenithItem}).");
            }
        }

        /// <summary>
        /// This command and the next two flip a switch on each call and print its new state.
        /// </summary>
        internal static void ReflectAllCommand(CommandContext command)
        {
            ReflectAllMyProjectiles = !ReflectAllMyProjectiles;
            ClientChat.Info(ReflectAllMyProjectiles ? "All your projectiles will now be reflected." : "Your projectiles will no longer be reflected.");
        }

        internal static void UnlimitedSnakeRopesCommand(CommandContext command)
        {
            UnlimitedRopeSnakes = !UnlimitedRopeSnakes;
            ClientChat.Info($"Unlimited Snake Ropes {(UnlimitedRopeSnakes ? "en" : "dis")}abled.");
        }

        internal static void InFIceCommand(CommandContext command)
        {
            UnlimitedIce = !UnlimitedIce;
            ClientChat.Info($"Unlimited Magical Ice {(UnlimitedIce ? "en" : "dis")}abled.");
        }

        internal static void SnakeHCommand(CommandContext command)
        {
            if (command.Parts.Length > 1)
            {
                // The height must lie from 0 up to the world height in tiles; 0 turns the override
                // off.
                if (int.TryParse(command.Parts[1], out int height) && height >= 0 && height < Main.maxTilesY)
                {
                    CustomRopeSnakeHeight = height;
                    // The flag is derived from the height, so a stored height of 0 always means no
                    // override.
                    RopeSnakeHeightOverride = height > 0;
                    ClientChat.Info(height > 0 ? $"Custom Snake Rope height set to {height}" : "Custom Snake Rope height disabled.");
                }
                else ClientChat.Error("Invalid Snake Rope height.");
            }
            else ClientChat.Info($"Current Snake Rope height: {CustomRopeSnakeHeight}");
        }
    }
}
