/*
 * Draws small icons over the Terraria title menu and the game screen. Each icon runs an action on
 * a short click and can be dragged somewhere else by holding it. The dragged spot is kept per
 * button and per screen in a settings dictionary, which is saved when the drag ends. HudButton
 * runs the press-and-drag state machine, whose static fields let only one button hold a press at a
 * time; HudButtons owns the concrete buttons, their on/off flags, their default rows and a chat
 * command that toggles or resets them. InfoMenu builds the panel toggles for a fixed list of
 * information options, and InputState holds shared input flags and draws a journey-menu item
 * badge. Draw has to run every frame for a button to see the mouse release that finishes its
 * press.
 */
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Community;
using IxbeLia.Misc;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;
using Terraria.Graphics;
using Terraria.UI;
using static IxbeLia.Languages.L10n;

namespace IxbeLia.Menu
{
    /// <summary>One shared, movable on-screen button: click opens, hold drags, the position is remembered
    /// per screen (menu and in-game separately). The drawer draws a lit/unlit icon in the screen space it is given.</summary>
    public sealed class HudButton
    {
        /// <summary>
        /// Only stores the callbacks; none of them runs until Draw. The key is the prefix of the
        /// saved position keys, so two buttons built with the same key would share one remembered
        /// spot on each screen.
        /// </summary>
        public HudButton(string key, System.Action click, System.Func<string> tooltip,
            System.Action<SpriteBatch, Vector2, float, bool> drawIcon)
        {
            Key = key;
            _click = click;
            _tooltip = tooltip;
            _drawIcon = drawIcon;
        }

        public string Key { get; }

        /// <summary>
        /// The remembered position belongs to the screen it was dragged on.
        /// </summary>
        private string PositionKey => Key + (Main.gameMenu ? ".menu" : ".game");

        /// <summary>
        /// How far, in UI pixels, the cursor must move from the press point before a held press
        /// becomes a drag. A release within this distance counts as a click, so a slightly shaky
        /// click still triggers the action.
        /// </summary>
        private const float DragThreshold = 4;

        /// <summary>Only one button is ever held at a time: without this, two overlapping buttons would pick the same press and both dragged.</summary>
        private static HudButton _pressed;

        /// <summary>
        /// Becomes true once the threshold is crossed and stays true until release, so moving back
        /// near the press point does not turn a drag back into a click.
        /// </summary>
        private static bool _dragging;
        /// <summary>
        /// Cursor position when the press began; only used to measure the distance against
        /// DragThreshold.
        /// </summary>
        private static Vector2 _pressPoint;

        /// <summary>Where the button center was relative to the cursor when the press began, so the button does not jump to the mouse.</summary>
        private static Vector2 _grabOffset;
        /// <summary>
        /// Called every frame the button is hovered and not being dragged, so the text can follow
        /// current state such as an open or closed window.
        /// </summary>
        private readonly System.Func<string> _tooltip;

        /// <summary>Draws the icon at the given center / screen size (pixels), glowing when hovered.</summary>
        private readonly System.Action<SpriteBatch, Vector2, float, bool> _drawIcon;
        /// <summary>
        /// Runs only when a press is released without ever having become a drag.
        /// </summary>
        private readonly System.Action _click;

