/*
 * Draws the Multi Paste tab from top to bottom and acts on its clicks in the same pass: a status
 * card with the on/off button, three switches, the bots' buff, a default set picker, the pacing
 * mode with one rate for every bot, and a rate stepper per candidate bot. Each section returns the
 * height it drew, so Draw stacks them with fixed gaps and returns the total. Settings are read
 * from and written to MultiPaste; choosing a set or a pacing mode also calls
 * MultiClientManager.Save().
 */
using System;
using System.Linq;
using IxbeLia.Building;
using IxbeLia.Languages;
using IxbeLia.MultiClient;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Hub;

/// <summary>
/// The Multi Paste tab: the switch, what each of your bots does as its steps arrive (its own .pl), the
/// speed they send them with (each its own .pl), and which are called. IxbeLia's own hub.
/// </summary>
internal static class HubMultiPaste
{
    private static readonly Color Green = new Color(56, 128, 84);
    private static readonly Color Red = new Color(150, 58, 58);
    private static readonly Color Gold = new Color(255, 205, 90);

    private static HubTheme Theme
        => HubTheme.Current;

    public static int Draw(SpriteBatch sb, int x, int y, int width)
    {
        int top = y;
        y += Status(sb, x, y, width) + 10;
        // Each tuple holds an id, a label, a hint, the current value, and an action that flips it;
        // the plumber hint formats 10f with "0", which reads "10 s after".
        y += HubBotSets.Switches(sb, x, y, width, new (string, string, string, bool, Action)[]
        {
            ("mp:here", "Use the bots already here", "No set is called: the bots on this server paste with you",
                MultiPaste.UseBotsHere, () => { MultiPaste.UseBotsHere = !MultiPaste.UseBotsHere; }),
            ("mp:me", "I paste too", "You take a strip as well (the one under you)", MultiPaste.YouPasteToo,
                () => { MultiPaste.YouPasteToo = !MultiPaste.YouPasteToo; }),
            ("mp:plumber", "Plumber outfit", "While they paste: plumber's clothes with a simple random dye; " +
                "their own " + 10f.ToString("0") + " s after", MultiPaste.Plumbers,
                () => { MultiPaste.Plumbers = !MultiPaste.Plumbers; })
        }) + 10;
        // Their buff while they paste
        y += BuffRow(sb, x, y, width) + 16;
        // Default set
        if (!MultiPaste.UseBotsHere)
        {
            // The picker is drawn only when a set is to be called; with UseBotsHere on, the bots
            // already on the server are used instead.
            y += DefaultSet(sb, x, y, width) + 16;
        }
        // The bots' speed
        y += Pacing(sb, x, y, width) + 16;
        // Each one's .pl
        y += Bots(sb, x, y, width);
        return y - top;
    }

    /// <summary>
    /// Chooses one of three states in order: a running group beats merely on, which beats off.
    /// Three of 8 jobs done, started 12 s ago, reads "3/8 strips done, 12 s". One ready helper with
    /// YouPasteToo reads "1 bot ready + you. Build as usual."
    /// </summary>
    private static int Status(SpriteBatch sb, int x, int y, int width)
    {
        Rectangle box = new(x, y, width, 70);
        bool on = MultiPaste.Enabled;
        PasteGroup running = MultiPaste.Running;
        HubKit.Box(sb, box, (on
            ? Color.Lerp(Theme.Card, new Color(30, 90, 60), 0.35f)
            : Theme.Card) * HubPrefs.Opacity);

        Rectangle icon = new(box.X + 12, box.Y + 11, 48, 48);
        HubKit.Box(sb, icon, Theme.Sidebar * 0.9f);
        HubIcon.Item(244).Draw(sb, new Rectangle(icon.X + 8, icon.Y + 8, 32, 32), Color.White, 2f, 0f);

        int textX = icon.Right + 14;
        // Leaves 150 px at the right for the toggle button, which starts 136 px in from the card's
        // edge.
        int textW = box.Width - (textX - box.X) - 150;
        string state;
        string detail;

        if (running != null)
        {
            state = "Pasting together";
            detail = (running.Done) + "/" + (running.Jobs.Count) + " strips done, "
                     + (DateTime.UtcNow - running.Started).TotalSeconds.ToString("0") + " s";
        }
        else if (on)
        {
            int bots = MultiPaste.Helpers().Count;
            state = "On: your building is shared out";
            detail = bots + (bots == 1 ? " bot ready" : " bots ready")
                + (MultiPaste.YouPasteToo ? " + you" : "")
                + (bots == 0 ? ". Until one is, you build alone." : ". Build as usual.");
        }
        else
        {
            state = "Off";
            detail = "Turn it on and your pastes, undos, brushes, fills, erases and conversions " +
                "are cut in strips: you and your bots do them at the same time (TShock).";
        }

        HubKit.Text(sb, state, textX, box.Y + 12, on ? Color.White : Theme.Text, 0.86f, textW);
        HubKit.Text(sb, detail, textX, box.Y + 38, Theme.Muted, 0.62f, textW);

        Rectangle button = new(box.Right - 136, box.Y + 18, 124, 34);
        if (HubKit.Button(sb, "mp:toggle", button,
            on ? "Turn off" : "Turn on", on ? Red : Green,
            on ? "You paste alone again" : "Your bots paste with you", true,
            HubIcon.Item(on ? 348 : 244)))
        {
            // The card was already tinted from the old value read at the top, so the new state
            // shows on the next frame.
            MultiPaste.SetEnabled(!on);
        }

        return box.Height;
    }

