/*
 * Tests of the classic cheat panel, the on-screen buttons, My Character's buff page, the title
 * menu's platform picker and the multiplayer lobby. Input is set through Main's mouse and key
 * fields, then the client or its UI is run one update or draw at a time. Clicks are a press in one
 * call and a release in the next. Panel rows are found by hit-testing the UI, like the mouse
 * would, and HUD buttons by positions worked out from their layout constants. Tests that change
 * shared state (classic mode, chat, game menu, saved settings, world files) put it back in finally
 * blocks.
 */
using System.IO;
using System.Linq;
using IxbeLia.Assistant;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Hub;
using IxbeLia.Menu;
using IxbeLia.Music;
using IxbeLia.Networking;
using IxbeLia.Rendering;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameContent.UI.Elements;
using Terraria.GameContent.UI.States;
using Terraria.UI;
using Terraria.UI.Gamepad;
using Xunit;

namespace IxbeLia.Tests.Menu
{
    /// <summary>The classic panel, the screen buttons, My Character and the title menu's picker, in the stand-in's blank world.</summary>
    public class MenuTests
    {
        public MenuTests()
        {
            HeadlessRun.InWorld();
            // Both buttons start up, so a press left by an earlier test does not count as a click
            // here.
            Main.mouseLeft = Main.mouseRight = false;
        }

        /// <summary>One update of the client with this key held, then one with it let go.</summary>
        static void Press(Keys key)
        {
            // One update with the key down and one with it up, so each call is a single press.
            Main.keyState = new KeyboardState(key);
            ClientLifecycle.Update();
            Main.keyState = new KeyboardState();
            ClientLifecycle.Update();
        }

        /// <summary>A left click on the panel's UI at the middle of an element: pressed in one update, let go in the next.</summary>
        static void Click(UIElement element)
        {
            // Aims at the middle of the element's laid-out box: a box at X 100 with width 50 puts
            // the mouse at 125.
            CalculatedStyle box = element.GetDimensions();
            Main.mouseX = (int)(box.X + box.Width / 2);
            Main.mouseY = (int)(box.Y + box.Height / 2);
            Main.mouseLeft = true;
            // The UI is updated once with the button down and once with it up, to make one click.
            MenuState.CustomUI2.Update(Main.gameTimeCache);
            Main.mouseLeft = false;
            MenuState.CustomUI2.Update(Main.gameTimeCache);
        }

        /// <summary>The panel's row with this label, found where the mouse would find it.</summary>
        static UIElement Row(string label)
        {
            // Walks down the screen at x 900 in steps of 4 and returns the first element under
            // that point whose label matches. Toggles, list items and simple buttons each keep
            // their label in a different member.
            for (int y = 0; y < Main.screenHeight; y += 4)
            {
                UIElement at = CheatPanel.UiStateNewCheatPanel.GetElementAt(new Vector2(900, y));
                if ((at is MenuToggle toggle && toggle.LabelText == label) || (at is MenuListItem item && item.Name == label)
                    || (at is MenuSimpleItem button && button.LabelText == label))
                    return at;
            }
            // Reached when no element at x 900 carries the label.
            throw new Xunit.Sdk.XunitException("no row " + label);
        }

        [Fact]
        public void TheClassicPanelOpensWithTheKeyAndARowOfEachPageChangesItsSetting()
        {
            // Switches to the classic panel; finally puts the new one back for the other tests.
            HubPrefs.UseClassic = true;
            try
            {
                // An update with no key down first, so the press below is seen as a new one.
                ClientLifecycle.Update();
                Press(Keys.OemTilde);
                Assert.True(InputState.TildeTerminal);
                Assert.Same(CheatPanel.UiStateNewCheatPanel, MenuState.CustomUI2.CurrentState);
                var panel = CheatPanel.UiStateNewCheatPanel;
                // The values before clicking, so each row's effect can be checked as a change,
                // whatever it was.
                bool crt = WorldView.UseCrt, netplay = Networking.NetDebug.ShowNetplayText, swap = Main.swapMusic, note = HudButtons.MusicNote, reply = AiAssistant.ReplyToEveryone;
                int walk = Cosmetics.WalkParticleType;
                (string page, string row)[] rows =
                {
                    ("Render", "Use CRT Shader"), ("Cosmetic", "Walking Particles"), ("Informational", "Show Netplay Text"),
                    ("Audio Tweaks", "Swap Music"), ("Music", "Music Note Button"), ("AI", "Reply to Everyone"),
                };
                foreach (var (page, row) in rows)
                {
                    // Each page is chosen by its title's index before its row is clicked.
                    panel.Select(CheatPanel.Pages.FindIndex(p => p.Title == page));
                    Click(Row(row));
                }
                Assert.NotEqual(crt, WorldView.UseCrt);
                // "Walking Particles" cycles its value forward once within 0..3, rather than
                // flipping a flag.
                Assert.Equal(MenuControls.Cycle(walk, 0, 3, false), Cosmetics.WalkParticleType);
                Assert.NotEqual(netplay, Networking.NetDebug.ShowNetplayText);
                Assert.NotEqual(swap, Main.swapMusic);
                Assert.NotEqual(note, HudButtons.MusicNote);
                Assert.NotEqual(reply, AiAssistant.ReplyToEveryone);
                // The setting is saved at once. bool.ToString gives "True" or "False", so it is
                // lowered to match the JSON.
                Assert.Contains("\"UseCRTShader\": " + WorldView.UseCrt.ToString().ToLowerInvariant(), File.ReadAllText(HeadlessRun.SettingsFile));
                Press(Keys.OemTilde);
                Assert.False(InputState.TildeTerminal);
            }
            finally
            {
                HubPrefs.UseClassic = false;
            }
        }

