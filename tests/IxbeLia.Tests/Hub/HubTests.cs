/*
 * Tests that drive the new hub panel the way the game loop does, then check which section and page
 * it shows, how its switches toggle, search, favorites and the Turn All Off confirmation. Most
 * tests call ClientLifecycle.Update, ClientHub.Activate or a chat command, then read
 * ClientHub.CurrentSection and CurrentPage. Titles are compared through
 * HubCatalog.Section(...).Pages[CurrentPage]. The two typing tests draw frames through Online and
 * parse the text that IXBELIA_DRAW_TRACE names. Each line of that text is "x y text", which they
 * use to find boxes and read what the panel shows. Settings are static and shared, so tests set
 * back what they turn on.
 */
using System;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Hub;
using IxbeLia.Items;
using IxbeLia.Menu;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Net;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Xunit;

namespace IxbeLia.Tests.Hub
{
    /// <summary>The panel, after the client's start, in the stand-in's blank world, driven as the game drives it.</summary>
    public class HubTests
    {
        public HubTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test: the world
            // is entered, and the new panel with no hidden sections is forced, whatever an earlier
            // test left.
            HeadlessRun.InWorld();
            HubPrefs.UseClassic = false;
            HubPrefs.HiddenSections.Clear();
        }

        /// <summary>The panel key, as a frame of the game sees it (pressed, then let go).</summary>
        static void PressPanelKey()
        {
            // Held for one update, then released in a second, so the next call starts from a key
            // that is up and is seen as a fresh press.
            Main.keyState = new KeyboardState(Keys.OemTilde);
            ClientLifecycle.Update();
            Main.keyState = new KeyboardState();
            ClientLifecycle.Update();
        }

        /// <summary>
        /// Fails with the missing id in the message, rather than with a null reference later in the
        /// test.
        /// </summary>
        static HubFeature Feature(string id) => HubCatalog.Find(id) ?? throw new Xunit.Sdk.XunitException("no feature " + id);

        [Fact]
        public void ThePanelKeyOpensHomeWithOneExploreTilePerSection()
        {
            // The panel should land on home. TildeTerminal is forced closed and one update runs
            // with no key held, so the first press below opens the panel.
            HubPrefs.OpenOnHome = true;
            InputState.TildeTerminal = false;
            ClientLifecycle.Update();
            PressPanelKey();
            Assert.True(InputState.TildeTerminal);
            Assert.True(ClientHub.TakesPanel);
            Assert.Equal("home", ClientHub.CurrentSection);
            // Compared as an ordered sequence, so adding, removing or reordering a non-special
            // section in the catalog fails here until this list is updated.
            Assert.Equal(new[] { "items", "world", "visuals", "style", "multiplayer", "sharing", "bots", "games", "translate", "proxy", "music", "ai", "toolkit", "feedback", "experimental", "settings" },
                HubCatalog.Sections.Where(s => !s.Special).Select(s => s.Id));
            // The same key closes the panel again.
            PressPanelKey();
            Assert.False(InputState.TildeTerminal);
        }

        /// <summary>Switches that unload plugins, change the engine, or need a server or a creature to go on.</summary>
        static readonly string[] NeedsMore = { "plugins", "use-fna", "multipaste-on", "brain-on", "lucy-on" };

        [Fact]
        public void EveryPageOpensAndItsFirstSwitchWorks()
        {
            // Visits every page of every section, special ones included, by index.
            foreach (HubSection section in HubCatalog.Sections)
            {
                for (int page = 0; page < section.Pages.Count; page++)
                {
                    ClientHub.OpenSection(section.Id, page);
                    Assert.Equal(section.Id, ClientHub.CurrentSection);
                    Assert.Equal(page, ClientHub.CurrentPage);
                    HubPage p = section.Pages[page];
                    // A page counts as non-empty if it draws its own content (Custom) or has at
                    // least one group; each group must then hold at least one feature.
                    Assert.True(p.Custom != null || p.Groups.Count > 0, section.Id + "/" + p.Title + " is empty");
                    Assert.All(p.Groups, g => Assert.True(g.Features.Count > 0, section.Id + "/" + p.Title + "/" + g.Title + " is empty"));
                    // Only the first toggle on the page is tried, and the ids in NeedsMore are
                    // skipped. A page with no other toggle is checked only for content.
                    HubFeature toggle = p.Groups.SelectMany(g => g.Features).FirstOrDefault(f => f.Kind == FeatureKind.Toggle && !NeedsMore.Contains(f.Id));
                    if (toggle == null) continue;
                    bool was = toggle.IsOn;
                    // Two activations must flip the switch and flip it back, so the test leaves
                    // every setting as it found it.
                    ClientHub.Activate(toggle);
                    Assert.NotEqual(was, toggle.IsOn);
                    ClientHub.Activate(toggle);
                    Assert.Equal(was, toggle.IsOn);
                }
            }
        }

