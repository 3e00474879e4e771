/*
 * Adds lines to the game's item tooltip. For a marked item, Add first lets ReplaceInfo rebuild the
 * lines from the mark's Info template through Fill, then appends the description, the maker and
 * the net-id line, each guarded so slots stay free for the lines after it. GameInfoTemplate goes
 * the other way: it runs the game's tooltip builder with GameInfoOnly set so Add does nothing,
 * then uses Swap to put placeholders back where the item's current stats appear, giving a starting
 * Info text.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;
using Terraria.Localization;
using IxbeLia.Community;
using IxbeLia.Languages;

namespace IxbeLia.Items
{
    /// <summary>
    /// Extra tooltip lines for marked items: the mark's [info] template,
    /// its description, its maker and how others see it.
    /// </summary>
    public static class ItemTooltip
    {
        public static void Add(Item item, string[] lines, Color[] colors, ref int count)
        {
            // Returns at once while GameInfoOnly is set, so the lines gathered by GameInfoTemplate
            // hold only the game's own text.
            if(item == null || item.IsAir || lines == null || GameInfoOnly)
                return;

            var mark = item.bellatroMark;

            if(mark != null && !string.IsNullOrEmpty(mark.Info) && colors != null)
                ReplaceInfo(item, mark, lines, colors, ref count);

            if(mark != null)
            {
                // Description lines stop at lines.Length - 3, leaving room for the maker line and
                // the net-id line; blank lines are dropped.
                if(!string.IsNullOrWhiteSpace(mark.Description))
                    foreach(var description in mark.Description.Split('\n'))
                        if(!string.IsNullOrWhiteSpace(description) && count < lines.Length - 3)
                            lines[count++] = ChatColor.Colorize(description, new Color(215, 205, 240));

                var color = TagArt.ColorOf(mark.Tag);
                // MadeByMe needs a non-zero id equal to this client's, so imported designs with
                // CreatorId 0 always show a name.
                var made = mark.MadeByMe ? L10n.T("Made by you") : L10n.F("Made by {0}", mark.CreatorName);
                if(count < lines.Length - 2)
                    lines[count++] = ChatColor.Colorize(made, Color.Lerp(color, Color.White, 0.25f));

                // Only a NetId inside the game's item range gets a line, naming that item in the
                // current language.
                if(mark.NetId > ItemID.None && mark.NetId < ItemID.Count && count < lines.Length - 1)
                    lines[count++] = ChatColor.Colorize(L10n.F("Others see it as {0}", Lang.GetItemNameValue(mark.NetId)), new Color(150, 160, 185));

                // Marked items end here; the line below is only for unmarked special items.
                return;
            }

            if(item.type == 6196 || item.type == 6200 || ItemID.Sets.CustomClientItem[item.type])
                if(count < lines.Length - 1)
                    lines[count++] = ChatColor.Colorize(L10n.T("Taken from ZazaMod"), Color.Lerp(TagArt.ColorOf(TagArt.Green), Color.White, 0.25f));
        }

        /// <summary>
        /// The game's own tooltip lines for the item, one per line, with the
        /// stats that lead a line swapped for their placeholders.
        /// </summary>
        public static string GameInfoTemplate(Item item)
        {
            // Sixty slots for the game's lines; count starts at 1 and the loop below starts there
            // too, so slot 0 is never part of the template.
            var lines = new string[60];
            var colors = new Microsoft.Xna.Framework.Color[60];
            var count = 1;

            var level = -1;
            GameInfoOnly = true;
            try
            {
                Main.MouseText_DrawItemTooltip_GetLinesInfo(item, ref level, item.knockBack, ref count, lines, colors);
            }
            catch
            {
                // A failing builder leaves count at 1, which makes the template empty.
                count = 1;
            }
            finally
            {
                // Cleared in finally so a throw cannot leave Add disabled.
                GameInfoOnly = false;
            }

            // A blank mark is enough here, since none of the swapped placeholders read the mark.
            var mark = new ItemMark();
            var template = new StringBuilder();
            for(var i = 1; i < count; i++)
            {
                var line = lines[i] ?? "";
                // Each Swap looks for the item's current value as text. With damage 42, "42 melee
                // damage" becomes "{damage} melee damage"; with 4 crit, "4% critical strike
                // chance" becomes "{crit}% critical strike chance".
                line = Swap(line, Fill(item, mark, "{damage}"), "{damage}", true);
                line = Swap(line, Fill(item, mark, "{crit}") + "%", "{crit}%", true);
                line = Swap(line, Fill(item, mark, "{defense}"), "{defense}", true);
                // Mana sits mid-line, so it is matched anywhere with a space on each side: with
                // mana 10, "Uses 10 mana" becomes "Uses {mana} mana".
                line = Swap(line, " " + Fill(item, mark, "{mana}") + " ", " {mana} ", false);
                line = Swap(line, Fill(item, mark, "{pick}") + "%", "{pick}%", true);
                line = Swap(line, Fill(item, mark, "{axe}") + "%", "{axe}%", true);
                line = Swap(line, Fill(item, mark, "{hammer}") + "%", "{hammer}%", true);
                if(template.Length > 0)
                    template.Append('\n');
                template.Append(line);
            }
            return template.ToString();
        }

        /// <summary>
        /// Puts the placeholder where the value stood, skipping empty and zero
        /// values; with atStart only where the line begins with the value as a
        /// number of its own.
        /// </summary>
        static string Swap(string line, string what, string with, bool atStart)
        {
            // Empty and zero values are skipped, so a stat the item does not use never replaces a
            // stray 0 in the text.
            if(what.Trim().Length == 0 || what.Trim() == "0" || what.Trim() == "0%")
                return line;
            var at = line.IndexOf(what, StringComparison.Ordinal);
            if(at < 0)
                return line;
            // With atStart, the value must open the line and not run into another digit: damage 4
            // against "45 ranged damage" is left alone because "5" follows.
            if(atStart && (at != 0 || (line.Length > what.Length && char.IsDigit(line[what.Length]))))
                return line;
            // Only the first occurrence is replaced.
            return line.Substring(0, at) + with + line.Substring(at + what.Length);
        }

        /// <summary>
        /// Fills the placeholders in one line from the live item.
        /// </summary>
        public static string Fill(Item item, ItemMark mark, string line)
        {
            // A line with no brace is returned unchanged without reading the item.
            if(line.IndexOf('{') < 0)
                return line;

            var owner = Main.LocalPlayer;
            var filled = new StringBuilder(line);
            filled.Replace("{name}", item.AffixName());
            // With a local player, damage, crit and mana include that player's modifiers;
            // otherwise the item's raw fields are used.
            filled.Replace("{damage}", (owner != null ? owner.GetWeaponDamage(item) : item.damage).ToString());
            // Crit comes from the player only for items that deal damage.
            filled.Replace("{crit}", (owner != null && item.damage > 0 ? owner.GetWeaponCrit(item) : item.crit).ToString());
            // Rounded to one place with the invariant culture, so 6.54 shows as "6.5" with a point
            // whatever the locale.
            filled.Replace("{knockback}", Math.Round(item.knockBack, 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
            filled.Replace("{usetime}", item.useTime.ToString());
            filled.Replace("{useanimation}", item.useAnimation.ToString());
            filled.Replace("{mana}", (owner != null ? (int)(item.mana * owner.manaCost) : item.mana).ToString());
            filled.Replace("{defense}", item.defense.ToString());
            filled.Replace("{velocity}", Math.Round(item.shootSpeed, 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Never shown below 1.
            filled.Replace("{shots}", Math.Max(1, (int)item.timesToShoot).ToString());
            filled.Replace("{heal}", item.healLife.ToString());
            filled.Replace("{healmana}", item.healMana.ToString());
            filled.Replace("{pick}", item.pick.ToString());
            // Five times the stored axe value, the same figure GameInfoTemplate matches for
            // "{axe}%".
            filled.Replace("{axe}", (item.axe * 5).ToString());
            filled.Replace("{hammer}", item.hammer.ToString());
            filled.Replace("{range}", item.tileBoost.ToString());
            filled.Replace("{rarity}", item.rare.ToString());
            filled.Replace("{stack}", item.stack.ToString());
            filled.Replace("{maker}", mark.CreatorName ?? "");
            return filled.ToString();
        }

        /// <summary>
        /// "{info}" is not filled by Fill; ReplaceInfo handles it as a whole line.
        /// </summary>
        public static readonly string[] Placeholders = { "{name}", "{damage}", "{crit}", "{knockback}", "{usetime}", "{useanimation}", "{mana}", "{defense}", "{velocity}", "{shots}", "{heal}", "{healmana}", "{pick}", "{axe}", "{hammer}", "{range}", "{rarity}", "{stack}", "{maker}", "{info}" };

        /// <summary>
        /// Set while the game's own tooltip lines are gathered, so Add adds
        /// nothing to them.
        /// </summary>
        public static bool GameInfoOnly;

        /// <summary>
        /// Puts the mark's [info] template in place of the game's tooltip
        /// lines, keeping the first line.
        /// </summary>
        static void ReplaceInfo(Item item, ItemMark mark, string[] lines, Color[] colors, ref int count)
        {
            // The game's lines are copied out first, because rebuilding writes over the same
            // arrays.
            var game = count;
            var vanilla = new string[game];
            var vanillaColors = new Color[game];
            Array.Copy(lines, vanilla, game);
            Array.Copy(colors, vanillaColors, game);

            count = 1;
            foreach(var template in mark.Info.Split('\n'))
            {
                // Four slots stay free for the description, maker and net-id lines that Add
                // appends afterwards.
                if(count >= lines.Length - 4)
                    break;
                // Strips the carriage return left by CRLF text, so "{info}\r" is still recognised.
                var entry = template.TrimEnd('\r');

                // {info} brings back the game's own lines.
                if(entry.Trim() == "{info}")
                {
                    // Copies the game's lines from 1 on; "{info}" may appear more than once and
                    // copies them each time, within the same limit.
                    for(var g = 1; g < game && count < lines.Length - 4; g++)
                    {
                        lines[count] = vanilla[g];
                        colors[count] = vanillaColors[g];
                        count++;
                    }
                    continue;
                }

                // Every other entry is filled from the live item and drawn white.
                lines[count] = Fill(item, mark, entry);
                colors[count] = Color.White;
                count++;
            }
        }
    }
}
