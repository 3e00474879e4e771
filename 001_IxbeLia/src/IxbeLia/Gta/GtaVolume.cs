using Microsoft.Xna.Framework.Audio;

namespace IxbeLia.Gta
{
    /// <summary>
    /// Keeps the trailer audible: while it plays, the game's master volume (which the trailer's
    /// sound goes out through outside Windows) is lifted to a floor if it stands below it, and put
    /// back afterwards. The player's own volume settings are never changed.
    /// </summary>
    public static class GtaVolume
    {
        private static float? _before;

        public static void Raise(float floor)
        {
            float now = SoundEffect.MasterVolume;
            if (_before == null) _before = now;
            if (now < floor) SoundEffect.MasterVolume = floor;
        }

        public static void Restore()
        {
            if (_before == null) return;
            SoundEffect.MasterVolume = _before.Value;
            _before = null;
        }
    }
}