        [Fact]
        public void SearchFindsFeaturesAndPagesAndOpensThem()
        {
            // The search matches on words that are not in the id ("thor-rate"), so Matches looks
            // beyond the id.
            Assert.Contains(HubCatalog.Features, f => f.Id == "thor-rate" && f.Matches("lightning per second"));
            // Single requires exactly one page find for "songs harp"; a second page matching would
            // throw here.
            HubFind songs = HubCatalog.Finds.Single(f => f.Matches("songs harp"));
            ClientHub.OpenSection(songs.Section.Id, songs.PageIndex);
            Assert.Equal("Songs", HubCatalog.Section(ClientHub.CurrentSection).Pages[ClientHub.CurrentPage].Title);
            Assert.DoesNotContain(HubCatalog.Features, f => f.Matches("no such feature anywhere"));
        }

        [Fact]
        public void AFavoriteIsKeptAndComesBackOnHome()
        {
            HubFeature thor = Feature("thor");
            // Taken out first, so the toggle below always adds the favorite, whatever an earlier
            // run left in the list.
            HubPrefs.Favorites.Remove(thor.Id);
            HubPrefs.ToggleFavorite(thor);
            HubPrefs.Save();
            Assert.Contains(thor, HubPrefs.Favorites.Select(HubCatalog.Find));
            // Save writes IxneRio.json in the client's folder; the quoted id in its text shows the
            // favorite was written.
            Assert.Contains("\"thor\"", System.IO.File.ReadAllText(System.IO.Path.Combine(ClientSettings.IxbeLiaFolder, "IxneRio.json")));
            // A second toggle takes the favorite out of the in-memory list.
            HubPrefs.ToggleFavorite(thor);
            Assert.DoesNotContain(thor.Id, HubPrefs.Favorites);
        }

        [Fact]
        public void TurnAllOffAsksTwiceThenTurnsOffWhatIsOnButNotPreferences()
        {
            HubFeature thor = Feature("thor"), compact = Feature("compact");
            // Snapshot of what is on now, so it can be turned back on at the end.
            var wereOn = ClientHub.ActiveFeatures().ToList();
            thor.SetOn(true);
            compact.SetOn(true);
            Assert.Contains(thor, ClientHub.ActiveFeatures());
            // "compact" is on yet not listed as active, so ActiveFeatures leaves it out; that is
            // why Turn All Off must not touch it.
            Assert.DoesNotContain(compact, ClientHub.ActiveFeatures());
            // Built here rather than taken from the catalog. Confirm makes the first activation
            // only ask, and the second runs TurnAllOff.
            var allOff = new HubFeature { Id = "hub:alloff", NativeKind = FeatureKind.Action, Confirm = true, Run = ClientHub.TurnAllOff };
            ClientHub.Activate(allOff);
            Assert.True(thor.IsOn);
            // After one activation nothing is off yet; the action waits in the confirming state.
            Assert.True(ClientHub.Confirming(allOff));
            ClientHub.Activate(allOff);
            Assert.False(thor.IsOn);
            // TurnAllOff switched thor off but left compact on.
            Assert.True(compact.IsOn);
            compact.SetOn(false);
            // What was on before (the TShock check on join among them) is on again for the tests after.
            foreach (HubFeature feature in wereOn)
                feature.SetOn(true);
        }

        [Fact]
        public void TheCharacterEditorTakesThePanelUntilASectionOpens()
        {
            // Opening the editor also opens the panel (TildeTerminal), and it keeps the panel
            // until a section is opened.
            HubCharacterEditor.OpenNew(false);
            Assert.True(HubCharacterEditor.IsOpen);
            Assert.True(InputState.TildeTerminal);
            Assert.Equal("New character", HubCharacterEditor.Title);
            ClientHub.OpenSection("home");
            Assert.False(HubCharacterEditor.IsOpen);
        }

