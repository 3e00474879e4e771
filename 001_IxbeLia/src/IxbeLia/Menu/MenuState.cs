/*
 * Holds global menu flags and the two UserInterface instances used for custom panels. Its
 * properties let other code ask whether the mouse is over a custom panel, or dragging inside one.
 * Both properties return false unless InputState.TildeTerminal is set, and both defer to ClientHub
 * whenever it TakesPanel.
 */
using Terraria.UI;
using IxbeLia.Building;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Hub;
using IxbeLia.Movement;
using IxbeLia.Rendering;

namespace IxbeLia.Menu
{
    public static class MenuState
    {
        public static bool UiRework = true;

        public static UserInterface CustomUI = new UserInterface();
        public static UserInterface CustomUI2 = new UserInterface();
        public static string CustomTextOverride = "";
        internal static bool LastPanelOpen;

        /// <summary>
        /// Custom mouse text applies only while tile data viewing is on and an override string is
        /// set.
        /// </summary>
        public static bool CustomMouseText => InfoOverlays.SeeTileData && CustomTextOverride != "";

        public static bool HideCustomUI;
        internal static bool LastInMenu = true;
        /// <summary>
        /// Checks run in priority order: ClientHub, then the cheat panel (only when CustomUI2 shows
        /// exactly that state), then the inventory viewer and character window, each through its
        /// own static MousedOver flag.
        /// </summary>
        public static bool CustomUIMousedOver
        {
            get
            {
                if (InputState.TildeTerminal && ClientHub.TakesPanel)
                {
                    return ClientHub.MouseOver;
                }

                if (InputState.TildeTerminal && CustomUI2.CurrentState == CheatPanel.UiStateNewCheatPanel && CheatPanel.MousedOver)
                {
                    return true;
                }

                if (InputState.TildeTerminal && CustomUI2.CurrentState is InventoryViewer inventory)
                {
                    return InventoryViewer.MousedOver;
                }

                return InputState.TildeTerminal && CustomUI2.CurrentState is CharacterWindow character && CharacterWindow.MousedOver;
            }
        }

        public static bool DraggingCustomUISlider
        {
            get
            {
                if (InputState.TildeTerminal && ClientHub.TakesPanel)
                {
                    return ClientHub.Dragging;
                }

                // True when the cheat panel is shown and either its slider flag (set by
                // MenuSlider) or its scrollbar flag is set.
                return InputState.TildeTerminal && CustomUI2.CurrentState == CheatPanel.UiStateNewCheatPanel && (CheatPanel.DraggingSlider || CheatPanel.DraggingScrollbar);
            }
        }

        public static bool CommandPanelSelectedItemButton; 

        /// <summary>
        /// Registered under the key "HideMenuUuidUi" with Remembered = true; the key differs from
        /// the field name.
        /// </summary>
        [Setting("HideMenuUuidUi", Remembered = true)] public static bool HideGameMenuUi = false;
    }
}