        public void Draw(SpriteBatch spriteBatch, Vector2 defaultCenter, float size)
        {
            // A saved entry may be missing, null or the wrong length; any of these falls back to
            // the default center instead of throwing.
            bool moved = HudButtons.Positions.TryGetValue(PositionKey, out float[] saved);
            // A saved spot is clamped to the current screen, so a spot stored at a larger
            // resolution still lands fully visible.
            Vector2 center = moved && saved != null && saved.Length == 2 ? ClampToScreen(new Vector2(saved[0], saved[1]), size) : defaultCenter;

            Vector2 mouse = new Vector2(Main.mouseX, Main.mouseY);
            // Hover is false while the music window covers the cursor, so a button underneath it
            // does not react. The hit box is a size-wide square around the center: size 26 at
            // (100, 28) covers x 87 to 113 and y 15 to 41.
            bool hover = !MusicPlayerWindow.CoversUiPoint(new Point(Main.mouseX, Main.mouseY)) && MenuIcon.Contains(new Rectangle((int)(center.X - size / 2), (int)(center.Y - size / 2), (int)size, (int)size), mouse);

            // A press starts only on the frame the left button goes down, only while no button
            // already holds a press, and only when the game is not ignoring the mouse for its
            // interface.
            if (hover && _pressed == null && !PlayerInput.IgnoreMouseInterface && Main.mouseLeft && Main.mouseLeftRelease)
            {
                // Consume the release.
                Main.mouseLeftRelease = false;
                _pressed = this;
                _dragging = false;
                _pressPoint = mouse;
                // Example: center (100, 28) and mouse (104, 30) give an offset of (-4, -2).
                // Dragging the mouse to (204, 130) then puts the center at (200, 128).
                _grabOffset = center - mouse;
            }

            // Checked after the press block, so the press frame itself already runs through the
            // held logic below.
            bool active = ReferenceEquals(_pressed, this);
            if (active)
            {
                if (Main.mouseLeft)
                {
                    // Example: a press at (104, 30) and the mouse at (107, 33) are about 4.24
                    // pixels apart, which is more than 4, so the drag starts.
                    if (!_dragging && Vector2.Distance(mouse, _pressPoint) > DragThreshold)
                    {
                        _dragging = true;
                    }
                    if (_dragging)
                    {
                        center = ClampToScreen(mouse + _grabOffset, size);
                        // The dictionary is updated every frame of the drag, but it is only
                        // written out once the drag ends.
                        HudButtons.Positions[PositionKey] = new[] { center.X, center.Y };
                    }
                }
                else
                {
                    if (_dragging)
                    {
                        // Saves once at the end of a drag rather than on every moved frame.
                        ClientSettings.Save();
                    }
                    else
                    {
                        // The action fires on release, not on press, so a press that turns into a
                        // drag never runs it.
                        _click();
                    }
                    // Clearing the shared press lets any button take the next press.
                    _pressed = null;
                    _dragging = false;
                }
            }

            // While hovered or held the mouse belongs to the button; the tooltip is hidden during a drag.
            if (hover || active)
            {
                // Tells the game the mouse is over interface, so world clicks such as item use do
                // not also fire under the button.
                Main.LocalPlayer.mouseInterface = true;
                if (!_dragging)
                {
                    // The hint is appended before T is applied, so the whole string goes through
                    // localization together.
                    Main.instance.MouseText(T(_tooltip() + " (hold to move)"));
                }
            }

            // Lit while hovered or held, so the icon stays lit if the cursor slips off it during a
            // press.
            _drawIcon(spriteBatch, center, size, hover || active);
        }

        /// <summary>Drops any press in flight.</summary>
        internal static void Release()
        {
            // Needed when a button stops being drawn mid-press: its Draw would never see the
            // release, and since every button needs the shared press to be null before starting
            // one, no button could be pressed again.
            if (_pressed != null)
            {
                _pressed = null;
                _dragging = false;
            }
        }

        /// <summary>The full screen in UI pixels.</summary>
        internal static Vector2 UiScreenSize => new Vector2(Main.instance.GraphicsDevice.Viewport.Width, Main.instance.GraphicsDevice.Viewport.Height) / Main.UIScale;

        /// <summary>Keeps the button fully on screen while dragging.</summary>
        private static Vector2 ClampToScreen(Vector2 center, float size)
        {
            // Example: size 26 on an 800 by 600 UI screen keeps X in 13 to 787 and Y in 13 to 587.
            // The Max keeps the upper bound from dropping below the lower one on a screen smaller
            // than the button.
            float half = size / 2;
            Vector2 screen = UiScreenSize;
            return new Vector2(MathHelper.Clamp(center.X, half, System.Math.Max(half, screen.X - half)), MathHelper.Clamp(center.Y, half, System.Math.Max(half, screen.Y - half)));
        }
    }