        [Fact]
        public void ShowPlayerOpensThePlayerViewOnThePlayersPage()
        {
            // Jumps to the multiplayer section's Players page and aims the player view at the
            // local player; Close clears it so later tests start without it.
            ClientHub.ShowPlayer(Main.myPlayer);
            Assert.Equal("multiplayer", ClientHub.CurrentSection);
            Assert.Equal("Players", HubCatalog.Section("multiplayer").Pages[ClientHub.CurrentPage].Title);
            Assert.Equal(Main.myPlayer, HubPlayerView.Target);
            HubPlayerView.Close();
        }

        [Fact]
        public void MyItemsAndTheItemEditorOpenOnTheirItemsPages()
        {
            Item sword = new Item();
            sword.SetDefaults(Terraria.ID.ItemID.CopperShortsword);
            // A design captured from a fresh copper shortsword; Show and EditDesign each switch to
            // their own page of the items section.
            ItemDesign design = ItemDesign.Capture(sword);
            HubMyItems.Show(design);
            Assert.Equal("My Items", HubCatalog.Section("items").Pages[ClientHub.CurrentPage].Title);
            HubItemEditor.EditDesign(design);
            Assert.Equal("items", ClientHub.CurrentSection);
            Assert.Equal("Item Editor", HubCatalog.Section("items").Pages[ClientHub.CurrentPage].Title);
        }

        [Fact]
        public void TheChatLanguageButtonsOpenTheTranslatorPages()
        {
            // Two features in the translate section that open pages directly, each checked by its
            // title.
            ClientHub.Activate(Feature("translator-open"));
            Assert.Equal("My Messages", HubCatalog.Section("translate").Pages[ClientHub.CurrentPage].Title);
            ClientHub.Activate(Feature("translator-incoming"));
            Assert.Equal("translate", ClientHub.CurrentSection);
            Assert.Equal("Incoming", HubCatalog.Section("translate").Pages[ClientHub.CurrentPage].Title);
        }

        [Fact]
        public void CommandsOpenTheirSections()
        {
            // Each chat command leaves the panel on its section or page; they run in sequence from
            // one test, so each one must move the panel from wherever the previous one left it.
            HeadlessRun.Chat(".report");
            Assert.Equal("feedback", ClientHub.CurrentSection);
            HeadlessRun.Chat(".songs");
            Assert.Equal("Songs", HubCatalog.Section("experimental").Pages[ClientHub.CurrentPage].Title);
            HeadlessRun.Chat(".bots");
            Assert.Equal("bots", ClientHub.CurrentSection);
            HeadlessRun.Chat(".proxy");
            Assert.Equal("proxy", ClientHub.CurrentSection);
            HeadlessRun.Chat(".pluginai open");
            Assert.Equal("Plugin Maker", HubCatalog.Section("ai").Pages[ClientHub.CurrentPage].Title);
            // ".menu classic" and ".menu new" switch between the classic and the new panel.
            HeadlessRun.Chat(".menu classic");
            Assert.True(ClientHub.ClassicNow);
            HeadlessRun.Chat(".menu new");
            Assert.True(ClientHub.TakesPanel);
        }

        [Fact]
        public void RenderingRowsChangeTheirFeaturesAndAgreeWithTheCommands()
        {
            // Rows of the classic panel appear in the hub as "row:" plus the row's label, and act
            // on the same settings as the chat commands.
            HubFeature fullbright = Feature("row:Fullbright"), brightness = Feature("row:Global Brightness"), spelunker = Feature("row:Force Spelunker");
            // Starts from fullbright off at level 0, so the first activation turns it on.
            IxbeLia.Rendering.FullbrightLighting.Set(0f, false);
            ClientHub.Activate(fullbright);
            Assert.True(IxbeLia.Rendering.FullbrightLighting.Enabled);
            // The .fb command turns it off again, and the row reads the same state, so it reports
            // off.
            Assert.Contains("Fullbright off", HeadlessRun.Chat(".fb"));
            Assert.False(fullbright.IsOn);
            // Moving the brightness slider to 0.4 shows "40%" and also turns fullbright back on.
            brightness.SetSlider(0.4f);
            Assert.Equal("40%", brightness.Value);
            Assert.True(fullbright.IsOn);
            ClientHub.Activate(spelunker);
            // One update applies the forced spelunker effect to the local player's findTreasure
            // flag; the second activation below turns it off.
            ClientLifecycle.Update();
            Assert.True(Main.LocalPlayer.findTreasure);
            ClientHub.Activate(spelunker);
            // Leaves fullbright on at level 0 for the tests after.
            IxbeLia.Rendering.FullbrightLighting.Set(0f, true);
            Assert.Contains(HubCatalog.Features, f => f.Id == "row:Extended Zoom Out" && f.Matches("zoom"));
        }

