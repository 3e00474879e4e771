/*
 * Builds text for hover overlays and item tooltips. It produces a multi-line dump of a tile's
 * block, wall, paint, liquid and wiring state, and a dump of an NPC's stats, AI slots and target.
 * It also fills in extra tooltip lines for items and provides chat commands that toggle each
 * display flag. Names come from the game's ID search tables, and item use styles come from an
 * IdNameSearch built over ItemUseStyleID. ShowIDs also decides whether numeric ID suffixes appear
 * in the item lines and in IdSuffix. The string builders only read their argument and the static
 * flags, while AddExtraItemInfoLines writes into the caller's tooltip array and line counter.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;
using Terraria.Localization;

namespace IxbeLia.Rendering
{
    /// <summary>
    /// Text information displayed on hover overlays.
    /// </summary>
    public static class InfoOverlays
    {
        /// <summary>
        /// Built once when the type initializes and shared by UseStyleName and the tooltip lines.
        /// It maps the int constants of ItemUseStyleID to their names.
        /// </summary>
        private static readonly IdNameSearch _useStyleSearch = IdNameSearch.Create(typeof(ItemUseStyleID), typeof(int));

        /// <summary>
        /// Besides its own overlay, ShowIDs changes the output of IdSuffix and
        /// AddExtraItemInfoLines.
        /// </summary>
        [Setting("ShowDataIds", Remembered = true)] public static bool ShowIDs;
        [Setting("SeeTileData", Remembered = true)] public static bool SeeTileData;
        [Setting("ShowDroppedItemOwner", Remembered = true)] public static bool ShowItemOwner;
        [Setting("ShowExtraItemData", Remembered = true)] public static bool ExtraItemInfo;
        [Setting("ShowExtraNpcInfo", Remembered = true)] public static bool SeeNpcData;

        /// <summary>
        /// Each line appears only when it applies: block lines need HasTile, wall lines need
        /// WallType above 0, and the liquid line needs LiquidAmount above 0. A cell with no block,
        /// wall, liquid, wire or actuator yields an empty string.
        /// </summary>
        public static string TileDataString(Tile tile)
        {
            List<string> lines = new List<string>();
            if (tile.HasTile)
                lines.Add(string.Format("Tile Name: {0} (ID: {1})", TileID.Search.GetName(tile.TileType), tile.TileType));
            if (tile.WallType > 0)
                lines.Add(string.Format("Wall Name: {0} (ID: {1})", WallID.Search.GetName(tile.WallType), tile.WallType));
            if (tile.HasTile)
                lines.Add(string.Format("Tile FrameX: {0}, Tile FrameY: {1}", tile.TileFrameX, tile.TileFrameY));
            if (tile.HasTile)
                lines.Add(string.Format("Tile Paint: {0} (ID: {1})", PaintID.Search.GetName(tile.TileColor), tile.TileColor));
            if (tile.WallType > 0)
                lines.Add(string.Format("Wall Paint: {0} (ID: {1})", PaintID.Search.GetName(tile.WallColor), tile.WallColor));
            if (tile.HasTile)
                lines.Add(string.Format("Invisble Tile: {0}", tile.IsTileInvisible));
            if (tile.WallType > 0)
                lines.Add(string.Format("Invisible Wall: {0}", tile.IsWallInvisible));
            if (tile.HasTile)
                lines.Add(string.Format("Fullbright Tile: {0}", tile.IsTileFullbright));
            if (tile.WallType > 0)
                lines.Add(string.Format("Fullbright Wall: {0}", tile.IsWallFullbright));
            // LiquidAmount is shown out of 255, so a half-filled cell might read "Amount:
            // 128/255".
            if (tile.LiquidAmount > 0)
                lines.Add(string.Format("Liquid: {0}, Amount: {1}/255", LiquidID.Search.GetName(tile.LiquidType), tile.LiquidAmount));

            // Wire colors are always listed in the order red, blue, green, yellow. For example,
            // red plus yellow yields "Wires: Red, Yellow", and with no wires the string stays
            // empty and the line is skipped.
            List<string> wireColors = new List<string>();
            string wires = "";
            if (tile.RedWire) wireColors.Add("Red");
            if (tile.BlueWire) wireColors.Add("Blue");
            if (tile.GreenWire) wireColors.Add("Green");
            if (tile.YellowWire) wireColors.Add("Yellow");
            if (wireColors.Count > 0)
                wires = string.Join(", ", wireColors);
            if (wires != "")
                lines.Add("Wires: " + wires);
            // This line is only added when HasActuator is true, so it always reads True. It can
            // appear even on a cell with no block.
            if (tile.HasActuator)
                lines.Add(string.Format("Has Actuator: {0}", tile.HasActuator));
            // Actuated is reported as the negation of HasUnactuatedTile, and only when a block is
            // present.
            if (tile.HasTile)
                lines.Add(string.Format("Is Tile Actuated: {0}", !tile.HasUnactuatedTile));

            // Lines are joined with "\n" and there is no trailing newline.
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Zero, negative and unknown IDs all return "None". Otherwise the name comes from the
        /// ItemUseStyleID table.
        /// </summary>
        public static string UseStyleName(int useStyle)
        {
            if (useStyle <= 0 || !_useStyleSearch.ContainsId(useStyle))
                return "None";
            return _useStyleSearch.GetName(useStyle);
        }

        /// <summary>
        /// Four lines are always present, and the money lines appear only when their value is
        /// positive. The three AI slots and the friendly flag then always follow. The string starts
        /// with "\n", so it begins on its own line after whatever the caller puts in front of it.
        /// </summary>
        public static string NpcDataString(NPC npc)
        {
            List<string> lines = new List<string>
            {
                "Internal Name: " + NPCID.Search.GetName(npc.netID),
                "Index: " + npc.whoAmI.ToString(),
                "Defense: " + npc.defense.ToString(),
                "AI Style: " + npc.aiStyle.ToString()
            };
            if (npc.value > 0f)
                lines.Add("Value (Money): " + npc.value.ToString());
            if (npc.extraValue > 0f)
                lines.Add("Extra Value (Money): " + npc.extraValue.ToString());
            lines.Add("AI[0]: " + npc.ai[0].ToString());
            lines.Add("AI[1]: " + npc.ai[1].ToString());
            lines.Add("AI[2]: " + npc.ai[2].ToString());
            lines.Add("Friendly: " + npc.friendly.ToString());
            // A target of 255 is excluded from both target lines. NPC targets are looked up
            // through TranslatedTargetIndex, not the raw target field.
            if (npc.HasPlayerTarget && npc.target != 255)
                lines.Add("Target Player: " + Main.player[npc.target].name + " (" + npc.target.ToString() + ")");
            if (npc.HasNPCTarget && npc.target != 255)
                lines.Add("Target NPC: " + Main.npc[npc.TranslatedTargetIndex].FullName + " (" + npc.TranslatedTargetIndex.ToString() + ")");
            if (npc.dontTakeDamage)
                lines.Add("Doesn't Take Damage: " + npc.dontTakeDamage.ToString());
            return "\n" + string.Join("\n", lines);
        }

        /// <summary>
        /// Lines are written into toolTipLine starting at index numLines, and numLines advances
        /// past each one. Nothing is written when the option is off, the game menu is open, or the
        /// array is null.
        /// </summary>
        public static void AddExtraItemInfoLines(Item item, string[] toolTipLine, ref int numLines)
        {
            if (!ExtraItemInfo || Main.gameMenu || toolTipLine == null)
                return;

            List<string> lines = new List<string>
            {
                "Internal Name: " + ItemID.Search.GetName(item.type)
            };
            // Timing and use style are listed only for items whose use style exists in the
            // ItemUseStyleID table.
            if (item.useStyle > 0 && _useStyleSearch.ContainsId(item.useStyle))
            {
                lines.Add("Use Time: " + item.useTime.ToString());
                lines.Add("Animation Time: " + item.useAnimation.ToString());
                lines.Add("Use Style: " + _useStyleSearch.GetName(item.useStyle) + (ShowIDs ? " (ID: " + item.useStyle.ToString() + ")" : ""));
            }
            // The range checks keep the search tables from being queried with IDs outside their
            // tables. Values of -1 or below, or at or above Count, are skipped.
            if (item.createTile > -1 && item.createTile < TileID.Count)
                lines.Add("Creates Tile: " + TileID.Search.GetName(item.createTile) + (ShowIDs ? " (ID: " + item.createTile.ToString() + ")" : ""));
            if (item.createWall > -1 && item.createWall < WallID.Count)
                lines.Add("Creates Wall: " + WallID.Search.GetName(item.createWall) + (ShowIDs ? " (ID: " + item.createWall.ToString() + ")" : ""));
            // Only projectile IDs from 2 up to ProjectileID.Count - 1 are listed. Each shows its
            // display name, then its internal name, then optionally the ID.
            if (item.shoot > 1 && item.shoot < ProjectileID.Count)
                lines.Add("Shoots Projectile: " + Lang.GetProjectileName(item.shoot).Value + " (" + ProjectileID.Search.GetName(item.shoot) + ")" + (ShowIDs ? " (ID: " + item.shoot.ToString() + ")" : ""));
            if (item.buffType > 0 && item.buffType < BuffID.Count)
                lines.Add("Adds Buff: " + Lang.GetBuffName(item.buffType) + " (" + BuffID.Search.GetName(item.buffType) + ")" + (ShowIDs ? " (ID: " + item.buffType.ToString() + ")" : ""));

            // Writing stops once the array is full, and any remaining lines are dropped. For
            // example, with length 20, numLines 18 and four lines, two are written and numLines
            // ends at 20.
            foreach (string line in lines)
            {
                if (numLines >= toolTipLine.Length)
                    return;
                toolTipLine[numLines] = line;
                numLines++;
            }
        }

        /// <summary>
        /// For ID 5 this returns " (ID: 5)" when ShowIDs is on, otherwise an empty string.
        /// </summary>
        public static string IdSuffix(int id)
        {
            if (!ShowIDs)
                return "";
            return " (ID: " + id.ToString() + ")";
        }

        /// <summary>
        /// Each command handler flips one flag and reports the new state in chat. Remembered
        /// settings keep the flipped value as they would any other change.
        /// </summary>
        internal static void ShowItemOwnerCommand(CommandContext command)
        {
            ShowItemOwner = !ShowItemOwner;
            ClientChat.Info(ShowItemOwner ? "Items now show who they are reserved for when you point at them." : "Items no longer show who they are reserved for.");
        }

        internal static void ShowIdsCommand(CommandContext command)
        {
            // Flipping ShowIDs also changes the suffixes in item tooltips on their next build.
            ShowIDs = !ShowIDs;
            ClientChat.Info("Show IDs " + (ShowIDs ? "en" : "dis") + "abled.");
        }

        internal static void ExtraItemInfoCommand(CommandContext command)
        {
            // Takes effect the next time AddExtraItemInfoLines runs for a tooltip.
            ExtraItemInfo = !ExtraItemInfo;
            ClientChat.Info("Extra item information " + (ExtraItemInfo ? "en" : "dis") + "abled.");
        }

        internal static void SeeNpcDataCommand(CommandContext command)
        {
            // The message describes the flag as applying to the NPC under the mouse.
            SeeNpcData = !SeeNpcData;
            ClientChat.Info("Extra NPC information on the moused over NPC " + (SeeNpcData ? "en" : "dis") + "abled.");
        }

        internal static void SeeTileDataCommand(CommandContext command)
        {
            // The message describes the flag as applying to the tile under the mouse cursor.
            SeeTileData = !SeeTileData;
            ClientChat.Info("Tile information on the mouse cursor " + (SeeTileData ? "en" : "dis") + "abled.");
        }
    }
}
