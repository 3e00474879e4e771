/*
 * Draws the bot pages into a column the caller gives. Each Draw method takes a top-left x and y
 * and a width, draws controls that report a click on the frame they are drawn, and returns the
 * height it used so the caller can place what comes next. The sessions list plays as, reconnects
 * or removes a running ClientSession. The new-bot form keeps its fields in static state between
 * frames, then either starts a session or adds a SessionProfile to Saved. The saved list starts or
 * deletes those profiles, and every change is stored at once through MultiClientManager.Save or
 * ClientSettings.Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.MultiClient;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The bot pages: the bots running now, a new bot, the bots you saved and how bots behave. The same
    /// drawers serve the panel and the title screen's Bots page, which points <see cref="ShowTab"/> and
    /// <see cref="ScrollTo"/> at itself while it draws.
    /// </summary>
    internal static class HubBots
    {
        /// <summary>Moves to another tab (Sessions 0, New Bot 1, Saved 2, Options 3, Connection 4, Sets 5).</summary>
        public static Action<int> ShowTab = tab => ClientHub.OpenPage("bots", Tabs[tab]);
        /// <summary>Scrolls the page to an offset.</summary>
        public static Action<float> ScrollTo = offset => { };

        /// <summary>
        /// The order gives the tab numbers that ShowTab takes, so the default ShowTab turns 1 into
        /// "New Bot"; an index outside 0 to 5 has no entry here.
        /// </summary>
        private static readonly string[] Tabs = { "Sessions", "New Bot", "Saved", "Options", "Connection", "Sets" };

        /// <summary>
        /// Save for later adds to this list and Delete removes from it, and each change is followed
        /// by ClientSettings.Save.
        /// </summary>
        [Setting("SavedBots")] public static List<SessionProfile> Saved = new List<SessionProfile>();

        /// <summary>
        /// The form's text lives here between frames. _file is null when no existing character is
        /// picked, so the bot is a new character with only a name; the port is kept as text so the
        /// field can hold any input.
        /// </summary>
        private static string _name = "", _host = "", _port = "7777", _password = "", _file;

        private static HubTheme Theme => HubTheme.Current;

        /// <summary>.bots: the Bots section in a world, the Bots page on the title screen.</summary>
        public static void BotsCommand(CommandContext command)
        {
            // OpenFromCommand returns false when the page can't open, and the reason is only
            // reported in chat.
            if (!Menu.BotsMenu.OpenFromCommand())
                ClientChat.Error("The Bots page can't open here now.");
        }

        public static int DrawSessions(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // The sessions are copied to a list, so Remove during the loop doesn't change what is
            // being walked.
            List<ClientSession> all = MultiClientManager.All.ToList();
            if (HubKit.Button(sb, "bots:new", new Rectangle(x, y, 150, 32), "New bot", Theme.Slot, null, true, HubIcon.Item(498)))
                ShowTab(1);
            y += 42;
            // With no sessions, the height is the 42 of the New bot button plus the hint's height.
            if (all.Count == 0)
                return y + HubBotSets.Hint(sb, x, y, width, "No bots yet. A bot is another character of yours playing at the same time: start one in New Bot, or a whole team in Sets.") - top;
            foreach (ClientSession s in all)
            {
                string id = "bots:s:" + s.Name;
                Rectangle row = new Rectangle(x, y, width, 50);
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                // The icon is grey while the session is not connected, and Play as is disabled in
                // that state.
                HubIcon.Item(263).Draw(sb, new Rectangle(row.X + 10, row.Y + 10, 30, 30), s.IsConnected ? Color.White : Color.Gray);
                // The width - 420 limit keeps the two text lines clear of the three buttons, which
                // start 330 from the right edge.
                HubKit.RawText(sb, s.Name, row.X + 50, row.Y + 7, Color.White, 0.82f, width - 420);
                HubKit.RawText(sb, s.StatusText + "  ·  " + s.Host + ":" + s.Port, row.X + 50, row.Y + 28, Theme.Muted, 0.64f, width - 420);
                if (HubKit.Button(sb, id + ":play", new Rectangle(row.Right - 330, row.Y + 10, 104, 30), "Play as", Theme.Slot, "Play as this bot (.bot return comes back)", s.IsConnected))
                {
                    if (!Possession.Begin(s, out string error)) ClientChat.Error(error);
                }
                if (HubKit.Button(sb, id + ":again", new Rectangle(row.Right - 218, row.Y + 10, 104, 30), "Reconnect", Theme.Card))
                    MultiClientManager.Reconnect(s);
                if (HubKit.Button(sb, id + ":remove", new Rectangle(row.Right - 106, row.Y + 10, 98, 30), "Remove", Theme.Danger * 0.7f))
                    MultiClientManager.Remove(s);
                // Each row is 50 high with a 6 gap.
                y += 56;
            }
            return y - top;
        }

        public static int DrawNew(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // While the host is empty it is filled with the current server on each frame, so
            // clearing the field fills it again.
            if (_host.Length == 0 && MultiClientManager.TryGetCurrentServer(out string h, out int p))
            {
                _host = h;
                _port = p.ToString();
            }
            y += HubBotSets.Sub(sb, HubIcon.Item(498), "Character", "One of yours, or only a name (a new character)", x, y, width);
            int cx = x, cy = y;
            foreach (CharacterEntry c in MultiClientManager.Characters)
            {
                int w = (int)HubKit.Measure(c.Name, 0.62f) + 26;
                if (cx + w > x + width) { cx = x; cy += 38; }
                if (HubBotSets.Chip(sb, "bots:c:" + c.Path, new Rectangle(cx, cy, w, 32), c.Name, _file == c.Path))
                {
                    // Clicking the picked chip unpicks it and keeps the typed name. Picking
                    // another chip takes that character's name.
                    _file = _file == c.Path ? null : c.Path;
                    _name = _file == null ? _name : c.Name;
                }
                cx += w + 6;
            }
            // If any chip was drawn, the name field goes below the last chip line; with no
            // characters, cx and cy are unchanged and y stays put.
            y = cx > x || cy > y ? cy + 40 : y;
            _name = HubKit.Field(sb, "bots:name", new Rectangle(x, y, Math.Min(300, width), 30), _name, "Name", 20);
            y += 40;
            y += HubBotSets.Sub(sb, HubIcon.Item(4766), "Server", "Where it joins (the one you are on, to start with)", x, y, width);
            _host = HubKit.Field(sb, "bots:host", new Rectangle(x, y, Math.Min(300, width - 200), 30), _host, "Server address", 80);
            _port = HubBotSets.NumberField(sb, "bots:port", new Rectangle(x + Math.Min(300, width - 200) + 8, y, 90, 30), _port, "7777", 5, false);
            y += 38;
            _password = HubKit.Field(sb, "bots:password", new Rectangle(x, y, Math.Min(300, width - 200), 30), _password, "Server password (if any)", 60, default, true);
            y += 44;
            // Ready needs a trimmed name and host and a port from 1 to 65535. For example, "70000"
            // or "" keeps both buttons off.
            bool ready = _name.Trim().Length > 0 && _host.Trim().Length > 0 && int.TryParse(_port, out int port) && port > 0 && port < 65536;
            if (HubKit.Button(sb, "bots:start", new Rectangle(x, y, 150, 34), "Start", Theme.Slot, null, ready))
            {
                // The port from the ready check is not definitely assigned after the
                // short-circuit, so it is parsed again.
                int.TryParse(_port, out port);
                ClientSession s = MultiClientManager.CreateFor(_name.Trim(), _file, null);
                // An empty password is passed as null.
                s.Connect(_host.Trim(), port, _password.Length > 0 ? _password : null);
                MultiClientManager.Save();
                ShowTab(0);
            }
            if (HubKit.Button(sb, "bots:save", new Rectangle(x + 158, y, 150, 34), "Save for later", Theme.Card, null, ready))
            {
                int.TryParse(_port, out port);
                // The profile keeps an empty string for no file and the password as typed, and
                // DrawSaved turns those empty strings back into null.
                Saved.Add(new SessionProfile { Name = _name.Trim(), PlayerFile = _file ?? "", Host = _host.Trim(), Port = port, Password = _password });
                ClientSettings.Save();
                ShowTab(2);
            }
            return y + 44 - top;
        }

        public static int DrawSaved(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // With nothing saved, only the hint's height is returned.
            if (Saved.Count == 0)
                return HubBotSets.Hint(sb, x, y, width, "Nothing saved yet: New Bot > Save for later keeps a bot to start again with one click.");
            // The loop walks a copy because Delete removes from Saved during the loop.
            foreach (SessionProfile profile in Saved.ToList())
            {
                // Ids come from the list position, so after a delete the rows below take new ids.
                string id = "bots:saved:" + Saved.IndexOf(profile);
                Rectangle row = new Rectangle(x, y, width, 50);
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                HubKit.RawText(sb, profile.Name, row.X + 14, row.Y + 7, Color.White, 0.82f, width - 240);
                HubKit.RawText(sb, profile.Describe(), row.X + 14, row.Y + 28, Theme.Muted, 0.64f, width - 240);
                if (HubKit.Button(sb, id + ":start", new Rectangle(row.Right - 212, row.Y + 10, 100, 30), "Start", Theme.Slot))
                {
                    ClientSession s = MultiClientManager.CreateFor(profile.Name, string.IsNullOrEmpty(profile.PlayerFile) ? null : profile.PlayerFile, string.IsNullOrEmpty(profile.Uuid) ? null : profile.Uuid);
                    // The saved AI switch is set before Connect.
                    s.AiEnabled = profile.AiEnabled;
                    s.Connect(profile.Host, profile.Port, string.IsNullOrEmpty(profile.Password) ? null : profile.Password);
                    MultiClientManager.Save();
                }
                if (HubKit.Button(sb, id + ":del", new Rectangle(row.Right - 104, row.Y + 10, 96, 30), "Delete", Theme.Danger * 0.7f))
                {
                    Saved.Remove(profile);
                    ClientSettings.Save();
                }
                y += 56;
            }
            return y - top;
        }

        public static int DrawOptions(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // Each switch flips a BotSets flag and stores it through MultiClientManager.Save.
            y += HubBotSets.Switches(sb, x, y, width, new (string, string, string, bool, Action)[]
            {
                ("bots:o:attack", "Pixies attack", "Pixie bots go after what you hit", BotSets.PixiesAttack, () => { BotSets.PixiesAttack = !BotSets.PixiesAttack; MultiClientManager.Save(); }),
                ("bots:o:pvp", "Pixies in PvP", "They fight the players you fight", BotSets.PixiesPvp, () => { BotSets.PixiesPvp = !BotSets.PixiesPvp; MultiClientManager.Save(); }),
                ("bots:o:again", "Steps after reconnecting", "Every bot's steps run again when it comes back", BotSets.AnyStepsOnReconnect, () => { BotSets.AnyStepsOnReconnect = !BotSets.AnyStepsOnReconnect; MultiClientManager.Save(); }),
            });
            // The steppers clamp to their min and max in these steps: chase 1 to 30 seconds,
            // damage 1 to 500 (cast to int), and step gap 0.5 to 10 in halves.
            y += HubBotSets.Stepper(sb, "bots:o:chase", "Chase time (seconds)", "How long pixies keep after a target", BotSets.ChaseSeconds, 1, 30, 1,
                v => { BotSets.ChaseSeconds = v; MultiClientManager.Save(); }, x, y, width) + 6;
            y += HubBotSets.Stepper(sb, "bots:o:damage", "PvP damage", "What a pixie's hit does to a player", BotSets.PixiePvpDamage, 1, 500, 1,
                v => { BotSets.PixiePvpDamage = (int)v; MultiClientManager.Save(); }, x, y, width) + 6;
            y += HubBotSets.Stepper(sb, "bots:o:gap", "Seconds between steps", "For the steps every bot does", BotSets.AnyStepGap, 0.5f, 10, 0.5f,
                v => { BotSets.AnyStepGap = v; MultiClientManager.Save(); }, x, y, width);
            return y - top;
        }
    }
}