    /// <summary>The client's movable on-screen buttons: the music note, the IxbeLia tree and the player head.</summary>
    public static class HudButtons
    {
        /// <summary>
        /// Side of each in-game button in UI pixels; together with Gap it also sets the step
        /// between buttons in the in-game row.
        /// </summary>
        public const float GameSize = 26f;
        private const float Gap = 6f;

        /// <summary>Which buttons are shown, and each button's remembered position per screen (<see cref="HudButton"/>'s <c>Key</c>.menu / <c>Key</c>.game).</summary>
        [Setting("MusicNoteButton")] public static bool MusicNote = true;
        /// <summary>
        /// These flags are read each frame by DrawInGame and DrawMusicNoteInMenu; a false flag
        /// skips that button's Draw entirely.
        /// </summary>
        [Setting("ClientMenuButton")] public static bool ClientMenu = true;
        [Setting("MyCharacterButton")] public static bool MyCharacter = true;
        /// <summary>
        /// Keys look like "note.game" or "note.menu", and values are two-element [x, y] centers in
        /// UI pixels. A missing key means the button sits at its default place. Dragging adds
        /// entries and ResetPositions clears them all.
        /// </summary>
        [Setting("HudButtonPositions")] public static Dictionary<string, float[]> Positions = new Dictionary<string, float[]>();
        /// <summary>
        /// The icon turns the window's accent color while the music window is open and drops to
        /// 0.85 brightness when not hovered.
        /// </summary>
        private static readonly HudButton _note = new HudButton("note", MusicPlayerWindow.ToggleWindow,
            () => MusicPlayerWindow.WindowOpen ? "Close the music window" : "Open the music window",
            (sb, center, size, hover) => MenuIcon.DrawTexture(sb, MusicDrawing.Tex("Images/UI/CharCreation/Voice"), null, center, (MusicPlayerWindow.WindowOpen ? MusicPlayerWindow.AccentColor : Color.White) * (hover ? 1f : 0.85f), hover, size));

        /// <summary>
        /// Opens/closes the IxbeLia panel.
        /// </summary>
        private static void ToggleClientPanel()
        {
            // The flag alone opens or closes the panel; the sound played depends on the new state.
            InputState.TildeTerminal = !InputState.TildeTerminal;
            Terraria.Audio.SoundEngine.PlaySound(InputState.TildeTerminal ? 10 : 11, -1, -1, 1, 1f, 0f);
        }

        /// <summary>
        /// Opens the My Character panel, or returns to the IxbeLia panel if it is already showing.
        /// </summary>
        private static void ToggleMyCharacter()
        {
            // When the panel is open and already showing the character window, the panel's state
            // is set back to the cheat panel and the panel is closed. Otherwise the panel is
            // opened and the character window shown.
            if (InputState.TildeTerminal && MenuState.CustomUI2.CurrentState is CharacterWindow)
            {
                MenuState.CustomUI2.SetState(CheatPanel.UiStateNewCheatPanel);
                InputState.TildeTerminal = false;
                Terraria.Audio.SoundEngine.PlaySound(11, -1, -1, 1, 1f, 0f);
            }
            else
            {
                InputState.TildeTerminal = true;
                CharacterWindow.Open();
            }
        }

        /// <summary>
        /// If ClientLogo.Tree is null nothing is drawn, but Draw still hit-tests and clicks in that
        /// spot.
        /// </summary>
        private static readonly HudButton _client = new HudButton("client", ToggleClientPanel,
            () => InputState.TildeTerminal ? "Close the IxbeLia panel" : "Open the IxbeLia panel",
            (sb, center, size, hover) =>
            {
                Texture2D tree = ClientLogo.Tree;
                if (tree != null)
                {
                    MenuIcon.DrawTexture(sb, tree, null, center, Color.White * (hover || InputState.TildeTerminal ? 1f : 0.85f), hover, size);
                }
            });

