/*
 * Builds the cosmetic settings menu: the Entries list gives the row names in display order, and
 * the caller passes each name to Create for its control and to Tooltip for its hover text. Both
 * methods match on the exact strings in Entries, so renaming an entry means changing all three
 * places together. Toggle rows read and write static bool fields on Cosmetics, and cycle rows step
 * numeric fields on Cosmetics through MenuControls. The single button row calls
 * Cosmetics.DisableAll.
 */
using System.Collections.Generic;
using IxbeLia.Rendering;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.Audio;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Menu
{
    internal static class CosmeticMenu
    {
        /// <summary>
        /// Row names in display order; each string must equal a case label in Create, or that row
        /// becomes an empty UIElement.
        /// </summary>
        internal static readonly List<string> Entries = new List<string>
        {
            "Walking Particles",
            "Particle Cursor",
            "Enable Death Particle",
            "Death Particle",
            "Enable Death Effect",
            "Death Effect",
            "Enable Death Sound",
            "Death Sound",
            "Death Cosmetics for Others",
            "Always Have After-Images",
            "Always Pulsate",
            "Lucy Messages",
            "Lucy Message on Death",
            "RGB Map Outline for Self",
            "RGB Map Icons for NPCs",
            "RGB Map Icons for Bosses",
            "Disable & Reset All"
        };

        /// <summary>
        /// Maps a row name to its control; the cheat argument also serves as the label and is
        /// captured by the click lambdas.
        /// </summary>
        internal static UIElement Create(string cheat, Color color)
        {
            switch (cheat)
            {
                case "Walking Particles":
                    // Cycle rows receive the back flag from the control and pass it with the
                    // bounds 0 and 3 to MenuControls.Cycle, then store the result back on
                    // Cosmetics.
                    return MenuControls.MakeCycle(cheat, color, back => Cosmetics.WalkParticleType = MenuControls.Cycle(Cosmetics.WalkParticleType, 0, 3, back));
                case "Particle Cursor":
                    // Toggle rows pair a getter, which the control uses to show the current state,
                    // with a click handler that flips the same field by reference, so both must
                    // name the same field.
                    return MenuControls.MakeToggle(cheat, color, () => WorldView.ServerSideCursor, evt => MenuControls.OnToggleClicked(evt, cheat, ref WorldView.ServerSideCursor));
                case "Enable Death Particle":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.DeathParticleCosmeticEnabled, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.DeathParticleCosmeticEnabled));
                case "Death Particle":
                    // The particle and sound ids step through the Cosmetics.DeathParticles and
                    // DeathSounds lists with CycleParticle, and the menu-open sound confirms each
                    // step.
                    return MenuControls.MakeCycle(cheat, color, back => { Cosmetics.DeathParticleCosmeticId = Cosmetics.CycleParticle(Cosmetics.DeathParticles, Cosmetics.DeathParticleCosmeticId, back); SoundEngine.PlaySound(SoundID.MenuOpen, -1, -1, 1, 1f); });
                case "Enable Death Effect":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.DeathGoreCosmeticEnabled, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.DeathGoreCosmeticEnabled));
                case "Death Effect":
                    // Unlike the particle and sound rows, the death effect steps with CycleValue
                    // over Cosmetics.DeathEffects.
                    return MenuControls.MakeCycle(cheat, color, back => { Cosmetics.DeathGoreCosmeticId = Cosmetics.CycleValue(Cosmetics.DeathEffects, Cosmetics.DeathGoreCosmeticId, back); SoundEngine.PlaySound(SoundID.MenuOpen, -1, -1, 1, 1f); });
                case "Enable Death Sound":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.DeathSoundCosmeticEnabled, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.DeathSoundCosmeticEnabled));
                case "Death Sound":
                    return MenuControls.MakeCycle(cheat, color, back => { Cosmetics.DeathSoundCosmeticId = Cosmetics.CycleParticle(Cosmetics.DeathSounds, Cosmetics.DeathSoundCosmeticId, back); SoundEngine.PlaySound(SoundID.MenuOpen, -1, -1, 1, 1f); });
                case "Death Cosmetics for Others":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.DeathCosmeticsForAll, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.DeathCosmeticsForAll));
                case "Always Have After-Images":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.ArmorShadowCosmetic, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.ArmorShadowCosmetic));
                case "Always Pulsate":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.ArmorOutlineCosmetic, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.ArmorOutlineCosmetic));
                case "Lucy Messages":
                    return MenuControls.MakeCycle(cheat, color, back => Cosmetics.LucyMessagesMode = MenuControls.Cycle(Cosmetics.LucyMessagesMode, 0, 3, back));
                case "Lucy Message on Death":
                    return MenuControls.MakeCycle(cheat, color, back => Cosmetics.LucyDeathMessageMode = MenuControls.Cycle(Cosmetics.LucyDeathMessageMode, 0, 3, back));
                case "RGB Map Outline for Self":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.RgbPlayerOutline, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.RgbPlayerOutline));
                case "RGB Map Icons for NPCs":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.RgbNpcIcons, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.RgbNpcIcons));
                case "RGB Map Icons for Bosses":
                    return MenuControls.MakeToggle(cheat, color, () => Cosmetics.RgbBossIcons, evt => MenuControls.OnToggleClicked(evt, cheat, ref Cosmetics.RgbBossIcons));
                case "Disable & Reset All":
                    // The label getter always returns the row name, and a click plays the
                    // menu-close sound before resetting every cosmetic through
                    // Cosmetics.DisableAll.
                    return MenuControls.MakeButton(cheat, color, () => cheat, () => { SoundEngine.PlaySound(SoundID.MenuClose, -1, -1, 1, 1f); Cosmetics.DisableAll(); });
                default:
                    // An unknown name yields a blank element rather than an exception, so a
                    // mismatch in Entries shows up as an empty row.
                    return new UIElement();
            }
        }

        /// <summary>
        /// Returns hover text for a row name; a "\n" in the text starts a new tooltip line.
        /// </summary>
        internal static string Tooltip(string name)
        {
            switch (name)
            {
                case "Walking Particles":
                    return "Leave behind a trail of particles when you walk.\nFlames (Dyed) uses your mount dye.";
                case "Particle Cursor":
                    return "Displays a particle at your cursor to everyone.";
                case "Enable Death Particle":
                    return "Enables the Death Particle cosmetic.";
                case "Death Particle":
                    return "The particle to emit when you die. Some will also play sound effects.";
                case "Enable Death Effect":
                    return "Enables the Death Effect cosmetic.";
                case "Death Effect":
                    return "The effect to emit when you die. These are silent, but may last longer.";
                case "Enable Death Sound":
                    return "Enables the Death Sound cosmetic.";
                case "Death Sound":
                    return "The sound to play when you die.\nThe selection is limited because there aren't many \"sound only\" particles.";
                case "Death Cosmetics for Others":
                    return "Enable death cosmetics for everyone on a server.\nWill not sync 100% on their end, but they still work.";
                case "Always Have After-Images":
                    return "You will always have an after-image trailing behind you.\nOnly you see it.";
                case "Always Pulsate":
                    return "You will always appear to pulsate.\nOnly you see it.";
                case "Lucy Messages":
                    return "Become schizophrenic or silence Lucy.";
                case "Lucy Message on Death":
                    return "Be haunted by Lucy when you die.";
                case "RGB Map Outline for Self":
                    return "Your map icon cycles through colors. Because RGB is cool.\nOnly you see it.";
                case "RGB Map Icons for NPCs":
                    return "Because RGB is cool.";
                case "RGB Map Icons for Bosses":
                    return "Because RGB is cool.";
                default:
                    // "Disable & Reset All" has no case here, so it gets null just like an unknown
                    // name.
                    return null;
            }
        }
    }
}