        [Fact]
        public void TheTypedTildeDoesNotOpenThePanelWhileChatting()
        {
            ClientLifecycle.Update();
            // While the chat line is open, the tilde is typed text and must not toggle the panel.
            Main.drawingPlayerChat = true;
            try
            {
                Press(Keys.OemTilde);
                Assert.False(InputState.TildeTerminal);
            }
            finally
            {
                Main.drawingPlayerChat = false;
            }
        }

        [Fact]
        public void CyclingWrapsAtBothEndsAndAStrayValueStartsOver()
        {
            // Forward from the top (3) wraps to the bottom (0), and backward from 0 wraps to 3.
            Assert.Equal(0, MenuControls.Cycle(3, 0, 3, false));
            Assert.Equal(3, MenuControls.Cycle(0, 0, 3, true));
            Assert.Equal(2, MenuControls.Cycle(1, 0, 3, false));
            // A value outside 0..3, such as 9, goes back to the bottom in either direction.
            Assert.Equal(0, MenuControls.Cycle(9, 0, 3, true));
        }

        /// <summary>Presses and lets go of the left button on a screen button, drawing the buttons each time as the game does.</summary>
        static void ClickHud(Vector2 center)
        {
            Main.mouseX = (int)center.X;
            Main.mouseY = (int)center.Y;
            // The HUD buttons read the click while being drawn, so drawing once with the button
            // down and once with it up makes a click.
            Main.mouseLeft = Main.mouseLeftRelease = true;
            HudButtons.DrawInGame(Main.spriteBatch);
            Main.mouseLeft = false;
            HudButtons.DrawInGame(Main.spriteBatch);
        }

        [Fact]
        public void TheScreenButtonsOpenThePanelMyCharacterAndTheMusicWindow()
        {
            HudButtons.ResetPositions();
            HudButtons.MusicNote = HudButtons.ClientMenu = HudButtons.MyCharacter = true;
            // The music note button's centre. The other two sit to its left, one GameSize + 6
            // apart: My Character one step away, the client menu two.
            Vector2 note = new Vector2(HudButton.UiScreenSize.X - 315f, 28f);
            bool music = MusicPlayerWindow.WindowOpen;
            ClickHud(note - new Vector2(2 * (HudButtons.GameSize + 6f), 0));
            Assert.True(InputState.TildeTerminal);
            ClickHud(note - new Vector2(HudButtons.GameSize + 6f, 0));
            Assert.IsType<CharacterWindow>(MenuState.CustomUI2.CurrentState);
            ClickHud(note);
            Assert.NotEqual(music, MusicPlayerWindow.WindowOpen);
            // Closes the music window if the click opened it, and puts the classic panel back as
            // the UI's state.
            if (MusicPlayerWindow.WindowOpen) MusicPlayerWindow.ToggleWindow();
            MenuState.CustomUI2.SetState(CheatPanel.UiStateNewCheatPanel);
        }

        [Fact]
        public void MyCharactersBuffPageGivesABuffForGoodOnARightClick()
        {
            InputState.TildeTerminal = true;
            CharacterWindow.OpenBuffs();
            // The window is 900 wide in the middle of the 1920 screen, 120 from the top; the buff grid
            // starts 80 under its inner top, and the first buff is its first cell.
            Main.mouseX = (1920 - 900) / 2 + 12 + 4 + 18;
            // 120 + 12 + 80 + 4 + 18 = 234, which with x 544 is the middle of the first buff cell.
            Main.mouseY = 120 + 12 + 80 + 4 + 18;
            Main.mouseRight = Main.mouseRightRelease = true;
            // The buff grid takes the right click while drawing, so the button is pressed before
            // Draw and released after.
            MenuState.CustomUI2.Draw(Main.spriteBatch, Main.gameTimeCache);
            Main.mouseRight = false;
            Assert.True(Main.LocalPlayer.FindBuffIndex(1) >= 0);
            Assert.True(BuffTools.IsPermanent(1));
            Main.LocalPlayer.DelBuff(Main.LocalPlayer.FindBuffIndex(1));
            // After the buff is removed by hand, one update drops its permanent mark.
            ClientLifecycle.Update();
            Assert.False(BuffTools.IsPermanent(1));
            MenuState.CustomUI2.SetState(CheatPanel.UiStateNewCheatPanel);
            InputState.TildeTerminal = false;
        }

