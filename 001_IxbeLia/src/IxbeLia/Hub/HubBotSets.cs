using System;
using System.Linq;
using IxbeLia.Languages;
using IxbeLia.MultiClient;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// Bot sets: your accounts as a team with their server, members and the steps they do once in
    /// (log in, go somewhere). Also the small controls the bot pages and Multi Paste share.
    /// </summary>
    internal static class HubBotSets
    {
        private static string _open;
        private static string _baseName = "Bot";
        private static int _count = 3;
        private static string _newStep = "";

        private static HubTheme Theme => HubTheme.Current;

        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            if (HubKit.Button(sb, "sets:new", new Rectangle(x, y, 150, 32), "New set", Theme.Slot, "A team of bots for one server", true, HubIcon.Item(264)))
                _open = BotSets.Create().Id;
            y += 42;
            if (BotSets.Sets.Count == 0)
                return y + Hint(sb, x, y, width, "No sets yet: a set is a team of bots that join a server together, log in and do their steps.") - top;
            foreach (BotSet set in BotSets.Sets.ToList())
            {
                string id = "sets:" + set.Id;
                bool open = _open == set.Id, running = BotSets.IsRunning(set);
                Rectangle row = new Rectangle(x, y, width, 50);
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                HubIcon.Item(set.Icon).Draw(sb, new Rectangle(row.X + 10, row.Y + 10, 30, 30), Color.White);
                HubKit.RawText(sb, string.IsNullOrWhiteSpace(set.Name) ? L10n.T("Unnamed set") : set.Name, row.X + 50, row.Y + 7, Color.White, 0.82f, width - 480);
                HubKit.Text(sb, L10n.F("{0}:{1}  ·  {2} bots  ·  {3} online, {4} waiting", string.IsNullOrEmpty(set.Host) ? "?" : set.Host, set.Port,
                    set.Members.Count, BotSets.Online(set), BotSets.Waiting(set)), row.X + 50, row.Y + 28, Theme.Muted, 0.64f, width - 480);
                if (HubKit.Button(sb, id + ":run", new Rectangle(row.Right - 420, row.Y + 10, 100, 30), running ? "Stop" : "Start", running ? Theme.Danger * 0.7f : Theme.Slot))
                {
                    if (running) BotSets.Stop(set);
                    else BotSets.Start(set);
                }
                if (HubKit.Button(sb, id + ":edit", new Rectangle(row.Right - 312, row.Y + 10, 96, 30), open ? "Close" : "Edit", Theme.Card))
                    _open = open ? null : set.Id;
                if (HubKit.Button(sb, id + ":copy", new Rectangle(row.Right - 208, row.Y + 10, 96, 30), "Copy", Theme.Card))
                    BotSets.Duplicate(set);
                if (HubKit.Button(sb, id + ":del", new Rectangle(row.Right - 104, row.Y + 10, 96, 30), "Delete", Theme.Danger * 0.7f))
                    BotSets.Delete(set);
                y += 56;
                if (open) y = DrawSet(sb, set, id, x + 16, y, width - 16);
            }
            return y - top;
        }

        private static int DrawSet(SpriteBatch sb, BotSet set, string id, int x, int y, int width)
        {
            y += Sub(sb, HubIcon.Item(ItemID.Sign), "Name and server", "Where its bots join", x, y, width);
            string name = HubKit.Field(sb, id + ":name", new Rectangle(x, y, Math.Min(240, width / 3), 30), set.Name, "Set name", 30);
            string host = HubKit.Field(sb, id + ":host", new Rectangle(x + Math.Min(240, width / 3) + 8, y, Math.Min(260, width / 3), 30), set.Host, "Server address", 80);
            string port = NumberField(sb, id + ":port", new Rectangle(x + Math.Min(240, width / 3) + Math.Min(260, width / 3) + 16, y, 90, 30), set.Port.ToString(), "7777", 5, false);
            if (name != set.Name || host != set.Host || (int.TryParse(port, out int p) && p != set.Port && p > 0 && p < 65536))
            {
                set.Name = name;
                set.Host = host;
                if (int.TryParse(port, out p) && p > 0 && p < 65536) set.Port = p;
                MultiClientManager.Save();
            }
            y += 40;
            y += Switches(sb, x, y, width, new (string, string, string, bool, Action)[]
            {
                (id + ":follow", "Follow me", "They come to you once in", set.FollowMe, () => { set.FollowMe = !set.FollowMe; MultiClientManager.Save(); }),
                (id + ":fight", "Fight", "They attack what attacks you", set.Fight, () => { set.Fight = !set.Fight; MultiClientManager.Save(); }),
                (id + ":ai", "Answer with AI", "They reply in the chat", set.Ai, () => { set.Ai = !set.Ai; MultiClientManager.Save(); }),
            });

            y += Sub(sb, HubIcon.Item(263), "Bots", L10n.F("{0} in the set", set.Members.Count), x, y, width);
            int cx = x, cy = y;
            foreach (BotMember m in set.Members.ToList())
            {
                int w = (int)HubKit.Measure(m.Name, 0.62f) + 26;
                if (cx + w > x + width) { cx = x; cy += 38; }
                if (Chip(sb, id + ":m:" + m.Name, new Rectangle(cx, cy, w, 32), m.Name, m.Enabled))
                {
                    m.Enabled = !m.Enabled;
                    MultiClientManager.Save();
                }
                cx += w + 6;
            }
            y = (set.Members.Count > 0 ? cy + 40 : y);
            _baseName = HubKit.Field(sb, id + ":base", new Rectangle(x, y, 160, 30), _baseName, "Bot", 16);
            if (HubKit.Button(sb, id + ":add", new Rectangle(x + 170, y, 120, 30), L10n.F("Add {0} bots", _count), Theme.Slot))
                BotSets.AddNumbered(set, _baseName, _count);
            y += 38;
            y += Stepper(sb, id + ":count", "How many", null, _count, 1, 50, 1, v => _count = (int)v, x, y, Math.Min(360, width));
            if (HubKit.Button(sb, id + ":import", new Rectangle(x, y, 220, 30), "Add the bots running now", Theme.Card))
                ClientChatInfo(L10n.F("{0} bots added.", BotSets.ImportRunning(set)));
            y += 40;

            y += Sub(sb, HubIcon.Item(ItemID.Book), "Steps", "Lines each bot sends once it is in (/login, /warp ...)", x, y, width);
            foreach (string step in set.Steps.ToList())
            {
                HubKit.RawText(sb, step, x + 8, y + 6, Color.White, 0.74f, width - 120);
                if (HubKit.Button(sb, id + ":step:" + set.Steps.IndexOf(step), new Rectangle(x + width - 96, y, 96, 28), "Remove", Theme.Card))
                {
                    set.Steps.Remove(step);
                    MultiClientManager.Save();
                }
                y += 34;
            }
            _newStep = HubKit.Field(sb, id + ":newstep", new Rectangle(x, y, width - 110, 30), _newStep, "/login {name} password", 200);
            if (HubKit.Button(sb, id + ":addstep", new Rectangle(x + width - 100, y, 100, 30), "Add", Theme.Slot, null, _newStep.Trim().Length > 0))
            {
                set.Steps.Add(_newStep.Trim());
                _newStep = "";
                MultiClientManager.Save();
            }
            return y + 44;
        }

        private static void ClientChatInfo(string text) => Core.ClientChat.Info(text);

        // ---- shared controls -----------------------------------------------------------------

        /// <summary>Switch cards, two across. Returns the height.</summary>
        public static int Switches(SpriteBatch sb, int x, int y, int width, (string Id, string Title, string Hint, bool On, Action Toggle)[] switches)
        {
            int across = width >= 560 ? 2 : 1, w = (width - 8 * (across - 1)) / across;
            for (int i = 0; i < switches.Length; i++)
            {
                var s = switches[i];
                Rectangle card = new Rectangle(x + (i % across) * (w + 8), y + (i / across) * 56, w, 50);
                bool hot = HubInput.In(card);
                HubKit.Box(sb, card, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(s.Id, hot) * 0.6f) * HubPrefs.Opacity);
                HubKit.Text(sb, s.Title, card.X + 12, card.Y + 6, Color.White, 0.78f, w - 80);
                HubKit.Text(sb, s.Hint, card.X + 12, card.Y + 28, Theme.Muted, 0.62f, w - 80);
                HubKit.Switch(sb, s.Id, new Rectangle(card.Right - 58, card.Y + 13, 46, 24), s.On, hot);
                if (hot && HubInput.Hover(s.Id))
                {
                    s.Toggle();
                    HubInput.Sound(SoundID.MenuTick);
                }
            }
            return (switches.Length + across - 1) / across * 56 + 4;
        }

        /// <summary>A small heading with its hint. Returns the height.</summary>
        public static int Sub(SpriteBatch sb, HubIcon icon, string title, string hint, int x, int y, int width)
        {
            icon.Draw(sb, new Rectangle(x, y + 2, 20, 20), Color.White);
            HubKit.Text(sb, title, x + 28, y + 3, Theme.Accent, 0.8f);
            if (!string.IsNullOrEmpty(hint))
                HubKit.Text(sb, hint, x + 40 + HubKit.Measure(title, 0.8f), y + 6, Theme.Muted, 0.64f, width - 50 - HubKit.Measure(title, 0.8f));
            return 30;
        }

        /// <summary>A chip to pick; true when clicked.</summary>
        public static bool Chip(SpriteBatch sb, string id, Rectangle r, string text, bool selected)
        {
            if (!HubInput.Visible(r)) return false;
            bool hot = HubInput.In(r);
            bool clicked = hot && HubInput.Hover(id);
            HubKit.Box(sb, r, (selected ? Color.Lerp(Theme.Slot, Theme.Accent, 0.35f) : Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(id, hot))) * 0.95f);
            HubKit.TextCentered(sb, text, r, selected ? Color.White : Theme.Text, 0.62f);
            if (clicked) HubInput.Sound(SoundID.MenuTick);
            return clicked;
        }

        /// <summary>A number with - and + buttons and a slider between. Returns the height.</summary>
        public static int Stepper(SpriteBatch sb, string id, string label, string hint, float value, float min, float max, float step, Action<float> set, int x, int y, int width)
        {
            HubKit.RawText(sb, L10n.T(label) + ":  " + value.ToString("0.##"), x, y + 2, Color.White, 0.76f, width / 2f);
            if (!string.IsNullOrEmpty(hint)) HubKit.Text(sb, hint, x, y + 20, Theme.Muted, 0.62f, width);
            int row = y + (string.IsNullOrEmpty(hint) ? 22 : 40);
            if (HubKit.Button(sb, id + ":minus", new Rectangle(x, row, 30, 24), "-", Theme.Card, null, value > min))
                set(Math.Max(min, value - step));
            float? moved = HubKit.Slider(sb, id + ":slider", new Rectangle(x + 38, row + 4, width - 76, 16), (value - min) / Math.Max(step, max - min), true, ref ClientHub.SliderDrag);
            if (moved.HasValue)
                set(min + (float)Math.Round(moved.Value * (max - min) / step) * step);
            if (HubKit.Button(sb, id + ":plus", new Rectangle(x + width - 30, row, 30, 24), "+", Theme.Card, null, value < max))
                set(Math.Min(max, value + step));
            return row + 32 - y;
        }

        /// <summary>A field that keeps only digits (and a point with <paramref name="decimals"/>).</summary>
        public static string NumberField(SpriteBatch sb, string id, Rectangle r, string text, string placeholder, int maxLength, bool decimals)
        {
            string typed = HubKit.Field(sb, id, r, text, placeholder, maxLength, default, false, false);
            return new string(typed.Where(c => char.IsDigit(c) || (decimals && c == '.')).ToArray());
        }

        /// <summary>A muted note. Returns the height.</summary>
        public static int Hint(SpriteBatch sb, int x, int y, int width, string text)
        {
            string[] lines = HubKit.Wrap(text, width - 8, 0.68f);
            HubKit.RawText(sb, string.Join("\n", lines), x + 4, y, Theme.Muted, 0.68f);
            return lines.Length * 18 + 8;
        }
    }
}