    private static int BuffRow(SpriteBatch sb, int x, int y, int width)
    {
        Rectangle box = new(x, y, width, 56);
        HubKit.Box(sb, box, Theme.Card * HubPrefs.Opacity);
        int buff = MultiPaste.PasteBuff;

        Rectangle icon = new(box.X + 12, box.Y + 10, 36, 36);
        HubKit.Box(sb, icon, Theme.Sidebar * 0.9f);
        // An icon is drawn only for ids 1 to BuffID.Count-1, since 0 means no buff. Fetching the
        // texture is wrapped so that a failure leaves the slot empty instead of throwing out of
        // the draw pass.
        if (buff > 0 && buff < BuffID.Count)
        {
            try { sb.Draw(TextureAssets.Buff[buff].Value, new Rectangle(icon.X + 3, icon.Y + 3, 30, 30), Color.White); }
            catch { }
        }

        HubKit.Text(sb, "Their buff while Multi Paste is on", box.X + 60, box.Y + 7,
            Theme.Text, 0.74f, box.Width - 190);
        string buffName = (buff > 0 && buff < BuffID.Count) ? Lang.GetBuffName(buff) + " (" + buff + ")" : L10n.T("None");
        HubKit.Text(sb, L10n.F("{0}: everyone sees it on them (a mount's buff puts them on the mount); 0 = none", buffName),
            box.X + 60, box.Y + 29, Theme.Muted, 0.58f, box.Width - 190);

        Rectangle reset = new(box.Right - 222, box.Y + 13, 92, 30);
        if (buff != 230)
        {
            if (HubKit.Button(sb, "mp:buff:reset", reset, "Default", Theme.Slot, "Back to 230 (Witch's Broom)"))
            {
                MultiPaste.SetPasteBuff(230);
            }
        }

        string buffText = HubBotSets.NumberField(sb, "mp:buff", new Rectangle(box.Right - 118, box.Y + 13, 106, 30),
            buff.ToString(), "230", 4, false);
        // The typed value is applied only when it parses, differs from the current buff and lies
        // in 0..BuffID.Count-1. So 0 clears the buff, and partial or out-of-range input changes
        // nothing.
        if (int.TryParse(buffText, out int typedBuff) && typedBuff != buff && typedBuff >= 0 && typedBuff < BuffID.Count)
        {
            MultiPaste.SetPasteBuff(typedBuff);
        }

        return box.Height;
    }

