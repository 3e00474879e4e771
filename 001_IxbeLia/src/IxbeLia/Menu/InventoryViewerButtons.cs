/*
 * Builds the side column of an inventory viewer: a nameplate, a portrait and flavor text separated
 * by rules, then action buttons. Which buttons appear depends on whether the player at PlayerIndex
 * is active, whether it is the local player, whether OurPlayer has a name, and on the spectate and
 * wear state. FillInfoForEntry creates every element and wires its handlers. Each Update then
 * refreshes the texts, calls UpdateUIList, and picks a portrait background from OurPlayer's zones.
 * UpdateUIList rebuilds the list only when the wanted button sequence differs from the one last
 * shown.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.UI.Elements;
using Terraria.GameInput;
using Terraria.UI;
using IxbeLia.Languages;

namespace IxbeLia.Menu
{
    public class InventoryViewerButtons : UIPanel
    {
        /// <summary>
        /// Both properties read InventoryViewer on every access, so the panel follows its current
        /// selection without being reconstructed.
        /// </summary>
        public static Player OurPlayer => InventoryViewer.OurPlayer;

        public static int PlayerIndex => InventoryViewer.TargetPlayer;
        /// <summary>
        /// Indexes Main.player directly, so PlayerIndex must lie within that array.
        /// </summary>
        public bool IsActive => Main.player[PlayerIndex].active;

        private readonly UIList _list;

        private NamePlate _nameplate;
        private PlayerPortraitElement _portrait;
        private FlavorText _flavorText;
        private UIElement _nameplateElement;
        private UIElement _portraitElement;
        private UIElement _flavorTextElement;

        /// <summary>
        /// Created once per FillInfoForEntry; UpdateUIList re-parents these same instances on each
        /// rebuild instead of making new buttons.
        /// </summary>
        private UIElement _teleportButton;
        private UIElement _spectateButton;

        private UIElement _saveAsFileButton;
        private UIElement _copyAppearenceButton;
        private UIElement _copyInventoryButton;
        private UIElement _shareButton;
        private UIElement _restoreButton;
        private UIElement _pixelArtButton;

        // The buttons shown last time; the list is rebuilt only when they change
        private readonly System.Collections.Generic.List<UIElement> _shown = new System.Collections.Generic.List<UIElement>();

        public InventoryViewerButtons()
        {
            Width.Set(230f, 0f);
            Height.Set(0f, 1f);
            SetPadding(0f);
            BorderColor = new Color(89, 116, 213, 255);
            BackgroundColor = new Color(73, 94, 171);
            UIList panel0 = new UIList();
            panel0.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
            panel0.Height = StyleDimension.FromPixelsAndPercent(0f, 1f);
            panel0.SetPadding(2f);
            panel0.PaddingBottom = 4f;
            panel0.PaddingTop = 4f;
            panel0.ListPadding = 4f;
            // The empty sort keeps UIList from reordering, so rows appear exactly in the order
            // UpdateUIList adds them.
            panel0.ManualSortMethod = delegate (System.Collections.Generic.List<UIElement> _)
            {
                return;
            };
            UIList panel = panel0;
            Append(panel);
            _list = panel;
            // Appended after the list, so it draws on top of it; it ignores the mouse so clicks
            // still reach the buttons underneath.
            AppendBorderOverEverything();
            FillInfoForEntry();
        }

        public void UpdateNameplateAndFlavorText()
        {
            // The null checks cover calls made before FillInfoForEntry has created these pieces.
            if (_nameplate?.UIText != null)
            {
                _nameplate.UIText.SetText(OurPlayer.name);
            }
            if (_flavorText?.UIText != null)
            {
                string text = L10n.T(_flavorText.GenerateStuff());
                _flavorText.UIText.SetText(text);
            }
        }

        private void AppendBorderOverEverything()
        {
            UIPanel panel0 = new UIPanel();
            panel0.Width = new StyleDimension(0f, 1f);
            panel0.Height = new StyleDimension(0f, 1f);
            panel0.IgnoresMouseInteraction = true;
            panel0.BorderColor = new Color(89, 116, 213, 255);
            panel0.BackgroundColor = Color.Transparent;
            Append(panel0);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Texts are refreshed first, then the button list is rebuilt if needed, then the
            // portrait background is chosen.
            UpdateNameplateAndFlavorText();
            UpdateUIList();
            UpdateBackgroundImage();
        }

        public void FillInfoForEntry()
        {
            // The cleared list has a count of zero, which makes the UpdateUIList call at the end
            // rebuild it unconditionally.
            _list.Clear();

            // Built afresh on every fill
            _nameplate = new NamePlate();
            _portrait = new PlayerPortraitElement();
            _flavorText = new FlavorText();
            _nameplateElement = _nameplate.ProvideUIElement();
            _portraitElement = _portrait.ProvideUIElement();
            _flavorTextElement = _flavorText.ProvideUIElement();

            InventoryViewerButton teleportButton = new InventoryViewerButton("Teleport");
            teleportButton.OnLeftClick += TeleportButton_OnLeftClick;
            // Left click spectates without their inventory on the HUD and right click does both
            InventoryViewerButton spectateButton = new InventoryViewerButton("Spectate", "Left click: spectate.\nRight click: spectate and see their inventory in your HUD.", "Stop Spectating", () =>
            {
                // Alternate text shows when this target is the one being spectated, when the local
                // player's own entry is open while any spectate runs, or when a spectate runs and
                // this target is inactive.
                if (Community.Spectate.SpectatePlayerTarget != PlayerIndex)
                {
                    return PlayerIndex == Main.myPlayer && Community.Spectate.SpectatePlayerTarget != -1 || (Community.Spectate.SpectatePlayerTarget != -1 && !IsActive);
                }
                return true;
            });
            spectateButton.OnLeftClick += delegate
            {
                // Both clicks go through SpectatePlayer and differ only in the withInventory flag.
                SpectatePlayer(false);
            };
            spectateButton.OnRightClick += delegate
            {
                SpectatePlayer(true);
            };

            // The look only; your name stays
            InventoryViewerButton copyAppearenceButton = new InventoryViewerButton("Copy Appearance", "Wear their hair, skin and colors (your name stays).\nRestore My Character puts yours back.");
            copyAppearenceButton.OnLeftClick += delegate
            {
                Gameplay.CharacterPresets.Wear(OurPlayer, Gameplay.WearParts.Look, OurPlayer.name);
            };
            // Inventory, equipment and stats, still under your own name
            InventoryViewerButton copyInventoryButton = new InventoryViewerButton("Copy Inventory", "Wear their inventory, equipment, loadouts, life and mana.\nRestore My Character puts yours back.");
            copyInventoryButton.OnLeftClick += delegate
            {
                Gameplay.CharacterPresets.Wear(OurPlayer, Gameplay.WearParts.Inventory | Gameplay.WearParts.Equipment | Gameplay.WearParts.Stats, OurPlayer.name);
            };
            // Puts your own look, inventory, equipment, life and mana back after either of the
            // two above
            InventoryViewerButton restoreButton = new InventoryViewerButton("Restore My Character", "Puts your own look, inventory, equipment, life and mana back.");
            restoreButton.OnLeftClick += delegate
            {
                Gameplay.CharacterPresets.Restore(false);
            };
            // Kept for UpdateUIList, which shows it only while CharacterPresets.Wearing is true.
            _restoreButton = restoreButton;

            InventoryViewerButton pixelArtButton = new InventoryViewerButton("Paste as Pixel Art");
            pixelArtButton.OnUpdate += delegate (UIElement element)
            {
                if (element.IsMouseHovering)
                {
                    // Set through OnUpdate rather than the mouseOverText argument so the tooltip
                    // text is rebuilt each update with the current ArtOptionsText.
                    Main.instance.MouseText(L10n.T("Builds this character out of real blocks and starts a paste.\nOptions: " + Gameplay.CharacterPresets.ArtOptionsText() + "\nRight click: change size. Options are in your own row's window and .pixelart"));
                }
            };
            pixelArtButton.OnLeftClick += delegate
            {
                if (!string.IsNullOrEmpty(OurPlayer.name))
                {
                    Gameplay.CharacterPresets.RequestPixelArt(OurPlayer, OurPlayer.name);
                    SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f);
                }
            };
            pixelArtButton.OnRightClick += delegate
            {
                // Cycles the size from 1 to 4
                Gameplay.CharacterPresets.ArtScale = Gameplay.CharacterPresets.ArtScale % 4 + 1;
                SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f);
            };
            _pixelArtButton = pixelArtButton;

            InventoryViewerButton shareButton = new InventoryViewerButton("Show Me As IxbeLia: On", "Lets other IxbeLia users see that you use IxbeLia (the I statue in their Player List).\nzMod and vanilla clients never see it. Saved in your settings.", "Show Me As IxbeLia: Off", () =>
            {
                // The label reads Off while sharing is disabled, so the button always names the
                // current state.
                return !Community.PlayerListPanel.ShareMyInfo;
            });
            shareButton.OnLeftClick += delegate
            {
                Community.PlayerListPanel.ShareMyInfo = !Community.PlayerListPanel.ShareMyInfo;
                // The toggled setting is saved at once, so it survives without any separate save
                // step.
                Core.ClientSettings.Save();
                SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f);
            };
            _shareButton = shareButton;

            InventoryViewerButton saveAsFileButton = new InventoryViewerButton("Save .plr (Double Click)", "Double click: saves a copy of this character to your Players folder.\nNew file name, none of your characters is overwritten.");
            // Only a double click acts; a single click on this button does nothing.
            saveAsFileButton.OnLeftDoubleClick += delegate
            {
                if (!string.IsNullOrEmpty(Main.player[PlayerIndex].name))
                {
                    SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f);
                    Gameplay.CharacterPresets.SaveCopy(Main.player[PlayerIndex]);
                }
            };
            _teleportButton = teleportButton;
            _spectateButton = spectateButton;
            _copyAppearenceButton = copyAppearenceButton;
            _copyInventoryButton = copyInventoryButton;
            _saveAsFileButton = saveAsFileButton;
            UpdateUIList();
        }

        private static UIElement Separator()
        {
            return new UIHorizontalSeparator(2, true)
            {
                Width = StyleDimension.FromPixelsAndPercent(0f, 1f),
                Color = new Color(89, 116, 213, 255) * 0.9f
            };
        }

        public void UpdateUIList()
        {
            // The buttons that should be shown right now
            System.Collections.Generic.List<UIElement> wanted = new System.Collections.Generic.List<UIElement>();
            // The order of these adds fixes the row order and decides which neighbours can pair up
            // below.
            if (IsActive && PlayerIndex != Main.myPlayer)
            {
                wanted.Add(_teleportButton);
            }
            // Also shown for the local player's entry or an inactive target whenever any spectate
            // is running, so it can still be used to stop spectating.
            if (IsActive && PlayerIndex != Main.myPlayer || Community.Spectate.SpectatePlayerTarget != -1)
            {
                wanted.Add(_spectateButton);
            }
            bool named = !string.IsNullOrEmpty(OurPlayer.name);
            if (named && PlayerIndex != Main.myPlayer)
            {
                wanted.Add(_copyAppearenceButton);
                wanted.Add(_copyInventoryButton);
            }
            if (Gameplay.CharacterPresets.Wearing)
            {
                wanted.Add(_restoreButton);
            }
            if (named)
            {
                wanted.Add(_pixelArtButton);
                wanted.Add(_saveAsFileButton);
            }
            if (PlayerIndex == Main.myPlayer)
            {
                wanted.Add(_shareButton);
            }

            // Unchanged only if every wanted element is the same instance, in the same position,
            // as last time.
            bool unchanged = _list.Count > 0 && wanted.Count == _shown.Count;
            for (int i = 0; unchanged && i < wanted.Count; i++)
            {
                unchanged = wanted[i] == _shown[i];
            }
            if (unchanged)
            {
                return;
            }
            _shown.Clear();
            _shown.AddRange(wanted);

            _list.Clear();
            _list.Add(_nameplateElement);
            _list.Add(Separator());
            _list.Add(_portraitElement);
            _list.Add(Separator());
            _list.Add(_flavorTextElement);
            _list.Add(Separator());

            for (int i = 0; i < wanted.Count; i++)
            {
                UIElement element = wanted[i];
                // Pairs form only when both partners are wanted and adjacent; a lone teleport or
                // spectate button takes a full row.
                UIElement next = i + 1 < wanted.Count ? wanted[i + 1] : null;
                // These pairs share one row, each on its own half
                bool pair = element == _teleportButton && next == _spectateButton
                    || element == _copyAppearenceButton && next == _copyInventoryButton;
                // Detaches the element from its previous parent, which may be an old half row,
                // before it is placed again.
                element.Remove();
                if (pair)
                {
                    next.Remove();
                    // A fresh 32-pixel container per rebuild, matching the button height, so both
                    // halves share one list row.
                    UIElement half = new UIElement();
                    half.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
                    half.Height = StyleDimension.FromPixels(32f);
                    ((InventoryViewerButton)element).SetLayout(true, false);
                    ((InventoryViewerButton)next).SetLayout(true, true);
                    half.Append(element);
                    half.Append(next);
                    _list.Add(half);
                    // Skips the partner that was already placed in this row.
                    i++;
                    continue;
                }
                // Back to full width, in case it was half width before
                ((InventoryViewerButton)element).SetLayout(false, false);
                _list.Add(element);
            }
            // Relayouts the list so the new rows take their positions.
            _list.Recalculate();
        }

        private void SpectatePlayer(bool withInventory)
        {
            // Clicking while already spectating this target, or on the local player's own entry,
            // stops spectating with -1 and clears the inventory flag; otherwise spectating starts
            // only if the target is active and inside the world.
            if (Community.Spectate.SpectatePlayerTarget == PlayerIndex || PlayerIndex == Main.myPlayer)
            {
                Community.Spectate.SpectatePlayerTarget = -1;
                Community.Spectate.ShowSpectatedInventory = false;
                SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f);
            }
            else if (IsActive && Community.Spectate.IsInsideWorld(Main.player[PlayerIndex]))
            {
                Community.Spectate.ToggleSpectate(PlayerIndex, withInventory);
                SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f);
            }
        }

        private void TeleportButton_OnLeftClick(UIMouseEvent evt, UIElement listeningElement)
        {
            // Requiring JustReleased.MouseLeft limits the teleport to the frame the left button is
            // released.
            if (IsActive && PlayerIndex != Main.myPlayer && PlayerIndex != 255 && PlayerInput.Triggers.JustReleased.MouseLeft && Community.Spectate.IsInsideWorld(Main.player[PlayerIndex]))
            {
                SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f);
                Community.Spectate.TeleportToPlayer(PlayerIndex);
            }
        }

        private static void UpdateBackgroundImage()
        {
            // Runs on every Update, so the portrait background follows OurPlayer's current zones.
            PlayerPortrait.SetPortraitBG(BiomeBackground(OurPlayer));
        }

        public static Asset<Texture2D> BiomeBackground(Player p)
        {
            // MapBGs[0] stays as the result when no zone branch matches or the chosen index is out
            // of range.
            Asset<Texture2D> background = TextureAssets.MapBGs[0];
            int mapBackground = -1;
            // The first matching branch wins; a player flagged both ZoneDungeon and ZoneCorrupt
            // takes the dungeon branch.
            if (p.ZoneUnderworldHeight)
            {
                mapBackground = 2;
            }
            else if (p.ZoneDungeon)
            {
                mapBackground = 4;
            }
            else if (p.ZoneLihzhardTemple)
            {
                mapBackground = 13;
            }
            else if (p.ZoneDirtLayerHeight || p.ZoneRockLayerHeight)
            {
                // These three ifs are not chained, so marble overrides granite and granite
                // overrides hive; a player in hive and granite gets 16. The final else-if runs
                // only when none of the three applies.
                if (p.ZoneHive)
                {
                    mapBackground = 15;
                }
                if (p.ZoneGranite)
                {
                    mapBackground = 16;
                }
                if (p.ZoneMarble)
                {
                    mapBackground = 17;
                }
                else if (!p.ZoneHive && !p.ZoneGranite && !p.ZoneMarble)
                {
                    // Checks glowshroom first, then corrupt, crimson and hallow each split by
                    // desert and then snow, then snow, jungle and desert. The last fallback is
                    // decided by whether the player is in the rock layer.
                    mapBackground = p.ZoneGlowshroom ? 20 : p.ZoneCorrupt ? p.ZoneDesert ? 39 : !p.ZoneSnow ? 22 : 33 : p.ZoneCrimson ? p.ZoneDesert ? 40 : !p.ZoneSnow ? 23 : 34 : p.ZoneHallow ? p.ZoneDesert ? 41 : !p.ZoneSnow ? 21 : 35 : p.ZoneSnow ? 3 : p.ZoneJungle ? 12 : p.ZoneDesert ? 14 : !p.ZoneRockLayerHeight ? 1 : 31;
                }
            }
            else if (p.ZoneGlowshroom)
            {
                mapBackground = 19;
            }
            else if (p.ZoneSkyHeight)
            {
                mapBackground = 32;
            }
            else if (p.ZoneCorrupt)
            {
                mapBackground = !p.ZoneDesert ? 5 : 36;
            }
            else if (p.ZoneCrimson)
            {
                mapBackground = !p.ZoneDesert ? 6 : 37;
            }
            else if (p.ZoneHallow)
            {
                mapBackground = !p.ZoneDesert ? 7 : 38;
            }
            else if (p.ZoneBeach)
            {
                mapBackground = 10;
            }
            else if (p.ZoneSnow)
            {
                mapBackground = 11;
            }
            else if (p.ZoneJungle)
            {
                mapBackground = 8;
            }
            else if (p.ZoneDesert)
            {
                mapBackground = 9;
            }
            else if (p.ZoneGraveyard)
            {
                mapBackground = 26;
            }
            // Guards the lookup so an index past the end of MapBGs leaves the default in place.
            if (mapBackground > -1 && mapBackground < TextureAssets.MapBGs.Length)
            {
                background = TextureAssets.MapBGs[mapBackground];
            }
            return background;
        }
    }
}
