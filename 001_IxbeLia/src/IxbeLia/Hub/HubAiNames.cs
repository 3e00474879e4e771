using System;
using System.Linq;
using IxbeLia.Assistant;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The words chat answers to on the player's behalf. Your character's name already counts; other
    /// people may call you something else, so nicknames are added here explicitly.
    /// </summary>
    static class HubAiNames
    {
        const int ChipHeight = 30;
        static HubTheme Theme => HubTheme.Current;

        /// <summary>Who the AI answers to, as a comma list, for the Assistant page.</summary>
        public static string Summary()
        {
            string character = Main.LocalPlayer?.name;
            // The character's name goes first so it leads the list. Blank names are dropped.
            // Duplicates are compared ignoring case, and the first spelling seen is the one shown.
            string[] names = AiAssistant.Nicknames.Concat(AiAssistant.SessionNicknames)
                .Prepend(character).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            // With no character and no nicknames there is nothing to join, so a generic label
            // stands in.
            return names.Length == 0 ? "Your name" : string.Join(", ", names);
        }

        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int start = y;
            HubIcon icon = HubIcon.Item(ItemID.Megaphone);
            icon.Draw(sb, new Rectangle(x + 2, y + 2, 22, 22), Color.White, 2f, 0f);
            HubKit.Text(sb, "Names it answers to", x + ChipHeight, y + 4, Theme.Accent, 0.92f, 0f);

            string[] explain = HubKit.Wrap("When a chat message mentions one of these names, the AI replies for you. Your character's name always counts. Separate several with commas.", width - 34, 0.72f);
            for (int i = 0; i < explain.Length; i++)
                HubKit.Text(sb, explain[i], x + ChipHeight, y + 28 + i * 18, Theme.Muted, 0.72f);
            // Height of the header block. For example, a three-line explanation gives 36 + 54 + 4
            // = 94 pixels.
            y += 36 + explain.Length * 18 + 4;

            // Typing and adding: the field takes what fits, the button says what it does.
            const int buttonWidth = 90;
            Rectangle box = new Rectangle(x, y, Math.Min(360, width - buttonWidth - 8), ChipHeight + 2);
            _typed = HubKit.Field(sb, "ai:nick", box, _typed, "A nickname, or several: rin, rinny", 120, HubIcon.Item(ItemID.Sign), acceptsColors: true);
            bool fromKeyboard = HubInput.Focus == "ai:nick" && Main.inputTextEnter;
            bool typed = !string.IsNullOrWhiteSpace(_typed);
            // The single | makes sure the button is always drawn, even when Enter was pressed. It
            // binds tighter than &&, so Enter with an empty field adds nothing.
            if (HubKit.Button(sb, "ai:nick:add", new Rectangle(box.Right + 8, y, buttonWidth, ChipHeight + 2),
                "Add", Theme.On * 0.6f, enabled: typed) | fromKeyboard && typed)
            {
                // A comma list adds each name in its own right.
                HubInput.Sound(AiAssistant.AddNicknames(_typed) > 0 ? 10 : 11);
                _typed = "";
                // Clears the game's own text input too, not just the field's copy.
                Main.clrInput();
            }
            y += ChipHeight + 14;

            // The chips flow in lines and say where they come from: yours are kept, this
            // session's are not.
            int cx = x, cy = y;

            string own = Main.LocalPlayer?.name;
            if (!string.IsNullOrWhiteSpace(own))
                Chip(sb, "ai:own", own, "character", Theme.Accent, false, null, ref cx, ref cy, x, width);
            // Loops over a copy, because a click removes from the collection during the loop.
            foreach (string name in AiAssistant.Nicknames.ToList())
            {
                // The name is part of the id, so each chip's button keeps its own click state.
                if (Chip(sb, "ai:n:" + name, name, null, Color.White, true, "Remove " + name, ref cx, ref cy, x, width))
                {
                    AiAssistant.RemoveNickname(name);
                    HubInput.Sound(11);
                }
            }
            foreach (string name in AiAssistant.SessionNicknames.ToList())
            {
                if (Chip(sb, "ai:s:" + name, name, "this session", Theme.Muted, true, "Keep " + name + " for next time (click the star)", ref cx, ref cy, x, width, keep: true))
                {
                    AiAssistant.AddNicknames(name);
                    HubInput.Sound(10);
                }
            }

            // cy is the top of the last chip line, so the chip height is added back.
            y = cy + ChipHeight + 10;
            // Only saved nicknames count here; session names alone still show this hint.
            if (AiAssistant.Nicknames.Count == 0)
            {
                HubKit.Text(sb, "No nicknames yet: it only answers to your character's name.", x, y, Theme.Muted, 0.72f);
                y += 24;
            }
            // Returns the height used, so the caller can stack the next section below.
            return y - start;
        }

        /// <summary>
        /// One name, with a button to remove or keep it. Starts a new line when it does not fit
        /// the panel's width.
        /// </summary>
        static bool Chip(SpriteBatch sb, string id, string name, string tag, Color color, bool button, string tooltip, ref int cx, ref int cy, int x, int width, bool keep = false)
        {
            const int h = 30;
            float nameWidth = HubKit.Measure(name, 0.8f);
            float tagWidth = tag == null ? 0 : HubKit.Measure(tag, 0.62f) + 10;
            // Padding is 44 with a button and 22 without. For example, a 60px name with a 40px tag
            // gives 60 + 50 + 44 = 154.
            int w = (int)(nameWidth + tagWidth + (button ? 44 : 22));
            w = Math.Min(w, width);
            // A chip only wraps if it is not already at the start of a line. A chip clamped to the
            // full width still sits on its own line.
            if (cx > x && cx + w > x + width) { cx = x; cy += h + 8; }

            Rectangle box = new Rectangle(cx, cy, w, h);
            // The 8px gap matches the vertical gap between lines.
            cx += w + 8;
            bool hovered = HubInput.In(box);
            HubKit.Box(sb, box, Color.Lerp(Theme.Card, Theme.CardHover, hovered ? 0.6f : 0f) * HubPrefs.Opacity);
            HubKit.Text(sb, name, box.X + 11, box.Y + 7, color, 0.8f, nameWidth + 2);
            if (tag != null) HubKit.Text(sb, tag, box.X + 11 + nameWidth + 8, box.Y + 10, Theme.Muted, 0.62f);
            if (!button) return false;

            // The 16px icon sits 24px in from the chip's right edge.
            Rectangle iconBox = new Rectangle(box.Right - 24, box.Y + 7, 16, 16);
            HubIcon icon = HubIcon.Texture(keep ? "Images/UI/ButtonFavoriteInactive" : "Images/UI/SearchCancel");
            return HubKit.BareIcon(sb, id, iconBox, icon, tooltip, Color.White, 2f);
        }

        static string _typed = "";
    }
}