        [Fact]
        public void ARowWorksThroughItsClassicEntry()
        {
            HubFeature crt = Feature("row:Use CRT Shader");
            bool was = IxbeLia.Rendering.WorldView.UseCrt;
            // Activating the row flips WorldView.UseCrt, and the row's IsOn reads that value back;
            // the second activation restores it.
            ClientHub.Activate(crt);
            Assert.NotEqual(was, IxbeLia.Rendering.WorldView.UseCrt);
            Assert.Equal(IxbeLia.Rendering.WorldView.UseCrt, crt.IsOn);
            ClientHub.Activate(crt);
        }

        /// <summary>An edit of the same box on the next item, right after switching to it, is undone on its own.</summary>
        [Fact]
        public void AnEditRightAfterSwitchingItemsCanBeUndone()
        {
            Item sword = new Item();
            sword.SetDefaults(Terraria.ID.ItemID.CopperShortsword);
            // Path of the text file written on each drawn frame, one "x y text" line per piece of
            // text.
            string trace = Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE");
            // The Damage box: the number drawn on the Damage row, right of its label.
            string[] DamageBox()
            {
                Online.Frame();
                string[] screen = File.ReadAllLines(trace);
                // The label line is split into its x and y.
                string[] label = screen.First(l => l.EndsWith(" Damage")).Split(' ');
                // The box is the first line whose text is an integer, drawn more than 100 to the
                // right of the label and less than 12 off its y. For example, with the label at
                // "300 400 Damage", the line "450 402 5" qualifies (450 > 400, |402 − 400| = 2).
                return screen.Select(l => l.Split(new[] { ' ' }, 3)).First(p => p.Length == 3 && int.TryParse(p[2], out _)
                    && int.Parse(p[0]) > int.Parse(label[0]) + 100 && Math.Abs(int.Parse(p[1]) - int.Parse(label[1])) < 12);
            }
            void TypeDamage(string digit)
            {
                string[] box = DamageBox();
                // Clicks just inside the box's top-left text position to focus it, types one
                // character, draws a frame, then clicks the Damage label, away from the box.
                Online.Click(int.Parse(box[0]) + 4, int.Parse(box[1]) + 6);
                TextInputEXT.Feed(digit[0]);
                Online.Frame();
                Online.Click("Damage");
            }
            try
            {
                HubItemEditor.EditDesign(ItemDesign.Capture(sword));
                TypeDamage("5");
                // A fresh capture of the same sword, opened right after the first edit: the second
                // item the undo must work on.
                HubItemEditor.EditDesign(ItemDesign.Capture(sword));
                string before = DamageBox()[2];
                TypeDamage("7");
                Assert.NotEqual(before, DamageBox()[2]);
                // Undo must take back the edit of "7" on this item, not the edit on the earlier
                // one.
                Online.Click("Undo");
                Assert.Equal(before, DamageBox()[2]);
            }
            finally { HubInput.Focus = null; }
        }

        /// <summary>Characters typed through the window's text input reach the Plugin Maker's box, and
        /// Shift+Enter starts a new line there without opening the chat.</summary>
        [Fact]
        public void TypingReachesATextAreaAndShiftEnterStartsANewLine()
        {
            // Page 4 of the ai section, opened by index. With TildeTerminal set, the panel takes
            // the keyboard.
            ClientHub.OpenSection("ai", 4);
            InputState.TildeTerminal = true;
            try
            {
                // The box is found by its placeholder text.
                Online.Click("Tell it what to make or change...  (/ for commands, Shift+Enter: new line)");
                // One frame per character, so each one goes through the text input as it would in
                // play.
                void Type(string text) { foreach (char c in text) { TextInputEXT.Feed(c); Online.Frame(); } }
                Type("hello");
                // Shift+Enter is held for one frame, then every key is released.
                Keyboard.Feed(new[] { Keys.LeftShift, Keys.Enter });
                Online.Frame();
                Keyboard.Feed(new Keys[0]);
                Type("world");
                string[] screen = File.ReadAllLines(Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE"));
                int hello = Array.FindIndex(screen, l => l.EndsWith(" hello"));
                // "hello" and "world" on two lines one after the other shows the newline went into
                // the box.
                Assert.True(hello >= 0 && screen[hello + 1].EndsWith(" world"), "The box showed: " + string.Join(" / ", screen));
                // Enter with Shift did not open the chat line.
                Assert.False(Main.drawingPlayerChat);
            }
            finally { HubInput.Focus = null; }
        }
    }
}