        [Fact]
        public void ThePlatformPickerOnTheTitleMenuChoosesHowTheClientPlays()
        {
            // The picker works on the title menu; finally leaves the menu and sets the platform
            // back.
            Main.gameMenu = true;
            try
            {
                PlatformMode.Current = PlatformMode.Choices[0].Id;
                PlatformPicker.Toggle(new Vector2(100, 100));
                Main.mouseX = Main.mouseY = 1000;
                // Several frames with the mouse far off, at 1000, 1000, so nothing in the list is
                // hovered before the real click.
                for (int frame = 0; frame < 8; frame++)
                    PlatformPicker.Draw(Main.spriteBatch, new Point(Main.mouseX, Main.mouseY));
                // The second row: the header and padding take 26, each row 30.
                Point row = new Point(150, 100 + 26 + 30 + 14);
                Main.mouseLeft = Main.mouseLeftRelease = true;
                PlatformPicker.Draw(Main.spriteBatch, row);
                Main.mouseLeft = false;
                Assert.Equal(PlatformMode.Choices[1].Id, PlatformMode.Current);
                // Choosing a row closes the picker and saves the choice as "PlayAsPlatform".
                Assert.False(PlatformPicker.IsOpen);
                Assert.Contains("\"PlayAsPlatform\": \"" + PlatformMode.Choices[1].Id + "\"", File.ReadAllText(HeadlessRun.SettingsFile));
            }
            finally
            {
                PlatformMode.Current = PlatformMode.Choices[0].Id;
                Main.gameMenu = false;
            }
            // Outside the title menu, choosing the third choice leaves the current one unchanged.
            PlatformMode.Choose(PlatformMode.Choices[2].Id);
            Assert.Equal(PlatformMode.Choices[0].Id, PlatformMode.Current);
        }

        [Fact]
        public void TheLobbySectionsFollowTheSavedOrder()
        {
            // The saved order of the three sections decides how LobbySections.Compare sorts; each
            // pair below must come out in that order.
            ClientSettings.Store.Put("LobbySectionOrder", new System.Collections.Generic.List<string> { "friends", "local", "servers" });
            try
            {
                Assert.True(LobbySections.Compare(5, 2) < 0);
                Assert.True(LobbySections.Compare(2, 8) < 0);
                Assert.True(LobbySections.Compare(1, 3) < 0);
            }
            finally
            {
                // Storing null clears the saved order, and the last assert checks the order
                // Compare uses with none saved.
                ClientSettings.Store.Put("LobbySectionOrder", null);
            }
            Assert.True(LobbySections.Compare(8, 2) < 0);
        }

        [Fact]
        public void TheLobbyHostTabWithNoWorldsTakesTheGamepadBackToItsButtons()
        {
            Directory.CreateDirectory(Main.WorldPath);
            string[] worlds = Directory.GetFiles(Main.WorldPath, "*.wld");
            // Every world file is set aside so the Host tab has no worlds; finally moves each one
            // back under its name.
            foreach (string world in worlds)
                File.Move(world, world + ".aside");
            try
            {
                // Back at the title menu, the lobby is opened and one frame runs so its UI is
                // built.
                Net.Online.AtMenu();
                Main.OpenMPLobbyUI();
                Net.Online.Frame();
                var lobby = Assert.IsType<UIMultiplayerLobby>(Main.MenuUI.CurrentState);
                Net.Online.Click(Net.Online.All(lobby).OfType<GroupOptionButton<UIMultiplayerLobby.CatergorySelection>>()
                    .First(b => b.OptionValue == UIMultiplayerLobby.CatergorySelection.Host));
                // The gamepad is moved to point 3005; after one frame the lobby must have moved it
                // to 3003.
                UILinkPointNavigator.ChangePoint(3005);
                Net.Online.Frame();
                Assert.Equal(3003, UILinkPointNavigator.CurrentPoint);
            }
            finally
            {
                // Leaves the lobby for the title menu before the world files are put back.
                Net.Online.AtMenu();
                foreach (string world in worlds)
                    File.Move(world + ".aside", world);
            }
        }
    }
}
