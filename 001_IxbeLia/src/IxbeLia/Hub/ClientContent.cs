/*
 * Builds the whole control panel catalog as a fixed list of sections, pages, groups and features,
 * plus search entries for the pages that draw themselves. Build calls one private method per
 * section in a set order. Each method adds a section to the CatalogBuilder and then fills it with
 * pages, groups, rows and native features. Toggles, sliders, choices and color pickers get
 * delegates that read and write static state elsewhere in the client, and most of them then
 * persist through ClientSettings.Save or HubPrefs.Changed. Small helpers (Flag, Step, ThorColor,
 * PictureChoice, CyclePrefix, ColorName, Hex) hold the wiring and arithmetic that many features
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Plugins;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The panel's contents: every section, page, group and control, and the search entries of the custom pages.
    /// </summary>
    internal static class ClientContent
    {
        /// <summary>Adds every section of the panel.</summary>
        public static void Build(CatalogBuilder b)
        {
            // Sections are added to the builder one after another in this call order. Each method
            // below assumes the builder is empty of its own ids and only appends, so moving a call
            // moves the section relative to the others.
            Visuals(b);
            Style(b);
            Multiplayer(b);
            Sharing(b);
            Bots(b);
            Games(b);
            Translate(b);
            ProxySection(b);
            Music(b);
            Assistant(b);
            Toolkit(b);
            Feedback(b);
            Experimental(b);
            // Settings has to stay the last call: its "Sections" group loops over b.Sections as
            // they stand at that moment, so any section added after it would get no show/hide
            // toggle.
            Settings(b);
        }

        /// <summary>Anything that may still change goes here.</summary>
        private static void Experimental(CatalogBuilder b)
        {
            // The section is created first, and every Page, Group and feature call that follows in
            // this method belongs under it. The color is the section's accent, passed as a plain
            // RGB Color.
            b.Section("experimental", "Experimental", "New things to try: they may still change",
                HubIcon.Item(3000), new Color(255, 150, 230));

            // A page with no Custom or Below drawer: its contents are only the groups and features
            // built right after it.
            b.Page("Thor", HubIcon.Item(3000));
            b.Group("Thor", HubIcon.Item(3000), "Colored lightning all around you, seen by everyone");
            // saveClient is left at its default (false), so flipping this toggle goes through
            // HubPrefs.Changed rather than ClientSettings.Save; see Flag.
            Flag(b, "thor", "Thor", "Colored lightning strikes all around you (the game's own 1.4.5 lightning: every player sees it). Same as .thor.",
                3000, () => Rendering.Thor.On, v => Rendering.Thor.On = v);
            // Built by hand instead of through WorldContent.Slider because the slider is not
            // linear: it maps a 0..1 position onto rates 1 to 300 on a square curve.
            HubFeature rate = b.Native("thor-rate", "Lightning per Second", "How many bolts fall each second (.thor <number> sets any amount).",
                HubIcon.Item(3000), FeatureKind.Slider);
            // Inverse of SetSlider: the rate is shifted down by one, clamped to 0..299, scaled to
            // 0..1 and square-rooted. Example: Rate 76 gives 75/299 ≈ 0.251, and its root ≈ 0.50,
            // so the knob sits in the middle. A rate above 300 set by the command pins the knob at
            // the right end.
            rate.GetSlider = () => (float)Math.Sqrt((Math.Max(0, Math.Min(299, Rendering.Thor.Rate - 1))) / 299f);
            // Squaring the position puts most of the travel on low rates. Example: f = 0.5 gives
            // 0.25 × 299 = 74.75, which rounds to 75, so Rate = 76; f = 1 gives 300 and f = 0
            // gives 1. The value is saved on every move.
            rate.SetSlider = f => { Rendering.Thor.Rate = 1 + (int)Math.Round(f * f * 299); ClientSettings.Save(); };
            // Shows the real stored rate, so a rate set above the slider's range by command still
            // reads correctly, e.g. "500/s".
            rate.GetValue = () => Rendering.Thor.Rate + "/s";
            rate.Keywords = "thor lightning rayos rate speed";
            rate.Cheat = false;
            b.Group("Thor Colors", HubIcon.Item(1066), "What colors the lightning comes in");
            HubFeature mode = b.Native("thor-colors", "Lightning Colors", "Mixed bright colors, one color, between two colors, a rainbow going round or any color. Right click goes back.",
                HubIcon.Item(1066), FeatureKind.Choice);
            // ColorMode is used directly as an index into ColorModes, so it must stay in
            // 0..ColorModes.Length-1. Step keeps it there as long as it starts inside.
            mode.GetValue = () => Rendering.Thor.ColorModes[Rendering.Thor.ColorMode];
            // Step moves one forward, or one back on right click, wraps around, and saves.
            mode.Cycle = back => Step(ref Rendering.Thor.ColorMode, Rendering.Thor.ColorModes.Length, back);
            mode.Keywords = "thor lightning color colour rainbow";
            mode.Cheat = false;
            // The last argument is the color used as the picker's default. It is stored as an int
            // and turned into a Color by Rendering.Thor.FromInt inside ThorColor.
            ThorColor(b, "thor-color-a", "First Color", "The color for One Color, and where Between Two Colors starts.",
                () => Rendering.Thor.ColorA, v => Rendering.Thor.ColorA = v, 0x3CFFE6);
            ThorColor(b, "thor-color-b", "Second Color", "Where Between Two Colors ends.",
                () => Rendering.Thor.ColorB, v => Rendering.Thor.ColorB = v, 0xFF28DC);
            b.Group("Thor Strikes", HubIcon.Item(3000), "Where the lightning falls and what kind it is");
            // Same pattern as the color mode choice: Where indexes Places, and Step wraps it
            // within Places.Length.
            HubFeature where = b.Native("thor-where", "Where It Falls", "Around you, where you point, on the players around you, all over the screen or right at the mouse (it follows the cursor, in the air too). Right click goes back.",
                HubIcon.Item(3084), FeatureKind.Choice);
            where.GetValue = () => Rendering.Thor.Places[Rendering.Thor.Where];
            where.Cycle = back => Step(ref Rendering.Thor.Where, Rendering.Thor.Places.Length, back);
            where.Keywords = "thor lightning where mouse players screen";
            where.Cheat = false;
            // A linear slider over 0..4000 in steps of 100. The value shown is converted to tiles.
            HubFeature width = b.Native("thor-spread", "Width", "How far to the sides they fall, around you or where you point.",
                HubIcon.Item(1299), FeatureKind.Slider);
            // Maps Spread back to 0..1: Spread 2000 gives 0.5. Values above 4000 push the knob
            // past the right end.
            width.GetSlider = () => Rendering.Thor.Spread / 4000f;
            // Snaps the position to one of 41 steps. Example: f = 0.37 gives 14.8, which rounds to
            // 15, so Spread = 1500.
            width.SetSlider = f => { Rendering.Thor.Spread = (int)Math.Round(f * 40) * 100; ClientSettings.Save(); };
            // Integer division by 16 turns the stored amount into whole tiles, dropping the
            // remainder: 1500 / 16 shows "93 tiles", and 4000 shows "250 tiles".
            width.GetValue = () => (Rendering.Thor.Spread / 16) + " tiles";
            width.Keywords = "thor lightning spread width radius";
            width.Cheat = false;
            // Passing true saves this toggle with ClientSettings, unlike the "thor" toggle above.
            Flag(b, "thor-storm", "Storm Lightning",
                "The weather's bolt: longer, stops at blocks, shakes the screen and flashes the sky for everyone near. Off: the lightning weapon's bolt.",
                751, () => Rendering.Thor.Storm, v => Rendering.Thor.Storm = v, true);

            // Custom hands the whole page body to HubSongs.Draw. The Find call right after adds
            // the search entry that leads to it, with a description and space-separated keywords.
            b.Page("Songs", HubIcon.Item(508)).Custom = HubSongs.Draw;
            b.Find("Songs", "Play, write, convert and share songs with the Terraria instruments.",
                "songs music harp bell midi convert studio piano roll perform");

            // These four pages are added inside the Experimental section because they are called
            // before this method returns, so they appear after Songs within it.
            Lucy(b);
            Rainbow(b);
            Brain(b);
            MultiPasteSection(b);
        }

        /// <summary>Your bots paste with you, each its own strip at its own packet rate.</summary>
        private static void MultiPasteSection(CatalogBuilder b)
        {
            // This page gets HubMultiPaste.Draw as its Below drawer and also gets the group and
            // toggle built here, unlike Custom pages, which are only search entries.
            b.Page("Multi Paste", HubIcon.Item(244)).Below = HubMultiPaste.Draw;
            b.Group("Multi Paste", HubIcon.Item(244), "Your bots paste with you on TShock, each its own strip");
            HubFeature on = b.Native("multipaste-on", "Multi Paste",
                "Your pastes, undos (Ctrl+Z), brushes and selection fills, erases and conversions are shared out between you and your bots: each does its own strip at the same time, at its own packet rate. Turning it on calls the default set's bots (they do their steps and come to you), or uses the bots already here.",
                HubIcon.Item(244), FeatureKind.Toggle);
            // Built by hand rather than through Flag. Neither ClientSettings.Save nor
            // HubPrefs.Changed is called here; the setter only forwards the new value to
            // MultiClient.MultiPaste.SetEnabled.
            on.GetOn = () => MultiClient.MultiPaste.Enabled;
            on.SetOn = v => MultiClient.MultiPaste.SetEnabled(v);
            on.Keywords = "multi paste multipaste bots paste together schematic tshock plumber";
        }

        /// <summary>A character whose AI is any NPC's, moving with it.</summary>
        private static void Brain(CatalogBuilder b)
        {
            b.Page("NPC Brain", HubIcon.Item(3223)).Below = HubNpcBrain.Draw;
            b.Group("NPC Brain", HubIcon.Item(3223), "Move as any NPC does, with its own AI (pick it below)");
            // Turning on starts the brain with whatever NPC type Movement.NpcBrain.Type already
            // holds (picked in the Below drawer), and turning off calls Stop. The toggle state
            // itself is read back from Active, not stored here.
            Flag(b, "brain-on", "NPC Brain", "Your character moves with the AI of the NPC picked below, as it would chase someone. Same as .npcai.",
                3223, () => Movement.NpcBrain.Active, v => { if (v) Movement.NpcBrain.Start(Movement.NpcBrain.Type); else Movement.NpcBrain.Stop(); });
            HubFeature target = b.Native("brain-target", "Goes After", "The closest player, a player you pick (below), the cursor or the closest enemy. Alone, it goes after the cursor. Right click goes back.",
                HubIcon.Item(1299), FeatureKind.Choice);
            // The mode name is passed through L10n.T, so the label follows the chosen interface
            // language. The index must stay inside TargetModes, which Step ensures.
            target.GetValue = () => L10n.T(Movement.NpcBrain.TargetModes[Movement.NpcBrain.TargetMode]);
            target.Cycle = back => Step(ref Movement.NpcBrain.TargetMode, Movement.NpcBrain.TargetModes.Length, back);
            target.Keywords = "npc brain ai target chase player cursor enemy";
            target.Cheat = false;
            // The last three flags of this page all pass saveClient = true, so each flip is
            // written with the client settings at once.
            Flag(b, "brain-skin", "Look Like It", "You're drawn as the NPC, moving as it does (only on your screen: others see your character).",
                271, () => Movement.NpcBrain.ShowSkin, v => Movement.NpcBrain.ShowSkin = v, true);
            Flag(b, "brain-hide", "Hide Yourself", "With its look on, your own character isn't drawn under it.",
                297, () => Movement.NpcBrain.HidePlayer, v => Movement.NpcBrain.HidePlayer = v, true);
            Flag(b, "brain-shoot", "Let It Shoot", "It shoots as it does in the game. Its shots are yours: they hit enemies (and players in PvP), never you.",
                534, () => Movement.NpcBrain.AllowShoot, v => Movement.NpcBrain.AllowShoot = v, true);
            // Uses an ItemID constant for the icon where most calls pass a raw item number; Flag
            // takes either, since both are ints.
            Flag(b, "brain-summon", "Let It Summon", "It summons what it summons in the game (minions, worm bodies...). Single player only: on a server, only the server makes NPCs.",
                ItemID.SlimeCrown, () => Movement.NpcBrain.AllowSummon, v => Movement.NpcBrain.AllowSummon = v, true);
        }

        /// <summary>.rainbow: the size, spacing and where it writes.</summary>
        private static void Rainbow(CatalogBuilder b)
        {
            // The letter editor is drawn by HubRainbow.Draw below the groups built here.
            b.Page("Rainbow", HubIcon.Item(1260)).Below = HubRainbow.Draw;
            b.Group("Rainbow Text", HubIcon.Item(1260), "How .rainbow writes (letters below: draw your own)");
            // A hand-built slider covering scales 0.3 to 3.0 in steps of 0.1.
            HubFeature size = b.Native("rainbow-size", "Letter Size", "How big .rainbow writes.", HubIcon.Item(1260), FeatureKind.Slider);
            // Inverse mapping: Scale 1.65 gives (1.65 − 0.3) / 2.7 = 0.5.
            size.GetSlider = () => (Gameplay.RainbowText.Scale - 0.3f) / 2.7f;
            // The position becomes one of 28 tenths. Example: f = 0.5 gives 13.5, which Math.Round
            // takes to the even 14, so Scale = 0.3 + 1.4 = 1.7, shown as "170%".
            size.SetSlider = f => { Gameplay.RainbowText.Scale = 0.3f + (float)Math.Round(f * 27) / 10; ClientSettings.Save(); };
            size.GetValue = () => Math.Round(Gameplay.RainbowText.Scale * 100) + "%";
            size.Keywords = "rainbow size scale letters";
            size.Cheat = false;
            // WorldContent.Slider returns the feature it made, so Keywords can be set on the
            // result in the same statement. Here the range is −100 to 300 and the value is shown
            // as the raw number.
            WorldContent.Slider(b, "rainbow-spacing", "Letter Spacing", "Extra room between letters (left: closer together).", 486,
                -100, 300, () => Gameplay.RainbowText.Spacing, v => Gameplay.RainbowText.Spacing = v, v => v.ToString(), false).Keywords = "rainbow spacing letters";
            Flag(b, "rainbow-cursor", "At the Cursor", "The text is written right where your cursor is, centered on it (off: above you, at the height below).",
                1299, () => Gameplay.RainbowText.AtCursor, v => Gameplay.RainbowText.AtCursor = v, true);
            // The formatter uses integer division, which truncates toward zero: −600 shows "-37
            // tiles" and 1200 shows "75 tiles".
            WorldContent.Slider(b, "rainbow-height", "Height Above You", "How high over you the text is written (left: under you).", 393,
                -600, 1200, () => Gameplay.RainbowText.Height, v => Gameplay.RainbowText.Height = v, v => (v / 16) + " tiles", false).Keywords = "rainbow height";
            // Range 1 to 200 bolts per tick. The last argument is true here and on the next
            // slider, unlike the two sliders above.
            WorldContent.Slider(b, "rainbow-speed", "Drawing Speed", "Rainbows sent each tick: faster writing, but the server sees more at once.", 3099,
                1, 200, () => Gameplay.RainbowText.Speed, v => Gameplay.RainbowText.Speed = v, v => v + "/tick", true).Keywords = "rainbow speed";
            WorldContent.Slider(b, "rainbow-max", "Longest Text", "The most letters one .rainbow writes.", ItemID.Book,
                1, 200, () => Gameplay.RainbowText.MaxLetters, v => Gameplay.RainbowText.MaxLetters = v, v => v.ToString(), true).Keywords = "rainbow letters max length";
        }

        /// <summary>Lucy the Axe talks over someone, many lines a second (.lucy <player> <per second>).</summary>
        private static void Lucy(CatalogBuilder b)
        {
            // Same layout as the Rainbow page: a Below drawer plus the groups and features built
            // here.
            b.Page("Lucy", HubIcon.Item(5095)).Below = HubLucy.Draw;
            b.Group("Lucy Chorus", HubIcon.Item(5095), "Lucy the Axe talks over someone, many lines a second");
            // Turning on starts the chorus on whatever Target holds now, which may be a player
            // index or a negative mode code; turning off calls Stop.
            Flag(b, "lucy-on", "Lucy Chorus", "Lucy talks over the one below until you turn it off (.lucy <player> <per second> picks anyone; the Players page has a button too).",
                5095, () => Rendering.LucyChorus.On, v => { if (v) Rendering.LucyChorus.Start(Rendering.LucyChorus.Target); else Rendering.LucyChorus.Stop(); });
            HubFeature target = b.Native("lucy-over", "Over Whom", "You, the mouse or everyone (a player: .lucy <player> or the Players page). Right click goes back.",
                HubIcon.Item(3084), FeatureKind.Choice);
            // Target packs two cases in one int. A value of zero or more is a player, shown by
            // TargetName. A negative value is a mode, decoded as −1 − Target into Targets: −1 is
            // Targets[0], −2 is Targets[1] and −3 is Targets[2].
            target.GetValue = () => Rendering.LucyChorus.Target >= 0 ? Rendering.LucyChorus.TargetName : Rendering.LucyChorus.Targets[-1 - Rendering.LucyChorus.Target];
            // Cycles only among the three mode codes, stepping +1 forward or +2 (one back, mod 3)
            // on right click. A chosen player counts as position 0 first. Example: Target = 4 (a
            // player) gives cur 0, and forward gives 1, so Target = −2. From −3 (cur 2), forward
            // gives 0, so Target = −1.
            target.Cycle = back => { int cur = Rendering.LucyChorus.Target >= 0 ? 0 : -1 - Rendering.LucyChorus.Target; cur = (cur + (back ? 2 : 1)) % 3; Rendering.LucyChorus.Target = -1 - cur; };
            target.Keywords = "lucy target player mouse everyone";
            target.Cheat = false;
            HubFeature rate = b.Native("lucy-rate", "Lines per Second", "How many lines a second (.lucy <player> <number> sets any amount).", HubIcon.Item(5095), FeatureKind.Slider);
            // The same square-root mapping as the Thor rate: rates 1 to 300, with the knob at the
            // middle near 76 lines a second.
            rate.GetSlider = () => (float)Math.Sqrt(Math.Max(0, Math.Min(299, Rendering.LucyChorus.Rate - 1)) / 299f);
            // Squared position, so fine steps at low rates. Example: f = 0.2 gives 0.04 × 299 =
            // 11.96, which rounds to 12, so Rate = 13.
            rate.SetSlider = f => { Rendering.LucyChorus.Rate = 1 + (int)Math.Round(f * f * 299); ClientSettings.Save(); };
            rate.GetValue = () => Rendering.LucyChorus.Rate + "/s";
            rate.Keywords = "lucy rate speed";
            rate.Cheat = false;
            HubFeature once = b.Native("lucy-one", "Say One Line", "Lucy says one line over the one above, now.", HubIcon.Item(5095), FeatureKind.Action);
            once.Verb = "Say";
            // Fires a single line at the current Target value (player or mode code) without
            // touching the on/off state.
            once.Run = () => Rendering.LucyChorus.One(Rendering.LucyChorus.Target);
            once.Cheat = false;
            b.Group("Lucy Lines", HubIcon.Item(ItemID.Book), "What she says");
            // The title string is passed exactly as it is written here.
            HubFeature lines = b.Native("lucy-lines", "lucy::Lines", "Lucy's own lines (everyone sees them, in their language), your lines (IxbeLia players see them) or both. Right click goes back.",
                HubIcon.Item(ItemID.Book), FeatureKind.Choice);
            // Lines indexes LineModes, and Kind below indexes Kinds. Both are kept in range by
            // Step.
            lines.GetValue = () => Rendering.LucyChorus.LineModes[Rendering.LucyChorus.Lines];
            lines.Cycle = back => Step(ref Rendering.LucyChorus.Lines, Rendering.LucyChorus.LineModes.Length, back);
            lines.Keywords = "lucy lines custom own";
            lines.Cheat = false;
            HubFeature kind = b.Native("lucy-kind", "Lucy's Mood", "Which of Lucy's own lines: any, or only the ones she says idle, in storage, thrown away, picked up, chopping trees, gem trees or cactus. Right click goes back.",
                HubIcon.Item(5095), FeatureKind.Choice);
            kind.GetValue = () => Rendering.LucyChorus.Kinds[Rendering.LucyChorus.Kind];
            kind.Cycle = back => Step(ref Rendering.LucyChorus.Kind, Rendering.LucyChorus.Kinds.Length, back);
            kind.Keywords = "lucy kind mood category";
            kind.Cheat = false;
            // Saved with the client settings like the other per-feature flags of this page.
            Flag(b, "lucy-standin", "Others See Lucy Instead", "With your own lines: players without IxbeLia see one of Lucy's lines in their place (IxbeLia players see only yours).",
                5095, () => Rendering.LucyChorus.OthersSeeLucy, v => Rendering.LucyChorus.OthersSeeLucy = v, true);
        }

        /// <summary>One step forward (or back) in the panel's lists: saved, so it comes back next time.</summary>
        private static void Step(ref int value, int count, bool back)
        {
            // Adds count − 1 instead of subtracting 1 so the sum never goes negative before the
            // modulo. Example: count 5, value 0, back gives (0 + 4) % 5 = 4; forward from 4 gives
            // 0. A count of 0 would divide by zero, so every list passed in must be non-empty.
            value = (value + (back ? count - 1 : 1)) % count;
            // Each step is written right away, which is why the choice is still there on the next
            // start.
            ClientSettings.Save();
        }

        /// <summary>A lightning color picker, saved when a pick is done.</summary>
        private static void ThorColor(CatalogBuilder b, string id, string title, string description,
            Func<int> get, Action<int> set, int fallback)
        {
            // Every Thor color picker shares this icon, keywords and save behavior; only the id,
            // text, field accessors and default differ.
            HubFeature f = b.Native(id, title, description, HubIcon.Item(1066), FeatureKind.Color);
            // The stored setting is an int, so reading converts with FromInt and writing converts
            // back with ToInt. Callers only hand over int getters and setters.
            f.GetColor = () => Rendering.Thor.FromInt(get());
            f.SetColor = c => set(Rendering.Thor.ToInt(c));
            // Saving is tied to ColorDone rather than SetColor, so dragging through colors writes
            // nothing until the pick is finished.
            f.ColorDone = ClientSettings.Save;
            // The fallback int becomes the picker's default color once, when the panel is built.
            f.DefaultColor = Rendering.Thor.FromInt(fallback);
            // Shows the color as a chat color tag with its name or hex code; see ColorName.
            f.GetValue = () => ColorName(Rendering.Thor.FromInt(get()));
            f.Keywords = "thor lightning color colour";
            f.Cheat = false;
        }

        private static void Visuals(CatalogBuilder b)
        {
            // A section made only of Rows and Groups plus one custom Discord page. None of its
            // toggles are wired here: each Row names a setting by its first string and gives
            // display text, an icon, search keywords, an optional command and two flags.
            b.Section("visuals", "Visuals", "Light, zoom, hitboxes, shaders and info overlays",
                HubIcon.Item(296), new Color(170, 210, 255));

            b.Page("Rendering", HubIcon.Item(2274));

            b.Group("Light", HubIcon.Item(2274), "See in the dark");
            // The same first string appears as the key and a second time as the shown title only
            // when both read the same; elsewhere the shown title differs from the key.
            b.Row("Fullbright", "Fullbright", "Light up the whole world.", 2274, "light bright dark", ".fb", null, false, true);
            b.Row("Global Brightness", "Brightness", "The least light any block can have. 100% skips lighting completely.", ItemID.Torch,
                "light brightness", ".fb 75", null, true, true);

            b.Group("Camera & Zoom", HubIcon.Item(1299), "See more of the world");
            b.Row("Extended Zoom Out", "Zoom Out Further", "Zoom below 100% (very low zoom costs FPS).", 1299,
                "zoom", ".zoom", null, false, true);
            b.Row("Free Camera", "Free Camera", "Move the camera on its own with WASD (Shift faster, Ctrl slower).", 1299,
                "freecam camera spectate", ".freecam", null, false, true);
            b.Row("Minimum Zoom", "Lowest Zoom", null, 1299, "zoom minimum", null, null, true, true);
            b.Row("Free Camera Speed", "Free Camera Speed", null, 1299, "freecam speed", null, null, true, true);

            b.Group("See More", HubIcon.Item(296), "Potion effects for free");
            b.Row("Force Spelunker", "Spelunker", "Ores and treasure glow.", 296, "ore treasure glow", null, null, false, true);
            b.Row("Force Hunter", "Hunter", "Enemies are outlined.", 304, "enemies outline", null, null, false, true);
            b.Row("Force Dangersense", "Dangersense", "Traps glow.", 2329, "traps", null, null, false, true);
            b.Row("Force Biome Sight", "Biome Sight", "Evil and hallowed blocks glow.", 5211, "biome evil", null, null, false, true);
            b.Row("Always Render Invisible Tiles/Walls", "See Echo Blocks", "Echo blocks and echo-coated blocks are always visible.",
                4392, "echo invisible", null, null, false, true);
            b.Row("Render Other Player's Wire Kites", "See Others' Wires", "Shows the wires of other players' Grand Design.", 3611, "wire grand design", null, null, false, true);

            b.Group("Hitboxes", HubIcon.Item(486), "Draw the boxes the game uses for hits");
            b.Row("Player Hitboxes", "Players", null, 486, "hitbox", null, null, false, true);
            b.Row("NPC Hitboxes", "Creatures", null, 486, "hitbox npc", null, null, false, true);
            b.Row("Projectile Hitboxes", "Projectiles", null, 486, "hitbox projectile", null, null, false, true);
            b.Row("Item Hitboxes", "Dropped Items", null, 486, "hitbox item", null, null, false, true);
            b.Row("Hitbox Style", "Box Style", null, 486, "hitbox style", null, null, true, true);

            b.Group("Shaders & Effects", HubIcon.Item(1066), "How the screen looks");
            b.Row("Use CRT Shader", "Retro CRT", "An unused old-TV screen effect.", 1066, "shader crt retro", null, null, false, true);
            b.Row("Use GameBoy Shader", "Game Boy Colors", "An unused green handheld look.", 1066, "shader gameboy", null, null, false, true);
            b.Row("Disable Blood Moon Shader", "No Blood Moon Tint", null, 4271, "shader blood moon red", null, null, false, true);
            b.Row("Disable Moon Lord Shader", "No Moon Lord Tint", null, 3601, "shader moon lord", null, null, false, true);
            b.Row("Invisible Enemies", "Hide Enemies", "Enemies are not drawn (bosses and town NPCs still are).",
                1752, "hide enemies invisible", null, null, false, true);
            b.Row("Dust Level", "Dust Amount", "0% removes dust, 100% is normal.", ItemID.Bottle, "dust particles", null, null, true, true);
            b.Row("Particle Limiter", "Particle Limit", "How many dust particles can exist at once.", ItemID.Bottle,
                "particles limit", ".particlelimit", null, true, true);

            b.Page("Info Overlays", HubIcon.Item(3124));

            // Group returns the group it created, so Preferences can be set on it in the same
            // statement.
            b.Group("Information", HubIcon.Item(3124), "Extra details on things you point at").Preferences = true;
            b.Row("Show IDs", "Show IDs", "IDs of items, prefixes, NPCs and buffs in their names.", 3124, "id ids", null, null, false, true);
            b.Row("Extra Item Information", "More Item Details", "Extra lines in item tooltips.", ItemID.Book, "item tooltip", null, null, false, true);
            b.Row("Extra NPC Information", "More Creature Details", "Extra data when pointing at a creature.", 3118, "npc info", null, null, false, true);
            b.Row("See Tile Data", "Block Details", "Shows the data of the block under the cursor.", 486, "tile data", ".tiledata", null, false, true);
            b.Row("Paste/Selection Mode Information", "Selection & Paste Details", "Extra numbers while selecting and pasting.",
                486, "selection info", null, null, false, true);
            b.Row("Show Owner of Dropped Items", "Who Dropped It", "Shows the owner of a dropped item under the mouse.", ItemID.Sign, "owner item", null, null, false, true);
            b.Row("Wiki Lookup", "Wiki Lookup", "Hold Q (the Wiki Lookup key) and click an item in your inventory to open it on the Terraria wiki.", ItemID.Book, "wiki lookup q click", null, null, false, true);

            b.Group("Chat Autocomplete", HubIcon.Item(ItemID.Book), "Gray suggestions while you type commands");
            b.Row("No Command Autocomplete", "No Client Command Suggestions",
                "Turns off the suggestions for client commands (.) while you type.", ItemID.Book, "autocomplete tab commands suggestions", null, null, false, true);
            b.Row("No Server Command Autocomplete", "No Server Command Suggestions",
                "Turns off the suggestions for server commands (/) and TShock syntax.", ItemID.Book, "autocomplete tshock server commands", null, null, false, true);
            b.Row("No Smart Autocomplete", "Don't Learn From Me",
                "Suggestions stop learning what you use most, like your /login on each server.", ItemID.Book, "autocomplete smart learn history", null, null, false, true);

            // Like other Custom pages, the Discord page is drawn wholly by its own method and is
            // found through the Find entry below it.
            b.Page("Discord", HubIcon.Item(425)).Custom = HubDiscord.Draw;
            b.Find("Discord", "Show what you play in IxbeLia on your Discord profile: server, players, character, your own lines.", "discord presence rich status profile activity estado perfil");
        }

        private static void Style(CatalogBuilder b)
        {
            // Rows only, grouped by what they change; no native features are built in this
            // section.
            b.Section("style", "Style", "Particles, death effects and colors that show off",
                HubIcon.Item(5075), new Color(230, 150, 255));

            b.Group("Trails & Glow", HubIcon.Item(5075), "Some are visible to other players");
            b.Row("Walking Particles", "Walking Trail", "Leave particles behind you when you walk.", 4822,
                "trail particles walk", null, null, true, true);
            b.Row("Particle Cursor", "Sparkly Cursor", "A particle at your cursor everyone can see.", 5075,
                "cursor particles", null, null, true, true);
            b.Row("Always Have After-Images", "After-Images", "A trail of after-images follows you.", 984,
                "afterimage trail", null, null, false, true);
            b.Row("Always Pulsate", "Pulsate", "You glow in and out.", 1431, "pulse glow", null, null, false, true);

            b.Group("Death Effects", HubIcon.Item(321), "What happens when you die");
            b.Row("Enable Death Particle", "Death Particle", null, 1345, "death particle", null, null, false, true);
            b.Row("Death Particle", "Particle", null, 1345, "death particle", null, null, true, true);
            b.Row("Enable Death Effect", "Death Effect", null, 321, "death effect gore", null, null, false, true);
            b.Row("Death Effect", "Effect", null, 321, "death effect", null, null, true, true);
            b.Row("Enable Death Sound", "Death Sound", null, 507, "death sound", null, null, false, true);
            b.Row("Death Sound", "Sound", null, 507, "death sound", null, null, true, true);
            b.Row("Death Cosmetics for Others", "Death Effects for Everyone", "Other players get death effects too.",
                1175, "death others", null, null, false, true);

            b.Group("Map Colors", HubIcon.Item(893), "Because RGB is cool");
            b.Row("RGB Map Outline for Self", "Rainbow Map Icon", "Your map icon cycles colors.", 893, "rgb map rainbow", null, null, false, true);
            b.Row("RGB Map Icons for NPCs", "Rainbow NPC Icons", null, 893, "rgb map npc", null, null, false, true);
            b.Row("RGB Map Icons for Bosses", "Rainbow Boss Icons", null, 893, "rgb map boss", null, null, false, true);

            // A null description is accepted for a group; the Assistant section does the same for
            // several groups.
            b.Group("Lucy the Axe", HubIcon.Item(5095), null);
            b.Row("Lucy Messages", "Lucy Talks", "Make Lucy talk, or keep her quiet.", 5095, "lucy axe", null, null, true, true);
            b.Row("Lucy Message on Death", "Lucy on Death", "Lucy says something when you die.", 5095, "lucy death", null, null, false, true);
        }

        private static void Multiplayer(CatalogBuilder b)
        {
            // The section icon is a 32×32 cut from a UI texture sheet, taken at the offset given
            // by the Rectangle; the Players page below takes another cell of the same sheet.
            b.Section("multiplayer", "Multiplayer", "Players, chat, servers and anti-lag",
                HubIcon.Texture("Images/UI/PVP_0", new Rectangle(40, 2, 32, 32)), new Color(120, 230, 210));

            b.Page("Players", HubIcon.Texture("Images/UI/PVP_0", new Rectangle(40, 40, 32, 32))).Custom = HubPlayers.Draw;
            b.Find("Players", "Everyone on the server: look, inventory, teleport to them.", "players list inventory teleport spectate");

            b.Page("Online", HubIcon.Item(890));
            b.Group("Awareness", HubIcon.Item(3084), "Know who is around and what the server does");
            b.Row("Player List", "Player List Overlay", "A list of connected players on screen (I = IxbeLia, Z = zMod).",
                3084, "players list overlay", ".playerlist", null, false, false);
            b.Row("Inform Other Clients", "Show Me to IxbeLia Users", "Other IxbeLia users see you in their player list. Off = hidden.",
                890, "share info hidden", ".shareinfo", null, false, false);
            b.Row("Player Vitals", "Player Health Bars", "Health, mana and defense under every player.", 3118, "hp mana defense", null, null, false, false);
            b.Row("Show Netplay Text", "Connection Info", "Network details at the top of the screen.", 3124, "netplay network", null, null, false, false);
            b.Row("Notify When Server Modifies You", "Server Change Alerts", "A chat message when the server changes your player.", 890, "server notify", null, null, false, false);
            b.Row("Notify When Players Connect", "Tell Me When Players Join", "Also reveals vanished players that still send data.", 890, "join connect vanish", null, null, false, false);
            // Saved with the client settings. It only adds detail to the join alerts of the row
            // above and does not switch them on.
            Flag(b, "join-details", "Join Details", "With Tell Me When Players Join: also what they sync (life, buffs, items, mana) and how long they took. Off: only \"is joining\".",
                890, () => Networking.VanishDetection.Detailed, v => Networking.VanishDetection.Detailed = v, true);
            // Also saved with the client settings, so it stays off on later joins once turned off.
            Flag(b, "tshock-probe", "TShock Check on Join",
                "When you join, a test packet tells if the server runs TShock. Some anti-cheats take it as a cheat and stop taking your movement: turn it off there.",
                890, () => Networking.ServerDetection.Probe, v => Networking.ServerDetection.Probe = v, true);

            b.Group("Chat", HubIcon.Item(ItemID.Sign), "A better chat box and colored messages").Preferences = true;
            b.Row("Enhanced Chat Box", "Better Chat Box", "Multi-line chat with selection, copy and paste.", ItemID.Sign, "chat multiline paste", null, null, false, true);
            b.Row("Keep Chat Between Worlds", "Keep Chat History", "The chat stays when you leave a world or server.", ItemID.Sign,
                "chat history keep", ".keepchat", null, false, true);
            b.Row("Anti-Chat Spam", "Hide Chat Spam", "Ignores annoying repeated messages.", ItemID.Sign, "spam chat", null, null, false, true);
            // Colored Chat only switches the feature; the color itself is the separate chatColor
            // picker below.
            Flag(b, "chatcolor-on", "Colored Chat", "Your messages go out in your color for everyone. Items and tags keep working.",
                1066, () => Community.ChatColor.Enabled, v => Community.ChatColor.Enabled = v, true);
            Flag(b, "chatcopy", "Right Click Copies Messages", "With the chat open, right click a message to copy it exactly as it came.",
                ItemID.Sign, () => Community.ChatCopy.Enabled, v => Community.ChatCopy.Enabled = v, true);
            // Unlike ThorColor, this picker reads and writes a Color directly, with no int
            // conversion.
            HubFeature chatColor = b.Native("chatcolor", "Chat Color", "The color of your messages when Colored Chat is on.", HubIcon.Item(1066), FeatureKind.Color);
            chatColor.GetColor = () => Community.ChatColor.Current;
            chatColor.SetColor = c => Community.ChatColor.Current = c;
            // As with the Thor colors, saving waits for the finished pick instead of every change.
            chatColor.ColorDone = ClientSettings.Save;
            // The default comes from Community.ChatColor.DefaultColor, read once when the panel is
            // built.
            chatColor.DefaultColor = Community.ChatColor.DefaultColor;
            chatColor.GetValue = () => ColorName(Community.ChatColor.Current);
            chatColor.Keywords = "chat color colour text tag";
            chatColor.Command = ".chatcolor";
            Flag(b, "translate-on", "Translate My Messages", "What you type goes out in another language. Commands and [tags] stay as typed.",
                4766, () => Community.ChatTranslate.Enabled, v => Community.ChatTranslate.Enabled = v, true);
            // An Action that jumps to another section: OpenSection("translate", 0) opens the
            // Translator's first page, My Messages, the first page added in Translate().
            HubFeature openT = b.Native("translator-open", "Chat Languages", "Pick the language you write in and the one your messages go out in.", HubIcon.Item(4766), FeatureKind.Action);
            // The card's value text is HubTranslate.Summary, assigned as a method group, so it is
            // called each time the value is read.
            openT.GetValue = HubTranslate.Summary;
            openT.Run = () => ClientHub.OpenSection("translate", 0);
            openT.Keywords = "translate translator language idioma traducir english spanish";
            openT.Command = ".translate";
            Flag(b, "translate-in", "Translate Incoming Messages", "The chat shows in your language (the game's one by default). Ctrl + right click translates one message.",
                4766, () => Community.IncomingTranslation.Enabled, v => Community.IncomingTranslation.Enabled = v, true);
            HubFeature openIn = b.Native("translator-incoming", "Incoming Languages", "What to translate and in which language the chat is shown.", HubIcon.Item(890), FeatureKind.Action);
            openIn.GetValue = HubTranslate.IncomingSummary;
            // Index 1 opens Incoming, the second page added in Translate(). Reordering those pages
            // would send both buttons to the wrong place.
            openIn.Run = () => ClientHub.OpenSection("translate", 1);
            openIn.Keywords = "translate incoming chat language idioma traducir received";
            openIn.Command = ".translate in";
            // These Cheat assignments come after the other settings; the order of property sets on
            // a feature does not matter, since each is a separate field.
            openIn.Cheat = false;
            openT.Cheat = false;

            // The chat pictures group is built here, between the Chat group and Server Characters,
            // so it belongs to the Online page of this section.
            ChatPictureSettings(b);

            b.Group("Server Characters", HubIcon.Item(498), "For servers with server-side characters (TShock SSC)").Preferences = true;
            // Rows of this group carry a command string (".ssc", ".ssc twoway") as the sixth
            // argument.
            b.Row("Keep SSC Character (One-Way)", "Save Server Character", "Your local character follows the one on the server.",
                498, "ssc tshock character", ".ssc", null, true, true);
            b.Row("Two-Way SSC Sync", "Two-Way Character Sync", "Whichever side changed last wins. Set it before joining.",
                498, "ssc sync", ".ssc twoway", null, true, true);

            b.Group("Anti-Lag", HubIcon.Item(3099), "Protection against players who spam the server").Preferences = true;
            b.Row("Anti-Lag - Projectile Spam Blocking", "Block Projectile Spam", null, ItemID.WoodenArrow, "lag spam projectile", null, null, false, true);
            b.Row("Anti-Lag - Sound Spam Blocking", "Block Sound Spam", null, 508, "lag spam sound instrument", null, null, false, true);
            b.Row("Anti-Lag - Particle Spam Blocking", "Block Particle Spam", null, 1345, "lag spam particle", null, null, false, true);
            b.Row("Anti-Lag - Low FPS Measures", "Low FPS Rescue", "When FPS drops, clears projectiles, dust and gore.",
                3099, "lag fps", null, null, false, true);

            // HubPipe.Draw takes over the whole page body, like the other Custom pages.
            b.Page("IxbeLia Pipe", HubIcon.Item(ItemID.Wire)).Custom = HubPipe.Draw;
            // Like the other Custom pages, the IxbeLia Pipe page is reached by search only
            // through this entry.
            b.Find("IxbeLia Pipe", "Turn on or off everything that goes between IxbeLia players (games, IxbeLia chat, sharing).", "pipe off on shutdown data network apagar desactivar");
        }

        private static void Sharing(CatalogBuilder b)
        {
            // Four Custom pages, each paired with one Find entry. HubShare provides a separate
            // draw method for each page.
            b.Section("sharing", "Sharing", "Send characters, styles and schematics in chat",
                HubIcon.Item(498), new Color(110, 200, 235));

            b.Page("Characters", HubIcon.Item(498)).Custom = HubShare.DrawCharacters;
            b.Find("Send a character", "Link a .plr in chat: IxbeLia players get the whole character, with its IxbeLia items.", "share send character plr player personaje enviar");

            b.Page("Styles", HubIcon.Item(1071)).Custom = HubShare.DrawStyles;
            b.Find("Character styles", "Hair, clothes and colors from character creation: link them, keep them, try them on.", "style look hair template estilo pelo colores");

            b.Page("Schematics", HubIcon.Item(3061)).Custom = HubShare.DrawSchematics;
            b.Find("Send a schematic", "Link a .TEditSch or what you copied (.copy) in chat, with a map preview.", "schematic tedit copy paste esquematica share");

            b.Page("Received", HubIcon.Item(1869)).Custom = HubShare.DrawReceived;
            b.Find("Received", "What others linked in chat: characters, styles and schematics.", "received inbox shared recibidos");
        }

        /// <summary>Two pages: what you write in, and what others write in.</summary>
        private static void Translate(CatalogBuilder b)
        {
            // The page order in this method fixes the indexes used by the Multiplayer buttons: My
            // Messages is 0 and Incoming is 1.
            b.Section("translate", "Translator", "Your chat in any language: English, Spanish, Portuguese...",
                HubIcon.Item(4766), new Color(130, 215, 170));

            b.Page("My Messages", HubIcon.Item(4766)).Custom = HubTranslate.DrawOutgoing;
            b.Find("Translate my messages", "The language you write in and the one your messages go out in.", "translator translate language chat");
            // A second search entry for the same page, so searches about the translation service
            // land on My Messages as well.
            b.Find("Translation service", "Google Translate or MyMemory; the other one is the fallback.", "translator service google mymemory engine");

            b.Page("Incoming", HubIcon.Item(890)).Custom = HubTranslate.DrawIncoming;
            b.Find("Translate incoming chat", "Which messages are translated and into what language.", "translator translate language incoming");
        }

        /// <summary>Chess, Tic Tac Toe, Tetris, Snake and emulators: between IxbeLia players and with the computer.</summary>
        private static void Games(CatalogBuilder b)
        {
            // All the game search entries come right after the Play games page; the Scores and
            // Customize pages get one entry each.
            b.Section("games", "Games", "Chess, Tic Tac Toe, Tetris, Snake and Pokémon: with IxbeLia players or the computer",
                HubIcon.Item(1774), new Color(255, 170, 110));

            b.Page("Play games", HubIcon.Item(859)).Custom = HubGames.DrawPlay;
            b.Find("Play games", "Tic Tac Toe, Chess, Tetris, Tetris Versus and Snake with IxbeLia players or the computer.", "games chess tetris tictactoe ttt snake invite");
            b.Find("Chess", "Play chess online or against the computer.", "chess ajedrez");
            b.Find("Tetris", "Tetris solo, or Versus against a player.", "tetris versus blocks");
            b.Find("Snake", "The snake of the old phones, with Terraria fruit.", "snake serpiente nokia worm");
            // The search keywords carry extra words in other languages and alternative names so
            // that searches in any of them find the page.
            b.Find("PlayStation Portable", "A PSP in Terraria: your own games, the emulator is downloaded the first time you play.", "psp playstation portable sony emulator ppsspp iso cso umd");
            b.Find("Game Boy Advance", "A GBA and a DS in Terraria: your own games; in Pokémon FireRed, LeafGreen and Emerald you play as your Terraria character.", "pokemon firered leafgreen emerald esmeralda gba gameboy emulator rojo fuego mario zelda nds ds nintendo");

            b.Page("Scores", HubIcon.Item(264)).Custom = HubGames.DrawScores;
            b.Find("Scores", "Global ranking and the ranking of each game.", "scores ranking elo top leaderboard");

            b.Page("Customize", HubIcon.Item(1071)).Custom = HubGames.DrawCustomize;
            b.Find("Game options", "Who starts, colors, computer level, turn time, Tetris and Snake speed.", "games options bot level speed turn snake");
        }

        /// <summary>Control extra characters and send them on their way.</summary>
        private static void Bots(CatalogBuilder b)
        {
            // Six Custom pages, each with one Find entry. Sets and Connection use their own
            // drawers (HubBotSets, HubBotRoutes), and the rest share HubBots.
            b.Section("bots", "Bots", "Extra players you control: play as them, on any server",
                HubIcon.Item(263), new Color(130, 200, 255));

            b.Page("Sessions", HubIcon.Item(263)).Custom = HubBots.DrawSessions;
            b.Find("Bot sessions", "Your bots playing in the background.", "bots sessions multiclient");
            b.Page("New Bot", HubIcon.Item(498)).Custom = HubBots.DrawNew;
            b.Find("New bot", "Start a bot that joins a server.", "bot new join");
            b.Page("Sets", HubIcon.Item(264)).Custom = HubBotSets.Draw;
            b.Find("Bot sets", "Your accounts as a team: they join together, log in and do their steps.", "bots sets team accounts login steps script batch");
            b.Page("Saved", HubIcon.Item(ItemID.Book)).Custom = HubBots.DrawSaved;
            b.Find("Saved bots", "Bots you saved to start again.", "bots saved");
            b.Page("Options", HubIcon.Item(1344)).Custom = HubBots.DrawOptions;
            b.Find("Bot options", "How bots behave.", "bots options");
            b.Page("Connection", HubIcon.Item(4766)).Custom = HubBotRoutes.Draw;
            // The search text for the Connection page, drawn by HubBotRoutes.Draw.
            b.Find("Bots through proxies", "Where bots connect from: your IP, then proxies, never more than the server lets in per IP.", "bots proxy proxies ip limit connection vpn country");
        }

        /// <summary>Proxy locations, your own proxies and their settings.</summary>
        private static void ProxySection(CatalogBuilder b)
        {
            // Three Custom pages from HubProxy, each with its own Find entry.
            b.Section("proxy", "Proxy", "Hide your IP: connect through another country, like a VPN",
                HubIcon.Item(156), new Color(80, 220, 140));

            b.Page("Locations", HubIcon.Item(4766)).Custom = HubProxy.DrawConnectPage;
            b.Find("Proxy locations", "Connect through a proxy in another country.", "proxy vpn country location ip");

            b.Page("My Proxies", HubIcon.Item(ItemID.GoldenKey)).Custom = HubProxy.DrawMine;
            b.Find("My proxies", "Proxies you added yourself.", "proxy vpn mine");

            b.Page("Settings", HubIcon.Item(1344)).Custom = HubProxy.DrawSettings;
            b.Find("Proxy settings", "How proxies are found and tested.", "proxy vpn settings");
        }

        /// <summary>The music and video players, downloads, and the game's own soundtrack.</summary>
        private static void Music(CatalogBuilder b)
        {
            // Rows only. The seventh argument is filled with a short button word ("Open", "Pause",
            // "Skip"...) on some rows and left null on the others.
            b.Section("music", "Music & Video", "Your music, videos and the game's sound",
                HubIcon.Item(562), new Color(255, 160, 220));

            b.Group("Music Player", HubIcon.Item(562), "Play songs and links with .play");
            b.Row("Open Music Player", "Open Music Player", "Now playing, queue, library, favorites, playlists and search.", 562,
                "music window", ".musicui", "Open", false, false);
            // The Rows in the Music Player, Video Player and Downloads groups pass false for their
            // last flag, while those of Game Soundtrack pass true.
            b.Row("Music Module", "Music Player On", "Lets .play play songs and fades out Terraria's music.", 576, "music enable", null, null, false, false);
            b.Row("Mini Player", "Mini Player", "A small floating player while a song plays.", 576, "mini player", ".miniplayer", null, false, false);
            b.Row("Now Playing", "Now Playing", "Click to show the queue.", 576, "song current queue", null, null, true, false);
            b.Row("Pause / Resume", "Pause / Resume", null, 576, "pause play", ".pause", "Pause", false, false);
            b.Row("Skip", "Next Song", null, 576, "skip next", ".skip", "Skip", false, false);
            b.Row("Stop & Clear Queue", "Stop & Clear Queue", null, 576, "stop clear", ".stop", "Stop", false, false);
            b.Row("Loop", "Repeat", "Off, this song, or the whole queue.", 576, "loop repeat", ".loop", null, false, false);
            b.Row("Music Volume", "Music Player Volume", "Separate from Terraria's volume.", 576, "volume", ".volume", null, true, false);
            b.Row("Autoplay", "Autoplay", "Keeps playing related songs when the queue ends.", 576, "autoplay related", ".autoplay", null, false, false);
            b.Row("Play In Background", "Play in Background", "Songs keep playing with the game minimized.", 576, "background minimized", ".background", null, false, false);
            b.Row("Mute Terraria Music", "Quiet Game Music", "Terraria's music fades out while a song plays.", 576, "mute game music", null, null, false, false);
            b.Row("Music Chat Messages", "Music Messages in Chat", "Commands, all, or none. Right click goes back.", ItemID.Sign, "chat messages", ".music chat", null, true, false);

            b.Group("Video Player", HubIcon.Item(1299), "YouTube and video links, inside the game");
            b.Row("Open Video Player", "Open Video Player", "Search, watch, continue where you stopped, save videos.", 1299,
                "video youtube watch movie", ".video", "Open", false, false);
            b.Row("Quiet Game While Playing", "Quiet Game While Playing", "Game sounds fade out while a song or video plays.", 507, "quiet sound effects ambience video", ".video quiet", null, false, false);

            b.Group("Downloads", HubIcon.Item(ItemID.WoodenChest), "Where songs come from");
            b.Row("Open Music Folder", "Open Music Folder", "Downloaded songs, settings and yt-dlp.", ItemID.WoodenChest, "folder files", null, "Open", false, false);
            b.Row("Load Cookies", "Load Cookies", "For videos that need a login. Right click removes them.", ItemID.Book, "cookies login youtube", ".loadcookies", "Load", false, false);
            b.Row("Update yt-dlp", "Update yt-dlp", "Gets the newest yt-dlp.", 509, "ytdlp youtube update", ".ytdlp", "Update", false, false);

            // The soundtrack rows share the keywords "theme classic" or "theme disable", so a
            // search for either word lists the whole set.
            b.Group("Game Soundtrack", HubIcon.Item(567), "Old themes and fewer special themes").Preferences = true;
            b.Row("Mute Game Sound", "Mute the Game", "Music, sound and ambience off; again to bring your volumes back.", 507, "mute sound", ".mute", null, false, true);
            b.Row("Swap Music", "Swap Soundtrack", "Switch soundtrack until you leave the world.", 567, "otherworld soundtrack", null, null, true, true);
            b.Row("Force Soundtrack", "Always This Soundtrack", null, 567, "soundtrack force", null, null, true, true);
            b.Row("Revert Jungle Night Theme", "Old Jungle Night", null, 567, "theme classic", null, null, false, true);
            b.Row("Revert Underground Jungle Theme", "Old Underground Jungle", null, 567, "theme classic", null, null, false, true);
            b.Row("Classic Dungeon Theme", "Old Dungeon Theme", null, 567, "theme classic", null, null, false, true);
            b.Row("Classic Underworld Theme", "Old Underworld Theme", null, 567, "theme classic", null, null, false, true);
            b.Row("Revert Underground Desert Theme", "Old Underground Desert", null, 567, "theme classic", null, null, false, true);
            b.Row("Revert Duke Fishron Theme", "Old Duke Fishron Theme", null, 567, "theme classic", null, null, false, true);
            b.Row("Classic Goblin Army Theme", "Old Goblin Army Theme", null, 567, "theme classic", null, null, false, true);
            b.Row("Classic Pirate Invasion Theme", "Old Pirate Theme", null, 567, "theme classic", null, null, false, true);
            b.Row("Disable Morning Rain Theme", "No Morning Rain Theme", null, 567, "theme disable", null, null, false, true);
            b.Row("Disable Storm Theme", "No Storm Theme", null, 567, "theme disable", null, null, false, true);
            b.Row("Disable Windy Day Theme", "No Windy Day Theme", null, 567, "theme disable", null, null, false, true);
            b.Row("Disable Slime Rain Theme", "No Slime Rain Theme", null, 567, "theme disable", null, null, false, true);
            b.Row("Disable Graveyard Theme", "No Graveyard Theme", null, 567, "theme disable", null, null, false, true);
            b.Row("Disable Town Themes", "No Town Themes", null, 567, "theme disable", null, null, false, true);
        }

        /// <summary>The assistant, the questions, and the settings in one place.</summary>
        private static void Assistant(CatalogBuilder b)
        {
            // The page order in this section fixes the indexes used by OpenSection("ai", n) below:
            // Assistant 0, Names 1, Ask 2, Connection 3, Plugin Maker 4.
            b.Section("ai", "AI Assistant", "Answers your questions with the web, and replies for you while you are away",
                HubIcon.Item(531), new Color(120, 200, 255));

            b.Page("Assistant", HubIcon.Item(531));
            b.Group("Ask Anything", HubIcon.Item(487), "Questions answered with web search: .ask <question>");
            // An Action card that jumps to the Ask page (index 2). Wide is set on this card and on
            // the other jump cards of this page.
            HubFeature ask = b.Native("ai-ask", "Ask Settings", "Language, tone, length, web search, models... and a box to ask right there.", HubIcon.Item(487), FeatureKind.Action);
            ask.GetValue = HubAsk.Summary;
            // The index must match the position of the Ask page, the third page added in this
            // method.
            ask.Run = () => ClientHub.OpenSection("ai", 2);
            ask.Keywords = "ask question search web internet google answer pregunta buscar";
            ask.Command = ".ask";
            ask.Wide = true;
            ask.Cheat = false;
            HubFeature setup = b.Native("ai-connection", "API Key & Connection", "Your Groq key (or the built-in one), a connection test and the search key.", HubIcon.Item(ItemID.GoldenKey), FeatureKind.Action);
            setup.GetValue = HubAiSetup.Summary;
            // Index 3 is the Connection page.
            setup.Run = () => ClientHub.OpenSection("ai", 3);
            setup.Keywords = "ai api key groq token endpoint connection brave search";
            setup.Wide = true;
            setup.Cheat = false;
            b.Group("Plugin Maker", HubIcon.Item(398), "An AI that writes, builds and fixes plugins for you: .pluginai <message>");
            HubFeature maker = b.Native("ai-pluginmaker", "Plugin Maker", "Tell it what plugin you want (or what to change in one): it writes the C#, compiles it and turns it on, like a programmer friend.", HubIcon.Item(398), FeatureKind.Action);
            maker.GetValue = HubPluginMaker.Summary;
            // Index 4 is the Plugin Maker page, the last page added here.
            maker.Run = () => ClientHub.OpenSection("ai", 4);
            maker.Keywords = "plugin maker ai code coder agent make create build fix imgui harmony deepseek nvidia mistral programar";
            maker.Command = ".pluginai";
            maker.Wide = true;
            maker.Cheat = false;
            // The description tells the user where the key is set: in the Connection page built
            // below.
            b.Group("Auto Reply", HubIcon.Item(531), "Uses Groq (key in Connection)").Preferences = true;
            b.Row("AFK AI", "Reply for Me", "Answers for you when someone mentions you.", 531, "ai afk chat bot", ".ai", null, false, true);
            HubFeature names = b.Native("ai-names", "Names It Answers To", "Your name and nicknames. Click to add or remove them.", HubIcon.Item(890), FeatureKind.Action);
            names.GetValue = HubAiNames.Summary;
            // Index 1 opens the Names page, the second page added in this method.
            names.Run = () => ClientHub.OpenSection("ai", 1);
            names.Keywords = "ai nick nickname names mention call alias";
            names.Command = ".ai nick";
            names.Wide = true;
            names.Cheat = false;
            b.Row("Reply to Everyone", "Reply to Everyone", "Also answers messages meant for you that don't mention you.", 890, "ai reply", null, null, false, true);
            b.Row("Include Game Info", "Tell It About the Game", "The world, players online and your character.", 4766, "ai context game", null, null, false, true);
            b.Group("Reply Style", HubIcon.Item(ItemID.Sign), null).Preferences = true;
            b.Row("Lowercase Replies", "Lowercase", null, ItemID.Sign, "ai lowercase", null, null, false, true);
            b.Row("Remove Accents", "No Accents", null, ItemID.Sign, "ai accents", null, null, false, true);
            b.Row("Remove Emojis", "No Emojis", null, ItemID.Sign, "ai emoji", null, null, false, true);
            b.Group("Model & Timing", HubIcon.Item(1344), null).Preferences = true;
            b.Row("AI Model", "Model", "Click to switch Groq models.", 1344, "ai model groq", ".ai model", null, true, true);
            b.Row("AI Temperature", "Creativity", "Lower is more predictable, higher is more creative.", 1344, "ai temperature", null, null, true, true);
            b.Row("AI Reply Delay", "Typing Delay", "Waits before sending, like a person typing.", 3099, "ai delay", null, null, true, true);
            b.Row("AI Cooldown", "Time Between Replies", null, 3099, "ai cooldown", null, null, true, true);
            b.Row("AI Context Messages", "Messages Remembered", null, ItemID.Book, "ai context memory", null, null, true, true);
            b.Group("Tools", HubIcon.Item(509), null);
            b.Row("Test AI", "Try It", "Asks something and shows the answer only to you.", 531, "ai test", ".ai test", "Test", false, false);
            b.Row("Forget Conversation", "Forget the Chat", null, 348, "ai forget", ".ai forget", "Forget", false, false);
            // The seventh argument here is "Edit", and the first of the two flags is true, unlike
            // the other tool rows.
            b.Row("Edit AI Config (Prompt, About Me, Key...)", "Edit AI Settings", "Opens EllaLin.json: prompt, about me, nicknames, language, key...", ItemID.Book, "ai config prompt key", null, "Edit", true, false);
            b.Row("Reload AI Config", "Reload AI Settings", null, ItemID.Book, "ai reload", null, "Reload", false, false);

            // These pages are added after the Assistant page's groups, which is what gives them
            // the indexes 1 to 4 used above.
            b.Page("Names", HubIcon.Item(890)).Custom = HubAiNames.Draw;
            b.Find("AI names", "Names the assistant answers to.", "ai assistant names");
            b.Page("Ask", HubIcon.Item(487)).Custom = HubAsk.Draw;
            b.Find("Ask the AI", "Ask the assistant anything (.ask).", "ai ask assistant question groq");
            b.Page("Connection", HubIcon.Item(ItemID.GoldenKey)).Custom = HubAiSetup.Draw;
            b.Find("AI connection", "The assistant's key and model.", "ai key model groq connection");
            // A second search entry for the Connection page, for searches about the Plugin Maker's
            // key.
            b.Find("NVIDIA API key", "The Plugin Maker's key (free at build.nvidia.com), and Mistral's.", "nvidia mistral api key plugin maker");
            b.Page("Plugin Maker", HubIcon.Item(398)).Custom = HubPluginMaker.Draw;
            b.Find("Plugin Maker", "An AI that makes and changes plugins: writes the C#, builds it, turns it on.", "plugin maker ai code agent create build fix pluginai");
        }

        private static void Toolkit(CatalogBuilder b)
        {
            // Two Custom pages from HubToolkit, each with a Find entry.
            b.Section("toolkit", "My Toolkit", "Your own buttons and saved setups", HubIcon.Item(1923), new Color(255, 200, 120));

            b.Page("My Buttons", HubIcon.Item(ItemID.FallenStar)).Custom = HubToolkit.DrawActions;
            b.Find("My buttons", "Buttons that send commands or messages.", "toolkit buttons macros commands");
            b.Page("Setups", HubIcon.Item(ItemID.Book)).Custom = HubToolkit.DrawProfiles;
            b.Find("Button setups", "Sets of buttons to switch between.", "toolkit setups profiles");
        }

        private static void Feedback(CatalogBuilder b)
        {
            // New Report is added first, so OpenSection("feedback", 0) from the Settings report
            // button lands on it.
            b.Section("feedback", "Report a Bug", "Bugs, ideas and crash reports for the developers", HubIcon.Item(3194), new Color(240, 120, 130));

            b.Page("New Report", HubIcon.Item(3194)).Custom = HubFeedback.DrawReport;
            b.Find("Report a bug", "Send a bug report or a suggestion.", "bug report suggestion feedback");
            b.Page("Crashes", HubIcon.Item(167)).Custom = HubFeedback.DrawCrashes;
            b.Find("Crashes", "Crash reports of the client.", "crash reports");
            b.Page("My Reports", HubIcon.Item(ItemID.Book)).Custom = HubFeedback.DrawHistory;
            b.Find("My reports", "Reports you sent.", "reports history");
        }

        private static void Settings(CatalogBuilder b)
        {
            // The section icon and the Interface page icon are the same 32×32 cut of a settings
            // texture.
            b.Section("settings", "Settings", "How this panel looks and works", HubIcon.Texture("Images/UI/Settings_Inputs_2", new Rectangle(0, 0, 32, 32)), new Color(200, 210, 230));

            b.Page("Interface", HubIcon.Texture("Images/UI/Settings_Inputs_2", new Rectangle(0, 0, 32, 32)));
            b.Group("Look", HubIcon.Item(1066), "Make the panel yours");
            HubFeature theme = b.Native("theme", "Theme", "Colors named after places of the world. Right click goes back.", HubIcon.Item(1066), FeatureKind.Choice);
            // Shows the name of the theme in use; Cycle below finds the next one by name too.
            theme.GetValue = () => HubTheme.Current.Name;
            theme.Cycle = back =>
            {
                // The theme is found by name, not by reference. If the current name is not in
                // HubTheme.All, FindIndex returns −1.
                int index = Array.FindIndex(HubTheme.All, t => t.Name == HubTheme.Current.Name);
                // Wraps both ways without going negative. Example with 8 themes: index 7 forward
                // gives 0, and index 0 back gives 7. From −1, forward gives 0 and back gives 6.
                index = (index + (back ? HubTheme.All.Length - 1 : 1)) % HubTheme.All.Length;
                // Only the name is stored in the preferences; HubPrefs.Changed then tells the
                // preferences that something moved.
                HubPrefs.Theme = HubTheme.All[index].Name;
                HubPrefs.Changed();
            };
            theme.Keywords = "color colour theme ocean forest crimson hallow dungeon desert underworld shimmer";
            HubFeature opacity = b.Native("opacity", "Opacity", "How much of the game shows through the panel.", HubIcon.Item(ItemID.Bottle), FeatureKind.Slider);
            // Opacity runs from 0.5 to 1.0, so 0.75 maps to 0.5 on the slider.
            opacity.GetSlider = () => (HubPrefs.Opacity - 0.5f) / 0.5f;
            // Eleven steps of 0.05. Example: f = 0.33 gives 3.3, which rounds to 3, so Opacity =
            // 0.5 + 3/20 = 0.65, shown as "65%".
            opacity.SetSlider = f => { HubPrefs.Opacity = 0.5f + (float)Math.Round(f * 10) / 20; HubPrefs.Changed(); };
            opacity.GetValue = () => Math.Round(HubPrefs.Opacity * 100) + "%";
            opacity.Wide = true;
            HubFeature scale = b.Native("scale", "Panel Size", "Makes the whole panel bigger or smaller.", HubIcon.Item(1299), FeatureKind.Slider);
            // Scale runs from 0.8 to 1.3. Example: Scale 1.05 gives (1.05 − 0.8) / 0.5 = 0.5.
            scale.GetSlider = () => (HubPrefs.Scale - 0.8f) / 0.5f;
            // Same snapping as opacity. Example: f = 1 gives 0.8 + 10/20 = 1.3, shown as "130%".
            scale.SetSlider = f => { HubPrefs.Scale = 0.8f + (float)Math.Round(f * 10) / 20; HubPrefs.Changed(); };
            scale.GetValue = () => Math.Round(HubPrefs.Scale * 100) + "%";
            scale.Wide = true;
            // These flags keep saveClient false, so they go through HubPrefs.Changed, matching
            // that they read and write HubPrefs fields.
            Flag(b, "compact", "Compact Cards", "Smaller cards, no descriptions: more on screen.", ItemID.Book, () => HubPrefs.Compact, v => HubPrefs.Compact = v);
            Flag(b, "descriptions", "Show Descriptions", "A short line under every feature.", ItemID.Sign, () => HubPrefs.ShowDescriptions, v => HubPrefs.ShowDescriptions = v);
            Flag(b, "sidebar", "Slim Sidebar", "Only the section icons on the left.", 1923, () => HubPrefs.CollapsedSidebar, v => HubPrefs.CollapsedSidebar = v);
            Flag(b, "animations", "Animations", "Smooth movement of switches, cards and pages.", 4068, () => HubPrefs.Animations, v => HubPrefs.Animations = v);
            Flag(b, "sounds", "Interface Sounds", "The little ticks when you point at and click things.", 507, () => HubPrefs.Sounds, v => HubPrefs.Sounds = v);
            Flag(b, "openhome", "Always Open on Home", "Off (normal): the panel opens where you left it.",
                ItemID.FallenStar, () => HubPrefs.OpenOnHome, v => HubPrefs.OpenOnHome = v);
            // Run takes ClientHub.ResetWindow as a method group; the Verb is the word on the
            // button.
            HubFeature openLast = b.Native("resetwindow", "Reset Window", "Puts the panel back in the middle with its normal size.", HubIcon.Item(ItemID.MagicMirror), FeatureKind.Action);
            openLast.Verb = "Reset";
            openLast.Run = ClientHub.ResetWindow;
            HubFeature classic = b.Native("classic", "Classic Interface", "Go back to the old panel (come back with .menu new).", HubIcon.Item(ItemID.Book), FeatureKind.Action);
            classic.Verb = "Switch";
            // Switching passes true to SetClassic; the description names the command that switches
            // back.
            classic.Run = () => ClientHub.SetClassic(true);
            classic.Keywords = "old legacy classic ui interface";

            b.Group("Sections", HubIcon.Item(1923), "Hide the sections you never use (search still finds their features)");
            // Skips sections marked Special and the Settings section itself, so Settings cannot be
            // hidden from here. Only sections added before this point are listed, which is why
            // Settings is built last.
            foreach (HubSection section in b.Sections.Where(s => !s.Special && s.Id != "settings"))
            {
                // The id is copied to a local so each toggle's lambdas keep their own section's id
                // string.
                string id = section.Id;
                HubFeature shown = b.Native("show-" + id, section.Title, "Show it in the sidebar.", section.Icon, FeatureKind.Toggle);
                // A section counts as shown when its id is absent from HiddenSections.
                shown.GetOn = () => !HubPrefs.HiddenSections.Contains(id);
                // Removing first and then adding only when hiding means the id is never in the
                // list twice, whatever the starting state.
                shown.SetOn = v => { HubPrefs.HiddenSections.Remove(id); if (!v) HubPrefs.HiddenSections.Add(id); HubPrefs.Changed(); };
                shown.Keywords = "hide sidebar section";
            }

            b.Page("Client", HubIcon.Item(1344));
            b.Group("Screen Buttons", HubIcon.Item(ItemID.Acorn), "Small buttons next to your hearts; hold one to drag it").Preferences = true;
            b.Row("Client Menu Button", "Panel Button (Tree)", "Opens and closes this panel.", ItemID.Acorn, "hud tree button", ".hud menu", null, false, false);
            b.Row("My Character Button", "My Character Button", "Your head: opens My Character.", 498, "hud head character", ".hud character", null, false, false);
            b.Row("Music Note Button", "Music Note Button", "Opens the music player.", 576, "hud note music", ".hud note", null, false, false);
            b.Row("Use Windows Cursor", "Windows Cursor", "The normal Windows mouse instead of Terraria's.",
                1344, "cursor mouse", null, null, false, false);
            // DisplayScaling.Set is passed as the setter directly. With saveClient false,
            // HubPrefs.Changed also runs after it.
            Flag(b, "dpiaware", "Sharp Display (DPI Aware)", "With Windows scaling at 125% or more: the game draws at your screen's real resolution, sharper and with everything smaller. Off: Windows stretches it like always. Takes effect when the game starts again.",
                ItemID.Lens, () => Core.DisplayScaling.DpiAware, Core.DisplayScaling.Set);
            // The FNA switch and graphics driver choice are only built on Windows; on other
            // systems these features are not added at all.
            if (Core.HostOS.IsWindows)
            {
                // The note about XNA is appended to the text once, when the panel is built, from
                // Engine.XnaMissing at that time.
                Flag(b, "use-fna", "Use FNA Engine", "Off (the default): the game runs on XNA like Terraria always has on Windows. On: it runs on FNA, the engine Linux and Mac use. Try it if XNA gives you trouble. Takes effect when the game starts again." + (Core.Engine.XnaMissing ? " XNA is not installed on this PC, so FNA is used anyway." : ""),
                    1344, () => Core.Engine.UseFna, Core.Engine.Set);
                HubFeature driver = b.Native("graphics-driver", "Graphics Driver", "Only with the FNA engine: what draws the game. Automatic uses Direct3D 11 and moves to OpenGL by itself if the graphics card stops working with it. Try another one if the game crashes or flickers. Takes effect when the game starts again. Right click goes back.",
                    HubIcon.Item(ItemID.Lens), FeatureKind.Choice);
                // The driver index is clamped into the list before use, so an out-of-range stored
                // value shows the first or last name. Example: with 3 drivers and Driver = 5, the
                // name shown is Drivers[2]. " (now …)" is added only when Active is non-empty.
                driver.GetValue = () => Core.GraphicsBackend.Drivers[Math.Max(0, Math.Min(Core.GraphicsBackend.Driver, Core.GraphicsBackend.Drivers.Length - 1))]
                    + (Core.GraphicsBackend.Active.Length > 0 ? " (now " + Core.GraphicsBackend.Active + ")" : "");
                // Steps the driver with the same wrap-around formula as Step, but hands the result
                // to GraphicsBackend.Set instead of writing a field here.
                driver.Cycle = back => Core.GraphicsBackend.Set((Core.GraphicsBackend.Driver + (back ? Core.GraphicsBackend.Drivers.Length - 1 : 1)) % Core.GraphicsBackend.Drivers.Length);
                driver.Keywords = "graphics driver directx d3d opengl vulkan gpu video crash";
                driver.Cheat = false;
            }
            b.Group("Client", HubIcon.Item(1344), "General behavior");
            HubFeature language = b.Native("language", "Language", "The language of IxbeLia's menus and messages: the game's own, or another one. Import and export language files there too.", HubIcon.Item(4766), FeatureKind.Action);
            language.Verb = "Change";
            language.Command = ".language";
            // The keywords include the word for language in several scripts, so the card is found
            // whatever language the user searches in.
            language.Keywords = "language idioma lingua sprache langue язык 语言 言語 translate";
            language.Cheat = false;
            // Falls back twice: to the "en" pack when no pack is current, and to the plain text
            // "English" when that lookup gives null.
            language.GetValue = () => (L10n.CurrentPack ?? L10n.Find("en"))?.Name ?? "English";
            language.Run = LanguageWindow.Open;
            Flag(b, "remember", "Remember What Was On", "Features that were on come back on next time you play.", ItemID.Book, () => Building.Selection.RememberEnabled, v => Building.Selection.RememberEnabled = v, true);
            // The toggle shows the opposite of SystemOff, and PluginHost.SetSystemOn is used
            // directly as the setter, so on means the plugin system is running.
            Flag(b, "plugins", "Plugins & TerraAngel", "ImGui, the plugin overlay (Insert, .ta) and every plugin. Off: all of it is unloaded at once and the client is as it always was.",
                2731, () => !PluginHost.SystemOff, PluginHost.SetSystemOn);
            Flag(b, "tatheme", "TerraAngel ImGui Theme", "Plugin windows (ImGui) look like TerraAngel's instead of following the panel's theme.",
                2731, () => ImGuiTheme.TerraAngelTheme, v => ImGuiTheme.TerraAngelTheme = v, true);
            // The namespace is written out in full here.
            Flag(b, "crashreports", "Send Crash Reports", "When the game crashes, the error goes to the developers so it gets fixed. Off: crashes are only kept in Report a Bug > Crashes.",
                167, () => IxbeLia.Feedback.FeedbackReports.AutoCrashReports, v => IxbeLia.Feedback.FeedbackReports.AutoCrashReports = v, true);
            HubFeature reportButton = b.Native("report", "Report a Bug or Idea", "Tell the developers about a bug, or suggest a feature.", HubIcon.Item(3194), FeatureKind.Action);
            reportButton.Verb = "Open";
            reportButton.GetValue = HubFeedback.Summary;
            // Opens the Report a Bug section at index 0, its New Report page.
            reportButton.Run = () => ClientHub.OpenSection("feedback", 0);
            reportButton.Keywords = "bug report suggest suggestion idea feedback crash problem error";
            reportButton.Command = ".report";
            reportButton.Cheat = false;
            // The stored flag is the opposite of what the card shows: the toggle is on when
            // HideWelcomeMessage is false, and the setter negates the value back.
            Flag(b, "welcome", "Welcome Message", "The IxbeLia message when you join a world.", ItemID.Sign, () => !ClientLifecycle.HideWelcomeMessage, v => ClientLifecycle.HideWelcomeMessage = !v, true);
            HubFeature mockCase = b.Native("textcolor", "Client Text Color", "The color of IxbeLia's messages in the chat.", HubIcon.Item(1066), FeatureKind.Color);
            // An empty or null TextColor counts as the default: the card shows "Default" in the
            // accent color. Any other value is named by ColorName.
            mockCase.GetValue = () => (ClientChat.TextColor ?? "").Length == 0 ? "[c/" + Hex(ClientChat.AccentColor) + ":Default]" : ColorName(ClientChat.AccentColor);
            mockCase.GetColor = () => ClientChat.AccentColor;
            // Choosing exactly the default color stores an empty string, so the default shows
            // again; other picks are stored as "R,G,B", e.g. pure red becomes "255,0,0".
            mockCase.SetColor = c => ClientChat.TextColor = c == ClientChat.DefaultTextColor ? "" : c.R + "," + c.G + "," + c.B;
            mockCase.ColorDone = ClientSettings.Save;
            mockCase.DefaultColor = ClientChat.DefaultTextColor;
            mockCase.Keywords = "chat color textcolor";
            mockCase.Command = ".textcolor";
            HubFeature prefix = b.Native("prefix", "Command Prefix", "The symbol IxbeLia commands start with. Right click goes back.", HubIcon.Item(ItemID.Sign), FeatureKind.Choice);
            // Shows the current prefix in the accent color, followed by how the help command is
            // typed with it, e.g. ". (.help)".
            prefix.GetValue = () => "[c/" + Hex(ClientChat.AccentColor) + ":" + ChatCommands.CommandSpecifier + "]  (" + ChatCommands.CommandSpecifier + "help)";
            // Cycling goes through the fixed symbol list in CyclePrefix.
            prefix.Cycle = CyclePrefix;
            prefix.Keywords = "command prefix specifier dot";
            prefix.Command = ".prefix";
            HubFeature save = b.Native("save", "Save Settings Now", "Writes every setting to QuameNex.json.", HubIcon.Item(ItemID.Book), FeatureKind.Action);
            save.Verb = "Save";
            save.Command = ".config";
            // Writes both stores (client settings and panel preferences), then confirms in chat.
            save.Run = () => { ClientSettings.Save(); HubPrefs.Save(); ClientChat.Info("Settings saved."); };
            b.Group("Reset to Defaults", HubIcon.Item(348), "Turns off a whole area and puts its values back");
            // The first argument pairs a reset action with an area after "@"; the button word on
            // all these rows is "Reset".
            b.Row("Disable All@Player", "Reset Player & Combat", null, ItemID.LifeCrystal, "reset disable", null, "Reset", false, false);
            b.Row("Disable All@Travel", "Reset Movement", null, ItemID.HermesBoots, "reset disable", null, "Reset", false, false);
            b.Row("Disable All@Informational", "Reset Info Overlays", null, 3124, "reset disable", null, "Reset", false, false);
            b.Row("Disable All@Render", "Reset Visuals", null, 296, "reset disable", null, "Reset", false, false);
            b.Row("Disable & Reset All@Cosmetic", "Reset Style", null, 5075, "reset disable", null, "Reset", false, false);
            b.Row("Disable & Reset All@Miscellaneous", "Reset World Tools & Misc", null, 1923, "reset disable", null, "Reset", false, false);
            b.Row("Disable & Reset All@World Edit", "Reset Building", null, 3061, "reset disable", null, "Reset", false, false);
            b.Row("Disable All@Biome Spoofers", "Reset Fake Biomes", null, 194, "reset disable", null, "Reset", false, false);
            b.Row("Disable & Reset All@Audio Tweaks", "Reset Soundtrack", null, 567, "reset disable", null, "Reset", false, false);
            b.Row("Disable All@Music", "Reset Music Player", null, 576, "reset disable", null, "Reset", false, false);
            b.Row("Disable All@AI", "Reset AI Assistant", null, 531, "reset disable", null, "Reset", false, false);
            b.Group("Panel Data", HubIcon.Item(ItemID.WoodenChest), null);
            HubFeature clearFavorites = b.Native("clearfav", "Clear Favorites", "Removes every favorite (click twice).",
                HubIcon.Texture("Images/UI/ButtonFavoriteInactive"), FeatureKind.Action);
            clearFavorites.Verb = "Clear";
            // Confirm is set only on this button, so Clear Favorites asks for a second click;
            // Clear Recently Used below runs at once.
            clearFavorites.Confirm = true;
            // Empties the list and marks the preferences changed so the empty list is kept.
            clearFavorites.Run = () => { HubPrefs.Favorites.Clear(); HubPrefs.Changed(); };
            HubFeature clearRecent = b.Native("clearrecent", "Clear Recently Used", null, HubIcon.Item(3099), FeatureKind.Action);
            clearRecent.Verb = "Clear";
            clearRecent.Run = () => { HubPrefs.Recent.Clear(); HubPrefs.Changed(); };
        }

        /// <summary>The chat pictures group: on/off, sizes, and quick ways to send.</summary>
        private static void ChatPictureSettings(CatalogBuilder b)
        {
            // Every feature in this group is saved with the client settings: the flags pass true,
            // and the choices save inside PictureChoice.
            b.Group("Chat Pictures", HubIcon.Item(3059), "Send pictures and videos (as GIFs) in the chat").Preferences = true;
            Flag(b, "chatpics-on", "Chat Pictures", "Send pictures in the chat (the picture button on the chat bar, Ctrl+V, .sendpic) and see the ones IxbeLia players send.",
                3059, () => ChatImages.ChatImages.Enabled, v => ChatImages.ChatImages.Enabled = v, true);
            HubFeature send = b.Native("chatpics-send", "Send Pictures", "Pick pictures or a video; they wait above the chat bar until you send a message.",
                HubIcon.Item(3059), FeatureKind.Action);
            send.Verb = "Pick";
            send.Command = ".sendpic";
            send.Keywords = "image picture photo screenshot gif video send imgur paste";
            send.Cheat = false;
            // Run points straight at the picker method; nothing is saved here.
            send.Run = ChatImages.ChatAttachments.OpenPicker;
            Flag(b, "chatpics-show", "Show Pictures in Chat", "Picture links IxbeLia players send show as framed thumbnails. Off: they stay links.",
                3059, () => ChatImages.ChatImages.ShowInChat, v => ChatImages.ChatImages.ShowInChat = v, true);
            // Each value pairs with the name at the same index: 3 lines is "Small", 8 is "Huge". A
            // stored value outside the list shows as the raw number.
            PictureChoice(b, "chatpics-size", "Thumbnail Size", "How tall pictures are in the chat. Right click goes back.",
                new[] { 3, 4, 6, 8 }, new[] { "Small", "Medium", "Large", "Huge" }, () => ChatImages.ChatImages.ThumbLines, v => ChatImages.ChatImages.ThumbLines = v);
            // The values are listed as 1 then 0, so the first option shown, "IxbeLia only", is the
            // stored value 1, and "Server chat" is 0.
            PictureChoice(b, "chatpics-via", "Send Pictures Through", "IxbeLia only: your pictures go straight to IxbeLia players (the server and other clients never see them). Server chat: they go in the normal chat, as short codes or links. Your text always goes to the normal chat. Right click goes back.",
                new[] { 1, 0 }, new[] { "IxbeLia only", "Server chat" }, () => ChatImages.ChatImages.SendVia, v => ChatImages.ChatImages.SendVia = v);
            Flag(b, "chatpics-codes", "Send Pictures as Short Codes", "Your pictures go as a few words between « » instead of a long Imgur link: players without IxbeLia see short random words. IxbeLia players see the picture either way. Off: the links are sent as they are.",
                3059, () => ChatImages.PictureCodes.Enabled, v => ChatImages.PictureCodes.Enabled = v, true);
            Flag(b, "chatpics-animate", "Animate GIFs", "GIFs move in the chat and in the viewer. Off: they stand still.",
                3059, () => ChatImages.ChatImages.Animate, v => ChatImages.ChatImages.Animate = v, true);
            Flag(b, "chatpics-autoload", "Load Pictures Automatically", "Off: a picture loads when you click it (Imgur doesn't see you until then).",
                3059, () => ChatImages.ChatImages.AutoLoad, v => ChatImages.ChatImages.AutoLoad = v, true);
            Flag(b, "chatpics-button", "Picture Button on the Chat Bar", "A little framed picture at the end of the chat bar opens the file picker.",
                3059, () => ChatImages.ChatImages.AttachButton, v => ChatImages.ChatImages.AttachButton = v, true);
            Flag(b, "chatpics-gifbutton", "GIF Button on the Chat Bar", "A GIF button next to the picture button opens the GIF search (any GIF, or anime reactions). Also .gif; .hug, .pat, .kiss... send a reaction with a GIF.",
                3059, () => ChatImages.ChatImages.GifButton, v => ChatImages.ChatImages.GifButton = v, true);
            Flag(b, "chat-emoticons", "Emoticons Button on the Chat Bar", "The emote bubble on the chat bar opens a small panel of text emoticons (:) ^_^ uwu...); a click writes one in your message.",
                3059, () => ChatImages.EmoticonPicker.Button, v => ChatImages.EmoticonPicker.Button = v, true);
            HubFeature gifs = b.Native("chatpics-gifs", "Search GIFs", "Trending and search (Klipy), and anime reactions by kind (nekos.best). The GIF goes with your next message.",
                HubIcon.Item(3059), FeatureKind.Action);
            gifs.Verb = "Open";
            gifs.Command = ".gif";
            gifs.Keywords = "gif gifs anime reaction hug pat kiss klipy nekos search";
            gifs.Cheat = false;
            // Wrapped in a lambda that calls Open with no arguments.
            gifs.Run = () => ChatImages.GifPicker.Open();
            Flag(b, "chatpics-paste", "Ctrl+V Attaches Pictures", "A copied picture (or picture files copied in Explorer) is attached when you paste in the chat.",
                3059, () => ChatImages.ChatImages.PasteImages, v => ChatImages.ChatImages.PasteImages = v, true);
            // With names null the number is shown with the unit: 10 shows "10 seconds". A stored
            // 12, which is not in the list, still shows as "12 seconds", and the next click moves
            // it to 5.
            PictureChoice(b, "chatpics-gif-length", "Video GIF Length", "How much of a video goes in its GIF (from the start). Right click goes back.", new[] { 5, 10, 15, 20, 30 }, null, () => ChatImages.ChatImages.GifSeconds, v => ChatImages.ChatImages.GifSeconds = v, " seconds");
            PictureChoice(b, "chatpics-gif-size", "Video GIF Size", "Width of the GIF a video becomes: bigger is sharper and heavier. Right click goes back.", new[] { 240, 320, 360, 480, 640 }, null, () => ChatImages.ChatImages.GifWidth, v => ChatImages.ChatImages.GifWidth = v, " px wide");
            PictureChoice(b, "chatpics-gif-fps", "Video GIF Smoothness", "Frames a second of a video's GIF: more is smoother and heavier. Right click goes back.", new[] { 10, 12, 15, 20, 25 }, null, () => ChatImages.ChatImages.GifFps, v => ChatImages.ChatImages.GifFps = v, " fps");
            // Opens the folder of pictures saved from the viewer.
            HubFeature folder = b.Native("chatpics-folder", "Saved Pictures", "Pictures you saved from the viewer.", HubIcon.Item(ItemID.WoodenChest), FeatureKind.Action);
            folder.Verb = "Open";
            folder.Command = ".sendpic folder";
            folder.Cheat = false;
            // The folder is created first, so opening it works even before any picture has been
            // saved; CreateDirectory does nothing if it already exists.
            folder.Run = () => { System.IO.Directory.CreateDirectory(ChatImages.ChatImages.SavedFolder); Terraria.Utils.OpenFolder(ChatImages.ChatImages.SavedFolder); };
        }

        /// <summary>A setting with a few fixed values (size, length): it turns through them.</summary>
        private static void PictureChoice(CatalogBuilder b, string id, string title, string description, int[] values, string[] names, Func<int> get, Action<int> set, string unit = "")
        {
            // All picture choices share this icon, keywords and Cheat setting; only the values,
            // names, accessors and unit differ.
            HubFeature feature = b.Native(id, title, description, HubIcon.Item(3059), FeatureKind.Choice);
            feature.Cheat = false;
            feature.Keywords = "chat picture image gif video";
            feature.GetValue = () =>
            {
                // Looks up the stored value in the fixed list; −1 means it is not one of the
                // offered values.
                int index = Array.IndexOf(values, get());
                // A name is used only when names were given and the value is listed; otherwise it
                // reads the value again and adds the unit. Example for Thumbnail Size: 6 shows
                // "Large" and 5 shows "5".
                return names != null && index >= 0 ? names[index] : get() + unit;
            };
            feature.Cycle = back =>
            {
                int index = Array.IndexOf(values, get());
                // A value not in the list jumps to the first entry in either direction. Otherwise
                // it wraps like Step: for five values, index 0 back gives 4.
                index = index < 0 ? 0 : (index + (back ? values.Length - 1 : 1)) % values.Length;
                set(values[index]);
                // Saved right after the new value is set, with the client settings.
                ClientSettings.Save();
            };
        }

        /// <summary>A toggle, saved with the client settings or with the panel's preferences.</summary>
        internal static void Flag(CatalogBuilder b, string id, string title, string description, int icon,
            Func<bool> get, Action<bool> set, bool saveClient = false)
        {
            // Wraps the common toggle: the icon number becomes an item icon, and the getter is
            // used as is.
            HubFeature f = b.Native(id, title, description, HubIcon.Item(icon), FeatureKind.Toggle);
            f.GetOn = get;
            // The setter runs first, then the change is persisted, through ClientSettings.Save
            // when saveClient is true or through HubPrefs.Changed otherwise. Callers pick the
            // store that owns the value they change.
            f.SetOn = v => { set(v); if (saveClient) ClientSettings.Save(); else HubPrefs.Changed(); };
        }

        /// <summary>A color as chat text: [c/RRGGBB:Name].</summary>
        private static string ColorName(Color color) =>
            "[c/" + Hex(color) + ":" + (NamedColors.NameOf(color) ?? "#" + Hex(color)) + "]";

        /// <summary>
        /// Fifteen prefix symbols in cycle order, starting with '.'.
        /// </summary>
        private static readonly char[] _prefixes = { '.', '!', '#', '$', '%', '&', '*', '-', '+', '=', '~', ';', ',', '?', '@' };

        private static void CyclePrefix(bool back)
        {
            // Finds the current prefix in the list; a prefix not in it gives −1.
            int index = Array.IndexOf(_prefixes, ChatCommands.CommandSpecifier);
            // An unlisted prefix resets to '.' in either direction. Otherwise it wraps: forward
            // from '@', the last symbol, gives '.', and back from '.' gives '@'.
            index = index < 0 ? 0 : (index + (back ? _prefixes.Length - 1 : 1)) % _prefixes.Length;
            ChatCommands.CommandSpecifier = _prefixes[index];
            // Saved at once with the client settings.
            ClientSettings.Save();
        }

        /// <summary>
        /// Two uppercase hex digits per channel, alpha ignored. Example: R 255, G 40, B 220 gives
        /// "FF28DC". ColorName uses it both inside the chat tag and as the fallback name when
        /// NamedColors has none.
        /// </summary>
        private static string Hex(Color color) => color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
    }
}