        private static readonly HudButton _character = new HudButton("character", ToggleMyCharacter,
            () => "My Character",
            (sb, center, size, hover) =>
            {
                // The head is drawn 3 pixels above the center, at scale size / 30: about 0.87 in
                // game at size 26, and about 0.97 when hovered because of the 1.12 factor.
                Main.MapPlayerRenderer.DrawPlayerHead(Main.Camera, Main.LocalPlayer, center - new Vector2(0, 3), hover ? 1f : 0.9f, size / 30f * (hover ? 1.12f : 1), Color.Transparent);
            });

        public static void SetEnabled(string key, bool enabled)
        {
            // An unrecognized key changes no flag, but the press is still released and the
            // settings still saved.
            switch (key)
            {
                case "note": MusicNote = enabled; break;
                case "client": ClientMenu = enabled; break;
                case "character": MyCharacter = enabled; break;
            }
            // Hiding a button in the middle of a press would otherwise leave the shared press
            // stuck on it.
            HudButton.Release();
            ClientSettings.Save();
        }

        public static void ResetPositions()
        {
            // Clears both the menu and in-game spots of every button, so each returns to the
            // default place given by its draw call.
            Positions.Clear();
            ClientSettings.Save();
        }

        internal static void HudCommand(CommandContext command)
        {
            // When an argument exists it is Parts[1]. With no argument the word is empty, maps to
            // no target below, and only prints the status. For ".hud tree off" the word is "tree".
            string what = command.ArgumentCount > 0 ? command.Parts[1].ToLowerInvariant() : "";
            if (what == "reset")
            {
                ResetPositions();
                ClientChat.Info("Screen buttons moved back to their default places.");
                return;
            }
            // Several aliases map onto each button key; "all" stays its own target.
            string target = what switch
            {
                "note" or "music" => "note",
                "menu" or "tree" or "client" => "client",
                "character" or "char" or "head" => "character",
                "all" => "all",
                _ => null
            };
            // An unknown or missing word prints the status and the usage and changes nothing.
            if (target == null)
            {
                ClientChat.Info("Screen buttons: tree " + OnOff(ClientMenu) + ", head " + OnOff(MyCharacter) + ", music note " + OnOff(MusicNote) + ".");
                ClientChat.Info("Usage: .hud <menu|character|note|all> [on|off]   .hud reset (default places). Hold a button to move it.");
                return;
            }

            // A second argument of "on" or "off" forces that state; anything else, or none, leaves
            // null, which means toggle.
            bool? force = (command.ArgumentCount > 1 ? command.Parts[2].ToLowerInvariant() : "") switch
            {
                "on" => true,
                "off" => false,
                _ => null
            };
            if (target == "all")
            {
                // Without on or off, all buttons turn on unless all three are already on. With
                // only the note on, all turn on; with all three on, all turn off.
                bool on = force ?? !(MusicNote && ClientMenu && MyCharacter);
                // All three are set directly because SetEnabled handles a single key at a time.
                MusicNote = ClientMenu = MyCharacter = on;
                SetEnabled("note", on); // through SetEnabled so a press in flight is released and the settings saved
            }
            else
            {
                // A single target with no on or off flips its current state.
                SetEnabled(target, force ?? !IsEnabled(target));
            }
            ClientChat.Info("Screen buttons: tree " + OnOff(ClientMenu) + ", head " + OnOff(MyCharacter) + ", music note " + OnOff(MusicNote) + ".");
        }

        private static bool IsEnabled(string key)
        {
            // Any key other than "note" or "client" reads MyCharacter; HudCommand only passes the
            // three button keys here.
            return key == "note" ? MusicNote : key == "client" ? ClientMenu : MyCharacter;
        }

