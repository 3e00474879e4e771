/*
 * Mutes the game by zeroing the music, sound and ambient volumes and the MusicPlayer volume,
 * keeping the old levels in SavedVolumes so a second toggle brings them back. Muted and
 * SavedVolumes carry Setting attributes, and every toggle saves both Terraria's settings and
 * ClientSettings.
 */
using IxbeLia.Core;
using Terraria;
using Terraria.Audio;

namespace IxbeLia.Music
{
    public static class MuteAll
    {
        [Setting("GameMuted")]
        public static bool Muted = false;

        [Setting("MutedVolumes")]
        public static float[] SavedVolumes = new float[] { 1f, 1f, 1f, 0.6f};

        public static void Toggle()
        {
            // Restores only when Muted is set and all three game volumes are still zero. If the
            // user raised one by hand while muted, the next toggle mutes again and overwrites
            // SavedVolumes.
            bool all_zero = Main.musicVolume <= 0f && Main.soundVolume <= 0f && Main.ambientVolume <= 0f;
            if (Muted && all_zero)
                Restore();
            else
                Mute();
            Main.SaveSettings();
            ClientSettings.Save();
        }

        private static void Mute()
        {
            SavedVolumes = new float[] { Main.musicVolume, Main.soundVolume, Main.ambientVolume, MusicPlayer.Volume};
            Main.musicVolume = 0f;
            Main.soundVolume = 0f;
            Main.ambientVolume = 0f;
            MusicPlayer.SetVolume(0f);
            Muted = true;
            ClientChat.Info("Game sound muted. Use .mute again to get your volumes back.");
        }

        private static void Restore()
        {
            // A missing or short saved array falls back to the same defaults as the field
            // initializer.
            float[] saved = SavedVolumes != null && SavedVolumes.Length >= 4 ? SavedVolumes : new float[] { 1f, 1f, 1f, 0.6f};
            // If all three saved levels were zero, restoring them would change nothing, so those
            // three go to full volume instead; the MusicPlayer level is still restored from
            // saved[3].
            bool full = saved[0] <= 0f && saved[1] <= 0f && saved[2] <= 0f;
            Main.musicVolume = full ? 1f : Clamp(saved[0]);
            Main.soundVolume = full ? 1f : Clamp(saved[1]);
            Main.ambientVolume = full ? 1f : Clamp(saved[2]);
            MusicPlayer.SetVolume(Clamp(saved[3]));
            Muted = false;
            ClientChat.Info("Game sound back: music " + Percent(Main.musicVolume) + ", sound " + Percent(Main.soundVolume) + ", ambient " + Percent(Main.ambientVolume) + ".");
        }

        private static float Clamp(float value)
        {
            return System.Math.Max(0f, System.Math.Min(1f, value));
        }

        private static string Percent(float value)
        {
            // Math.Round on a double rounds halves to even, so 0.125 becomes 12.5 and then "12%",
            // while 0.555 becomes "56%".
            return ((int) System.Math.Round((double) (value * 100f))) + "%";
        }

        internal static void MuteCommand(CommandContext command)
        {
            Toggle();
        }
    }
}
