/*
 * Builds the soundtrack settings controls and their hover text. Entries names each setting, Create
 * turns a name into a control bound to a field of AudioTweaks or to the game's Main.swapMusic, and
 * Tooltip gives help text for the same name. Most controls are toggles that hand their field by
 * reference to MenuControls.OnToggleClicked with restore: false. One cycle control steps
 * ForceSoundtrackId, and a final button resets everything through AudioTweaks.DisableAudioTweaks.
 * The settings live in those static fields; this class keeps none of its own.
 */
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.Audio;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Menu
{
    internal static class AudioMenu
    {
        /// <summary>
        /// These names are the keys for Create and Tooltip. Each must match a case label exactly,
        /// or Create returns an empty element and Tooltip returns null.
        /// </summary>
        internal static readonly List<string> Entries = new List<string>
        {
            "Swap Music",
            "Force Soundtrack",
            "Revert Jungle Night Theme",
            "Revert Underground Jungle Theme",
            "Classic Dungeon Theme",
            "Classic Underworld Theme",
            "Revert Underground Desert Theme",
            "Revert Duke Fishron Theme",
            "Classic Goblin Army Theme",
            "Classic Pirate Invasion Theme",
            "Disable Morning Rain Theme",
            "Disable Storm Theme",
            "Disable Windy Day Theme",
            "Disable Slime Rain Theme",
            "Disable Graveyard Theme",
            "Disable Town Themes",
            "Disable & Reset All",
        };

        /// <summary>
        /// Each toggle pairs a getter lambda for display with a click handler that edits the same
        /// field. The shown state stays in step with the real one only while both lambdas name the
        /// same field.
        /// </summary>
        internal static UIElement Create(string cheat, Color color)
        {
            switch (cheat)
            {
                // Main.swapMusic is the game's own field; passing it by ref lets the shared
                // handler write it directly. Static fields, unlike captured locals, may be passed
                // by ref from inside a lambda.
                case "Swap Music":
                    return MenuControls.MakeToggle(cheat, color, () => Main.swapMusic,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref Main.swapMusic, restore: false));

                // No getter is passed here. The handler gives the current id, the bounds 0 and 2,
                // and the back flag to MenuControls.Cycle, then stores whatever it returns back
                // into ForceSoundtrackId.
                case "Force Soundtrack":
                    return MenuControls.MakeCycle(cheat, color,
                        back => AudioTweaks.ForceSoundtrackId = MenuControls.Cycle(AudioTweaks.ForceSoundtrackId, 0, 2, back), null);

                // Each Revert and Classic toggle binds to one OldMus_ flag in AudioTweaks, named
                // after the theme it replaces.
                case "Revert Jungle Night Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_JungleNight,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_JungleNight, restore: false));

                case "Revert Underground Jungle Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_UndergroundJungle,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_UndergroundJungle, restore: false));

                case "Classic Dungeon Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_Dungeon,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_Dungeon, restore: false));

                case "Classic Underworld Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_Underworld,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_Underworld, restore: false));

                case "Revert Underground Desert Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_UndergroundDesert,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_UndergroundDesert, restore: false));

                case "Revert Duke Fishron Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_Fishron,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_Fishron, restore: false));

                case "Classic Goblin Army Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_Goblins,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_Goblins, restore: false));

                case "Classic Pirate Invasion Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_Pirates,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_Pirates, restore: false));

                // The Disable toggles use the same OldMus_ fields, so a checked entry means the
                // flag is true; checking Disable Storm Theme sets OldMus_Storm to true.
                case "Disable Morning Rain Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_MorningRain,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_MorningRain, restore: false));

                case "Disable Storm Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_Storm,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_Storm, restore: false));

                case "Disable Windy Day Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_WindyDay,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_WindyDay, restore: false));

                case "Disable Slime Rain Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_SlimeRain,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_SlimeRain, restore: false));

                case "Disable Graveyard Theme":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_Graveyard,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_Graveyard, restore: false));

                // This single flag, OldMus_NoTown, covers both the Town Day and Town Night themes,
                // according to its tooltip.
                case "Disable Town Themes":
                    return MenuControls.MakeToggle(cheat, color, () => AudioTweaks.OldMus_NoTown,
                        evt => MenuControls.OnToggleClicked(evt, cheat, ref AudioTweaks.OldMus_NoTown, restore: false));

                // The reset is left to AudioTweaks.DisableAudioTweaks rather than clearing each
                // flag here, so what gets reset is decided there.
                case "Disable & Reset All":
                    return MenuControls.MakeButton(cheat, color, () => cheat,
                        () => { SoundEngine.PlaySound(SoundID.MenuClose); AudioTweaks.DisableAudioTweaks(); }, null);
            }

            // Unrecognised names fall through to an empty element, so callers get a control object
            // rather than null.
            return new UIElement();
        }

        /// <summary>
        /// Multi-line tips use \n inside the string. Disable &amp; Reset All has no case and gets
        /// null, as does any unknown name.
        /// </summary>
        internal static string Tooltip(string name)
        {
            switch (name)
            {
                // The case order differs from Entries, with Duke Fishron last; a switch matches by
                // value, so the order has no effect.
                case "Swap Music":
                    return "Temporarily change the current soundtrack in use until you exit the world.";
                case "Force Soundtrack":
                    return "Force a specific soundtrack to always play, disregarding Drunk worlds & Swap Music.";
                case "Revert Jungle Night Theme":
                    return "Reverts the Jungle Night theme to the Jungle theme,\nrestoring pre-1.4 behavior.";
                case "Revert Underground Jungle Theme":
                    return "Reverts the Underground Jungle theme to the Jungle theme,\nrestoring pre-1.4 behavior.";
                case "Classic Dungeon Theme":
                    return "Reverts the Dungeon theme to the Eerie theme,\nrestoring pre-1.2 behavior.";
                case "Classic Underworld Theme":
                    return "Reverts the Underworld theme to the Eerie theme,\nrestoring pre-1.3 behavior.";
                case "Revert Underground Desert Theme":
                    return "Reverts the Underground Desert theme to the Desert theme,\nrestoring pre-1.4 behavior.";
                case "Classic Goblin Army Theme":
                    return "Reverts the Goblin Invasion theme to the Boss 1 theme,\nrestoring pre-1.3 behavior.";
                case "Classic Pirate Invasion Theme":
                    return "Reverts the Pirate Invasion theme to the Bos 1 theme,\nrestoring pre-1.3 behavior.";
                case "Disable Morning Rain Theme":
                    return "Disables the Morning Rain theme, so only the normal Rain theme will play,\nrestoring pre-1.4 behavior.";
                case "Disable Storm Theme":
                    return "Disables the Storm theme, so only the normal Rain theme will play,\nrestoring pre-1.4 behavior.";
                case "Disable Windy Day Theme":
                    return "Disables the Windy Day theme, instead playing either of the two normal Day themes,\nrestoring pre-1.4 behavior.";
                case "Disable Slime Rain Theme":
                    return "Disables the Slime Rain theme, instead playing whatever is more appropriate for the current scenario,\nrestoring pre-1.4 behavior.";
                case "Disable Graveyard Theme":
                    return "Disables the Graveyard theme, instead playing whatever is more appropriate for the current scenario,\nrestoring pre-1.4 behavior.";
                case "Disable Town Themes":
                    return "Disables the Town Day & Town Night themes, instead playing whatever is more appropriate for the current scenario,\nrestoring pre-1.4 behavior.";
                case "Revert Duke Fishron Theme":
                    return "Reverts the Duke Fishron theme to the Boss 1 theme,\nrestoring pre-1.3 behavior.";
            }
            return null;
        }
    }
}