        private static string OnOff(bool on)
        {
            return on ? "on" : "off";
        }

        /// <summary>Draws the in-game buttons in a row near the top right, unless the UI is hidden or a full-screen view is open.</summary>
        public static void DrawInGame(SpriteBatch spriteBatch)
        {
            // Nothing is drawn on the title menu, with the UI hidden, on the full-screen map or in
            // the in-game options.
            if (Main.gameMenu || Main.hideUI || Main.mapFullscreen || Main.ingameOptionsWindow)
            {
                return;
            }
            Vector2 northEast = HudButton.UiScreenSize;
            // The row is anchored a fixed 315 UI pixels left of the right edge at height 28; for a
            // 1920-wide UI that is x 1605.
            Vector2 heart = new Vector2(northEast.X - 296f - 13f - 6f, 28);
            if (MusicNote) _note.Draw(spriteBatch, heart, GameSize);
            // Each button has a fixed slot 32 pixels further left (26 + 6), so a disabled button
            // leaves its slot empty instead of shifting the others.
            if (MyCharacter) _character.Draw(spriteBatch, heart - new Vector2(GameSize + Gap, 0), GameSize);
            if (ClientMenu) _client.Draw(spriteBatch, heart - new Vector2(2 * (GameSize + Gap), 0), GameSize);
        }

        /// <summary>Whether the player has dragged this button on the menu screen.</summary>
        // Key == HudButton.PositionKey (private), literal here.
        public static bool MovedInMenu(string key)
        {
            // Applies the same shape test Draw uses, so on the menu this is true exactly when Draw
            // would use a saved spot instead of the default.
            return Positions.TryGetValue(key + ".menu", out float[] pos) && pos != null && pos.Length == 2;
        }

        /// <summary>
        /// The icon is the item texture with the given id, drawn by DrawItemIcon.
        /// </summary>
        private static readonly HudButton _bots = new HudButton("bots", BotsMenu.Toggle, () => "Bots",
            (sb, center, size, hover) => DrawItemIcon(sb, 263, center, size, hover));

        private static readonly HudButton _proxy = new HudButton("proxy", ProxyMenu.Toggle, () => "Proxy / VPN",
            (sb, center, size, hover) => DrawItemIcon(sb, 4766, center, size, hover));

        /// <summary>
        /// The picker opens 200 pixels left of and 16 below the cursor. The tooltip and icon both
        /// look up the current mode each time they are called.
        /// </summary>
        private static readonly HudButton _platform = new HudButton("platform",
            () => PlatformPicker.Toggle(new Vector2(Main.mouseX - 200, Main.mouseY + 16)),
            () => "Play as: " + Networking.PlatformMode.Find(Networking.PlatformMode.Current).Name,
            (sb, center, size, hover) => PlatformPicker.DrawIcon(sb, Networking.PlatformMode.Find(Networking.PlatformMode.Current), center, 1, Color.White * (hover ? 1f : 0.85f)));

        private static void DrawItemIcon(SpriteBatch sb, int item, Vector2 center, float size, bool hover)
        {
            // Loads the item's texture before the asset's Value is read.
            Main.instance.LoadItem(item);
            MenuIcon.DrawTexture(sb, Terraria.GameContent.TextureAssets.Item[item].Value, null, center, Color.White * (hover ? 1f : 0.85f), hover, size);
        }

        /// <summary>The title menu's buttons left of the music note: the Bots page, the Proxy page and the "Play as" picker.</summary>
        public static void DrawMenuButtons(SpriteBatch spriteBatch, Vector2 noteCenter)
        {
            // While either the Bots or Proxy page is open, none of these three buttons is drawn.
            if (BotsMenu.IsOpen || ProxyMenu.IsOpen)
                return;
            // At size 20 the slots are 26, 52 and 78 pixels left of the note; a button that cannot
            // be opened leaves its slot empty.
            if (BotsMenu.CanOpen)
                _bots.Draw(spriteBatch, noteCenter - new Vector2(26, 0), 20);
            if (ProxyMenu.CanOpen)
                _proxy.Draw(spriteBatch, noteCenter - new Vector2(52, 0), 20);
            if (Networking.PlatformMode.CanChange)
                _platform.Draw(spriteBatch, noteCenter - new Vector2(78, 0), 20);
        }