    private static int DefaultSet(SpriteBatch sb, int x, int y, int width)
    {
        int top = y;
        y += HubBotSets.Sub(sb, HubIcon.Item(264), "Default set", "Its bots join when " +
            "you turn it on, do their steps and come to you", x, y, width);

        // The sets to call one of, chip by chip.
        int cx = x, cy = y;
        // The empty id stands for "no set"; because the comparison below uses SetId ?? "", a null
        // SetId also selects this chip.
        var chips = new System.Collections.Generic.List<(string Id, string Text)> { ("", "None (bots here)") };
        chips.AddRange(BotSets.Sets.Select(s =>
            (s.Id, string.IsNullOrWhiteSpace(s.Name) ? "Unnamed set" : s.Name)));
        foreach ((string id, string text) in chips)
        {
            int chipW = (int)HubKit.Measure(text, 0.62f) + 26;
            // Wraps to a new row 38 px down when a chip would pass the right edge. At width 400
            // with 150 px chips, the third would start at x+312 and end at 462, so it moves down.
            if (cx + chipW > x + width)
            {
                cx = x;
                cy += 38;
            }
            if (HubBotSets.Chip(sb, "mp:set:" + id, new Rectangle(cx, cy, chipW, 32), text,
                (MultiPaste.SetId ?? "") == id))
            {
                MultiPaste.SetId = id;
                MultiClientManager.Save();
            }
            cx += chipW + 6;
        }
        y = cy + 40;

        // Call the set, and see where it is.
        BotSet set = MultiPaste.Set;
        if (set != null)
        {
            Rectangle box = new(x, y, width, 52);
            HubKit.Box(sb, box, Theme.Card * HubPrefs.Opacity);
            HubIcon.Item(set.Icon).Draw(sb, new Rectangle(box.X + 12, box.Y + 10, 32, 32), Color.White, 2f, 0f);
            // The set counts as here only when the current server's port matches and
            // Possession.SameHost accepts its host. Otherwise the address line turns gold and Call
            // them now is disabled.
            bool here = MultiClientManager.TryGetCurrentServer(out string addr, out int port)
                && set.Port == port && Possession.SameHost(addr, set.Host);
            string where = string.IsNullOrWhiteSpace(set.Host) ? "No server yet"
                : set.Host + ":" + set.Port;
            HubKit.Text(sb, set.Name, box.X + 56, box.Y + 7, Theme.Text, 0.74f, box.Width - 220);
            HubKit.Text(sb, where + (here ? "" : "  (not where you are)") + "  ·  "
                + BotSets.Online(set) + " online, " + BotSets.Waiting(set) + " joining",
                box.X + 56, box.Y + 28, here ? Theme.Muted : Gold, 0.60f, box.Width - 220);

            if (HubKit.Button(sb, "mp:call", new Rectangle(box.Right - 150, box.Y + 9, 138, 34),
                "Call them now", Green, "Its members not here yet join", here,
                HubIcon.Item(2350)))
            {
                BotSets.Start(set);
            }
            y += box.Height;
        }

        return y - top;
    }

    private static int Pacing(SpriteBatch sb, int x, int y, int width)
    {
        int top = y;
        y += HubBotSets.Sub(sb, HubIcon.Item(3099), "Bots' speed",
            "For every packet they send: tiles, walls, liquids, paint, erases (yours stay as in World Edit)", x, y, width);

        // The pause mode
        int half = (width - 6) / 2;
        // Both chips read the same flag, so exactly one shows as selected; each click sets the
        // flag and saves. At width 606, half is 300 and the second chip starts 306 px in.
        if (HubBotSets.Chip(sb, "mp:mode:100", new Rectangle(x, y, half, 32),
            "Packet 100/ms: its .pl packets, then 100 ms", !MultiPaste.BotMaxMode))
        {
            MultiPaste.BotMaxMode = false;
            MultiClientManager.Save();
        }
        if (HubBotSets.Chip(sb, "mp:mode:max", new Rectangle(x + half + 6, y, half, 32),
            "Packet Maximum: its .pl packets, then 500 ms", MultiPaste.BotMaxMode))
        {
            MultiPaste.BotMaxMode = true;
            MultiClientManager.Save();
        }
        // Moves past the 32 px mode chips before the shared stepper, which runs from 1 to 1000 in
        // steps of 1 and applies its value through SetAllRates.
        y += 40;

        // The .pl every bot starts with
        y += HubBotSets.Stepper(sb, "mp:rate", "Every bot's .pl",
            "The same for all of them: packets (tiles, walls, liquids, paint, erases) before each pause. " +
            "Below, one bot at a time",
            MultiPaste.DefaultRate, 1, 1000, 1, v => { MultiPaste.SetAllRates((int)v); }, x, y, width);
        return y - top;
    }

    private static int Bots(SpriteBatch sb, int x, int y, int width)
    {
        int top = y;
        y += HubBotSets.Sub(sb, HubIcon.Item(263), "Each bot",
            "Its own .pl, and how it is", x, y, width);

        // Only bots accepted by MultiPaste.IsCandidate get a row; when there are none, the hint
        // depends on whether a set could still bring them in.
        var bots = MultiClientManager.All.Where(MultiPaste.IsCandidate).ToList();
        if (bots.Count == 0)
        {
            y += HubBotSets.Hint(sb, x, y, width,
                MultiPaste.UseBotsHere || MultiPaste.Set == null
                    ? "No bots yet: add some in Bots, or pick a default set above."
                    : "None of the set's bots is here yet: turn Multi Paste on (or Call them now) and they join.");
            return y - top;
        }

        foreach (var bot in bots)
        {
            string name = bot.Name;
            // The stepper's key, label and callback all use the bot's name, so a change lands on
            // that bot through SetRate. A bot with no entry in Rates is marked as using the
            // default .pl.
            y += HubBotSets.Stepper(sb, "mp:bot:" + name, name,
                MultiPaste.StatusOf(bot) + (MultiPaste.Rates.ContainsKey(name) ? "" : "  ·  default .pl"),
                MultiPaste.RateOf(bot), 1, 1000, 1, v => { MultiPaste.SetRate(name, (int)v); }, x, y, width) + 6;
        }

        return y - top;
    }
}
