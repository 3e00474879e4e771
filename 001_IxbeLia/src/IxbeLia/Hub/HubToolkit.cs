/*
 * Manages the player's own chat-line buttons and named feature setups, both kept in HubPrefs and
 * persisted through HubPrefs.Changed. A button's Commands string holds its lines separated by
 * '\n'. Run sends each non-blank, trimmed line through Main.SubmitChatLine, and the editor
 * rewrites that string line by line. A setup stores the ids of the features active when it was
 * saved. Apply turns off the active features missing from it, then turns on its toggle features
 * that are off. Each Draw method handles its own clicks and returns the height it used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// My Toolkit: your own buttons (each sends its lines as if typed in the chat, so commands and
    /// messages both work) and setups (the features that were on, saved to switch back to at once).
    /// </summary>
    internal static class HubToolkit
    {
        /// <summary>
        /// Item ids offered as icon choices in the editor. The chosen id is stored in
        /// CustomAction.Icon.
        /// </summary>
        private static readonly int[] Icons = { 75, ItemID.FallenStar, 29, 1923, 3099, 4766, 531, 562, 498, 3000 };
        /// <summary>
        /// The button whose editor is open under its row, or null when none is open. Only one can
        /// be open at a time.
        /// </summary>
        private static CustomAction _editing;
        /// <summary>
        /// Text of the setup name field, kept between draws until a save clears it.
        /// </summary>
        private static string _setupName = "";

        private static HubTheme Theme => HubTheme.Current;

        /// <summary>A new button, open for editing on the My Buttons page.</summary>
        public static void StartNewAction()
        {
            // Setting _editing before adding means the new button shows up with its editor already
            // open.
            _editing = new CustomAction { Name = L10n.T("My button") };
            HubPrefs.Actions.Add(_editing);
            HubPrefs.Changed();
        }

        /// <summary>Sends each line of the button as the player would type it.</summary>
        public static void Run(CustomAction action)
        {
            // A null Commands sends nothing, and blank lines are dropped. For example, "
            // .heal\n\nhi " sends ".heal" and then "hi".
            foreach (string line in (action.Commands ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                Main.SubmitChatLine(line);
        }

        /// <summary>Your buttons as tiles to press (Home). Returns the height.</summary>
        public static int DrawActionTiles(SpriteBatch sb, int x, int y, int width)
        {
            if (HubPrefs.Actions.Count == 0)
                return ClientHub.EmptyNote(sb, x, y, width, HubIcon.Item(1923), "No buttons yet",
                    "New button makes one: it sends commands or messages with one click.");
            // At least two tiles go across even on narrow widths. For width 700 that is 4 across,
            // each (700 - 24) / 4 = 169 px wide.
            int across = Math.Max(2, width / 170);
            const int gap = 8;
            int w = (width - gap * (across - 1)) / across;
            for (int i = 0; i < HubPrefs.Actions.Count; i++)
            {
                CustomAction a = HubPrefs.Actions[i];
                Rectangle tile = new Rectangle(x + (i % across) * (w + gap), y + (i / across) * 46, w, 40);
                if (HubKit.Button(sb, "tool:tile:" + i, tile, a.Name, Theme.Card, a.Commands, true, HubIcon.Item(a.Icon)))
                    Run(a);
            }
            // Rows are rounded up and each takes 46 px, plus 6. With 5 buttons and 4 across that
            // gives 2 rows, so 98 px.
            return (HubPrefs.Actions.Count + across - 1) / across * 46 + 6;
        }

        public static int DrawActions(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            if (HubKit.Button(sb, "tool:new", new Rectangle(x, y, 160, 32), "New button", Theme.Slot, null, true, HubIcon.Item(1923)))
                StartNewAction();
            y += 42;
            if (HubPrefs.Actions.Count == 0)
                return y + ClientHub.EmptyNote(sb, x, y, width, HubIcon.Item(1923), "No buttons yet",
                    "A button sends its lines as if you typed them: commands (.fb, .heal) or messages.") - top;
            // The loop walks a copy, because Delete removes from HubPrefs.Actions during it. The
            // row ids come from each button's current index.
            foreach (CustomAction a in HubPrefs.Actions.ToList())
            {
                bool open = _editing == a;
                string id = "tool:" + HubPrefs.Actions.IndexOf(a);
                Rectangle row = new Rectangle(x, y, width, 46);
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                HubIcon.Item(a.Icon).Draw(sb, new Rectangle(row.X + 10, row.Y + 9, 28, 28), Color.White);
                HubKit.RawText(sb, a.Name, row.X + 48, row.Y + 6, Color.White, 0.8f, width - 400);
                HubKit.RawText(sb, (a.Commands ?? "").Replace("\n", "  ·  "), row.X + 48, row.Y + 26, Theme.Muted, 0.64f, width - 400);
                if (HubKit.Button(sb, id + ":run", new Rectangle(row.Right - 300, row.Y + 8, 90, 30), "Run", Theme.Slot))
                    Run(a);
                // Edit opens this editor and closes any other; Done closes it.
                if (HubKit.Button(sb, id + ":edit", new Rectangle(row.Right - 202, row.Y + 8, 90, 30), open ? "Done" : "Edit", Theme.Card))
                    _editing = open ? null : a;
                if (HubKit.Button(sb, id + ":del", new Rectangle(row.Right - 104, row.Y + 8, 96, 30), "Delete", Theme.Danger * 0.7f))
                {
                    HubPrefs.Actions.Remove(a);
                    // Deleting the open button also closes the editor so _editing does not keep a
                    // removed item.
                    if (open) _editing = null;
                    HubPrefs.Changed();
                }
                y += 52;
                // The editor is drawn indented by 20 under its row and hands back the y below it.
                if (open) y = DrawEditor(sb, a, id, x + 20, y, width - 20);
            }
            return y - top;
        }

        private static int DrawEditor(SpriteBatch sb, CustomAction a, string id, int x, int y, int width)
        {
            HubKit.Text(sb, "Name", x, y + 8, Theme.Muted, 0.72f);
            string name = HubKit.Field(sb, id + ":name", new Rectangle(x + 90, y, Math.Min(320, width - 90), 30), a.Name, "Button name", 30);
            // The field returns its current text, and prefs are marked changed only when that text
            // differs from the stored name.
            if (name != a.Name) { a.Name = name; HubPrefs.Changed(); }
            y += 38;
            HubKit.Text(sb, "Icon", x, y + 8, Theme.Muted, 0.72f);
            for (int i = 0; i < Icons.Length; i++)
            {
                // Icons sit 36 px apart, and the current icon is shown as selected.
                if (HubKit.IconButton(sb, id + ":icon:" + i, new Rectangle(x + 90 + i * 36, y, 32, 32), HubIcon.Item(Icons[i]), null, a.Icon == Icons[i]))
                {
                    a.Icon = Icons[i];
                    HubPrefs.Changed();
                }
            }
            y += 40;
            // Unlike Run, blank lines are kept here, so an empty line still gets its own field to
            // type into.
            List<string> lines = (a.Commands ?? "").Split('\n').ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                HubKit.Text(sb, i == 0 ? "Lines" : "", x, y + 8, Theme.Muted, 0.72f);
                string typed = HubKit.Field(sb, id + ":line:" + i, new Rectangle(x + 90, y, width - 90, 30), lines[i], ".command or a message", 200);
                if (typed != lines[i])
                {
                    lines[i] = typed;
                    // The whole string is rebuilt from all the fields, so editing one line keeps
                    // the order and count of the others.
                    a.Commands = string.Join("\n", lines);
                    HubPrefs.Changed();
                }
                y += 36;
            }
            if (HubKit.Button(sb, id + ":addline", new Rectangle(x + 90, y, 120, 28), "Add a line", Theme.Card))
            {
                // Appending '\n' makes one more empty field appear the next time the editor is
                // drawn.
                a.Commands = (a.Commands ?? "") + "\n";
                HubPrefs.Changed();
            }
            return y + 40;
        }

        public static int DrawProfiles(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // A snapshot of what is on now. It is both counted in the label and stored if Save is
            // pressed.
            List<HubFeature> on = ClientHub.ActiveFeatures().ToList();
            HubKit.Text(sb, L10n.F("Save what is on now ({0} features) as a setup:", on.Count), x, y, Theme.Muted, 0.74f);
            y += 24;
            _setupName = HubKit.Field(sb, "tool:setup:name", new Rectangle(x, y, Math.Min(320, width - 130), 30), _setupName, "Setup name", 30);
            // Save is enabled only when the trimmed name is not blank.
            if (HubKit.Button(sb, "tool:setup:save", new Rectangle(x + Math.Min(320, width - 130) + 8, y, 110, 30), "Save", Theme.Slot, null, _setupName.Trim().Length > 0))
            {
                // A setup with the same trimmed name is replaced, not duplicated.
                HubPrefs.Profiles.RemoveAll(p => p.Name == _setupName.Trim());
                HubPrefs.Profiles.Add(new FeatureProfile { Name = _setupName.Trim(), Features = on.Select(f => f.Id).ToList() });
                _setupName = "";
                HubPrefs.Changed();
            }
            y += 42;
            if (HubPrefs.Profiles.Count == 0)
                return y + ClientHub.EmptyNote(sb, x, y, width, HubIcon.Item(ItemID.Book), "No setups yet",
                    "Turn on what you use together, name it and save it: one click brings it all back.") - top;
            foreach (FeatureProfile p in HubPrefs.Profiles.ToList())
            {
                string id = "tool:setup:" + HubPrefs.Profiles.IndexOf(p);
                Rectangle row = new Rectangle(x, y, width, 46);
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                HubKit.RawText(sb, p.Name, row.X + 14, row.Y + 6, Color.White, 0.8f, width - 260);
                // Stored ids that HubCatalog.Find no longer resolves are left out of the summary.
                HubKit.RawText(sb, string.Join(", ", p.Features.Select(HubCatalog.Find).Where(f => f != null).Select(f => L10n.T(f.Title))), row.X + 14, row.Y + 26, Theme.Muted, 0.64f, width - 260);
                if (HubKit.Button(sb, id + ":apply", new Rectangle(row.Right - 208, row.Y + 8, 96, 30), "Switch to", Theme.Slot))
                    Apply(p);
                if (HubKit.Button(sb, id + ":del", new Rectangle(row.Right - 104, row.Y + 8, 96, 30), "Delete", Theme.Danger * 0.7f))
                {
                    HubPrefs.Profiles.Remove(p);
                    HubPrefs.Changed();
                }
                y += 52;
            }
            return y - top;
        }

        /// <summary>Turns off what the setup doesn't hold, and on what it does.</summary>
        public static void Apply(FeatureProfile profile)
        {
            // The list is built before any switch changes, so the features being turned off are
            // fixed first.
            foreach (HubFeature f in ClientHub.ActiveFeatures().Where(f => !profile.Features.Contains(f.Id)).ToList())
                f.SetOn?.Invoke(false);
            // Only features of kind Toggle that are currently off are switched on. Unknown ids and
            // features without SetOn are passed over.
            foreach (HubFeature f in profile.Features.Select(HubCatalog.Find).Where(f => f != null && f.Kind == FeatureKind.Toggle && !f.IsOn))
                f.SetOn?.Invoke(true);
            HubPrefs.Changed();
            ClientChat.Info(L10n.F("Setup {0} is on.", profile.Name));
        }
    }
}