        /// <summary>The menu music note at the given default spot; the button remembers a player drag to another spot.</summary>
        public static void DrawMusicNoteInMenu(SpriteBatch spriteBatch, Vector2 defaultCenter)
        {
            // Drawn at 20 pixels on the menu against GameSize 26 in game; a drag here is stored
            // under the ".menu" key.
            if (MusicNote) _note.Draw(spriteBatch, defaultCenter, 20);
        }


    }

    /// <summary>The information toggles of the client panel.</summary>
    public static class InfoMenu
    {
        /// <summary>
        /// Maps an entry name to its panel control. Most entries go through MakeToggle with a
        /// getter and a click handler that passes the static flag by ref, so OnToggleClicked can
        /// change the flag itself.
        /// </summary>
        internal static UIElement Create(string cheat, Color color)
        {
            // Only read by the fallback toggle at the end and never set, so any unknown name shows
            // as a toggle that is always off and has no click handler.
            bool fakeBoolean = false;

            switch(cheat)
            {
                case "Show Netplay Text":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => Networking.NetDebug.ShowNetplayText, e => MenuControls.OnToggleClicked(e, cheat, ref Networking.NetDebug.ShowNetplayText));
                    }
                case "Player Vitals":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.PlayerListPanel.PlayerVitalStatsUI, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Community.PlayerListPanel.PlayerVitalStatsUI));
                    }
                case "Show Owner of Dropped Items":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.InfoOverlays.ShowItemOwner, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Rendering.InfoOverlays.ShowItemOwner));
                    }
                case "Notify When Server Modifies You":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Networking.ServerDetection.NotifyServerModifiedPlayer, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Networking.ServerDetection.NotifyServerModifiedPlayer));
                    }
                case "Notify When Players Connect":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Networking.ServerDetection.NotifyPacket4, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Networking.ServerDetection.NotifyPacket4));
                    }
                case "Show IDs":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.InfoOverlays.ShowIDs, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Rendering.InfoOverlays.ShowIDs));
                    }
                case "Extra Item Information":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.InfoOverlays.ExtraItemInfo, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Rendering.InfoOverlays.ExtraItemInfo));
                    }
                case "No Command Autocomplete":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.CommandAutocomplete.NoClient, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Community.CommandAutocomplete.NoClient));
                    }
                case "No Server Command Autocomplete":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.CommandAutocomplete.NoServer, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Community.CommandAutocomplete.NoServer));
                    }
                case "No Smart Autocomplete":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.CommandAutocomplete.NoLearning, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Community.CommandAutocomplete.NoLearning));
                    }
                case "Wiki Lookup":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => Wiki.Enabled, e => MenuControls.OnToggleClicked(e, cheat, ref Wiki.Enabled));
                    }
                case "Extra NPC Information":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.InfoOverlays.SeeNpcData, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Rendering.InfoOverlays.SeeNpcData));
                    }
                case "Paste/Selection Mode Information":
                    {
                        // Built by hand from the same pieces MakeToggle is given: a hover sound, a
                        // tooltip refreshed on update and a click that passes the flag by ref.
                        MenuToggle toggle = new MenuToggle(() => { return cheat; }, () => { return IxbeLia.Building.Selection.SelectionModeInfo; }, color);
                        toggle.OnMouseOver += (a, b) => { Terraria.Audio.SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f); };
                        toggle.OnUpdate += element => MenuControls.ShowTooltip(element, cheat);
                        toggle.OnLeftClick += (e, element) => { MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Building.Selection.SelectionModeInfo); };
                        return toggle;
                    }
                case "Player List":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.PlayerListPanel.ShowPlayerList, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Community.PlayerListPanel.ShowPlayerList));
                    }
                case "Inform Other Clients":
                    {
                        return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.PlayerListPanel.ShareMyInfo, e => MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Community.PlayerListPanel.ShareMyInfo));
                    }
                case "See Tile Data":
                    {
                        MenuToggle toggle = new MenuToggle(() => { return cheat; }, () => { return IxbeLia.Rendering.InfoOverlays.SeeTileData; }, color);
                        toggle.OnMouseOver += (a, b) => { Terraria.Audio.SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f); };
                        toggle.OnUpdate += element => MenuControls.ShowTooltip(element, cheat);
                        toggle.OnLeftClick += (e, element) => { MenuControls.OnToggleClicked(e, cheat, ref IxbeLia.Rendering.InfoOverlays.SeeTileData); };
                        return toggle;
                    }
                case "Disable All":
                    {
                        // A plain item, not a toggle, because it holds no state of its own; a
                        // click plays a sound and then runs DisableAll.
                        MenuSimpleItem simpleItem = new MenuSimpleItem(() => { return cheat; }, color);
                        simpleItem.OnMouseOver += (a, b) => { Terraria.Audio.SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f); };
                        simpleItem.OnUpdate += element => MenuControls.ShowTooltip(element, cheat);
                        simpleItem.OnLeftClick += (a, b) => { Terraria.Audio.SoundEngine.PlaySound(11, -1, -1, 1, 1f, 0f); DisableAll(); };
                        return simpleItem;
                    }
            }
            // Reached only for names with no case above.
            return new MenuToggle(() => { return cheat; }, () => { return fakeBoolean; }, color);
        }

        /// <summary>
        /// Turns off eleven flags. Wiki Lookup, Inform Other Clients and the three autocomplete
        /// switches are left as they are, and nothing is saved here.
        /// </summary>
        internal static void DisableAll()
        {
            Networking.NetDebug.ShowNetplayText = false;
            IxbeLia.Community.PlayerListPanel.PlayerVitalStatsUI = false;
            IxbeLia.Rendering.InfoOverlays.ShowItemOwner = false;
            IxbeLia.Networking.ServerDetection.NotifyServerModifiedPlayer = false;
            IxbeLia.Networking.ServerDetection.NotifyPacket4 = false;
            IxbeLia.Rendering.InfoOverlays.ShowIDs = false;
            IxbeLia.Rendering.InfoOverlays.ExtraItemInfo = false;
            IxbeLia.Rendering.InfoOverlays.SeeNpcData = false;
            IxbeLia.Building.Selection.SelectionModeInfo = false;
            IxbeLia.Rendering.InfoOverlays.SeeTileData = false;
            IxbeLia.Community.PlayerListPanel.ShowPlayerList = false;
        }

        /// <summary>What each entry does, for the hover tooltip (null for an entry without one).</summary>
        internal static string Tooltip(string name)
        {
            // "Disable All" and any unknown name fall to null, so those entries get no tooltip
            // text.
            return name switch
            {
                "Wiki Lookup" => "With the inventory open, hold Q (the Wiki Lookup key, in Controls) over an item: the cursor turns into a ?.\nClick to open that item on the Terraria wiki.",
                "Show Netplay Text" => "Display informational text at the top of the screen in an online game.",
                "Player Vitals" => "Display the HP, Mana, and Defense of a player below them.",
                "Show Owner of Dropped Items" => "Display the owner of a dropped item when it is moused over.",
                "Notify When Server Modifies You" => "Prints a chat message when the server modifies your player.",
                "Notify When Players Connect" => "Prints a chat message when a player starts connecting to the server.\nAlso reveals players that are hidden (vanished) but still sending packets.",
                "Show IDs" => "Adds the ID of Items, Item Prefixes, NPCs, and Buffs to their names.",
                "Extra Item Information" => "Adds extra item information to the item tooltip.",
                "Extra NPC Information" => "Adds extra NPC data when mousing over an NPC.",
                "Paste/Selection Mode Information" => "Adds extra information when in Paste/Selection Mode.",
                "Player List" => "Show a list of connected players with an I badge for IxbeLia users and Z for zMod (.playerlist).",
                "Inform Other Clients" => "Let other IxbeLia users see you in their Player List (.shareinfo). Off = you stay hidden.\nzMod users show up with a Z badge (.clients lists who uses what).",
                "See Tile Data" => "Displays tile data at your cursor.",
                "No Command Autocomplete" => "Turns off the gray suggestions while typing client commands (.).",
                "No Server Command Autocomplete" => "Turns off the gray suggestions for server commands (/) and TShock syntax.",
                "No Smart Autocomplete" => "Stops learning the commands and lines you use most (CommandHistory.txt).",
                _ => null
            };
        }

        /// <summary>
        /// Sets the order of the panel. Each string has to match a case in Create exactly; a
        /// mismatched name becomes the inert fallback toggle.
        /// </summary>
        internal static readonly List<string> Entries = new List<string>
        {
            "Show Netplay Text",
            "Player Vitals",
            "Show Owner of Dropped Items",
            "Notify When Server Modifies You",
            "Notify When Players Connect",
            "Show IDs",
            "Extra Item Information",
            "Extra NPC Information",
            "Paste/Selection Mode Information",
            "See Tile Data",
            "Wiki Lookup",
            "Player List",
            "Inform Other Clients",
            "No Command Autocomplete",
            "No Server Command Autocomplete",
            "No Smart Autocomplete",
            "Disable All",
        };
    }

    /// <summary>Chat / terminal input flags shared across cheat panels.</summary>
    public static class InputState
    {
        [Setting("UseWindowsCursor")] public static bool NativeCursor = false;

        /// <summary>
        /// Whether the client panel is open; the tree and character buttons flip it, and
        /// ToggleClientPanel picks its sound from it.
        /// </summary>
        public static bool TildeTerminal = false;
        public static bool ControlTildeTerminal = false;
        public static bool ReleaseTildeTerminal = false;

        /// <summary>
        /// Reports whether the game is currently taking typed text.
        /// </summary>
        internal static bool PlayerInputWritingText() => Terraria.GameInput.PlayerInput.WritingText;

        /// <summary>Draws a tag badge on deprecated items in inventory slots while the journey menu is enabled.</summary>
        public static void DrawJourneyExtraItemMarker(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, int itemType,
            Microsoft.Xna.Framework.Vector2 slotPosition)
        {
            // The id check keeps the Deprecated lookup inside 1 to ItemID.Count - 1, so ids at or
            // below zero and ids past the table are skipped before indexing.
            if (!Gameplay.PlayerCheats.JourneyMenu || itemType <= 0 || itemType >= Terraria.ID.ItemID.Count
                || !Terraria.ID.ItemID.Sets.Deprecated[itemType])
            {
                return;
            }
            // Offset 10 by 10 and scaled by inventoryScale, so the badge follows the slot at any
            // inventory scale.
            Microsoft.Xna.Framework.Vector2 tagCenter =
                slotPosition + new Microsoft.Xna.Framework.Vector2(10f, 10f) * Terraria.Main.inventoryScale;
            // Draws tag art number 2 at 1.3 times the inventory scale with no rotation.
            Items.TagArt.Draw(spriteBatch, 2, tagCenter, Terraria.Main.inventoryScale * 1.3f,
                Microsoft.Xna.Framework.Color.White, 0f);
        }

        /// <summary>Terraria's <b>Open Chat</b> binding.</summary>
        public static Keys OpenChatKey = Keys.Enter;

    }
}
