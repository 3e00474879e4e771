/*
 * Holds switches that steer which music the game plays: each static field is bound through
 * Core.Setting to a named setting flagged Remembered, and other code reads the fields directly.
 * DisableAudioTweaks turns every switch here back off, together with the game's Main.swapMusic.
 * ApplyWeatherMusicOverrides pushes two of the switches into the game's weather-music flags.
 */
using Terraria;

namespace IxbeLia.Music
{
    /// <summary>
    /// Settings that change which music the game plays: a forced soundtrack, older versions of individual
    /// tracks, and switches that turn off weather, event and town themes.
    /// </summary>
    public static class AudioTweaks
    {
        /// <summary>
        /// Declared with a range of 0..2; DisableAudioTweaks restores it to 0.
        /// </summary>
        [Core.Setting("ForcedSoundtrackType", Remembered = true, Min = 0, Max = 2)]
        public static int ForceSoundtrackId;

        [Core.Setting("RevertJungleNightTheme", Remembered = true)]
        public static bool OldMus_JungleNight;
        [Core.Setting("RevertUndergroundJungleTheme", Remembered = true)]
        public static bool OldMus_UndergroundJungle;
        [Core.Setting("ClassicDungeonTheme", Remembered = true)]
        public static bool OldMus_Dungeon;
        [Core.Setting("ClassicUnderworldTheme", Remembered = true)]
        public static bool OldMus_Underworld;
        [Core.Setting("RevertUndergroundDesertTheme", Remembered = true)]
        public static bool OldMus_UndergroundDesert;
        [Core.Setting("RevertDukeFishronTheme", Remembered = true)]
        public static bool OldMus_Fishron;
        [Core.Setting("ClassicGoblinArmyTheme", Remembered = true)]
        public static bool OldMus_Goblins;
        [Core.Setting("ClassicPiratesTheme", Remembered = true)]
        public static bool OldMus_Pirates;
        [Core.Setting("DisableMorningRainTheme", Remembered = true)]
        public static bool OldMus_MorningRain;
        [Core.Setting("DisableStormTheme", Remembered = true)]
        public static bool OldMus_Storm;
        [Core.Setting("DisableWindyDayTheme", Remembered = true)]
        public static bool OldMus_WindyDay;
        [Core.Setting("DisableSlimeRainTheme", Remembered = true)]
        public static bool OldMus_SlimeRain;
        [Core.Setting("DisableGraveyardTheme", Remembered = true)]
        public static bool OldMus_Graveyard;
        [Core.Setting("DisableTownThemes", Remembered = true)]
        public static bool OldMus_NoTown;

        /// <summary>
        /// Resets Main.swapMusic and every field declared above to false or 0, so any switch added
        /// above needs a matching line here.
        /// </summary>
        public static void DisableAudioTweaks()
        {
            Main.swapMusic = false;
            ForceSoundtrackId = 0;
            OldMus_JungleNight = false;
            OldMus_UndergroundJungle = false;
            OldMus_Dungeon = false;
            OldMus_Underworld = false;
            OldMus_UndergroundDesert = false;
            OldMus_Fishron = false;
            OldMus_Goblins = false;
            OldMus_Pirates = false;
            OldMus_MorningRain = false;
            OldMus_Storm = false;
            OldMus_WindyDay = false;
            OldMus_SlimeRain = false;
            OldMus_Graveyard = false;
            OldMus_NoTown = false;
        }

        /// <summary>
        /// Only ever clears the game's flags and never sets them, so with a switch off, the game's
        /// own value stands.
        /// </summary>
        public static void ApplyWeatherMusicOverrides()
        {
            if (OldMus_WindyDay)
                Main._shouldUseWindyDayMusic = false;

            if (OldMus_Storm)
                Main._shouldUseStormMusic = false;
        }
    }
}
