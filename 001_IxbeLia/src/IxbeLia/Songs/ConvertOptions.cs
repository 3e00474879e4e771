namespace IxbeLia.Songs
{
    /// <summary>What a conversion of audio or MIDI into a song is told: names, arrangement, detail, drums and the part of the audio to read.</summary>
    public sealed class ConvertOptions
    {
        /// <summary>Indexed by <see cref="ConvertStyle"/>.</summary>
        public static readonly string[] StyleNames = { "Everything on the harp", "Melody only", "Harp and bells" };
        public static readonly string[] StyleTips =
        {
            "Every note it hears is played on the harp.",
            "Keeps only the highest line, so the song reads as a tune.",
            "Notes above the harp's range are played on the bell."
        };
        /// <summary>Indexed by <see cref="Detail"/>.</summary>
        public static readonly string[] DetailNames = { "Fewer notes", "Some notes", "More notes" };
        /// <summary>Indexed by <see cref="DrumMode"/>.</summary>
        public static readonly string[] DrumNames = { "Drums when there is a beat", "Always drums", "No drums" };

        public string Title = "";
        public string Author = "";
        public bool TrimSilence = true;
        public ConvertStyle Style;
        /// <summary>0 keeps the strongest notes only, 2 the softer ones too.</summary>
        public int Detail = 1;
        /// <summary>0 listens for a beat, 1 always adds drums, 2 never does.</summary>
        public int DrumMode;
        /// <summary>The part of the audio read; a duration of 0 reads to the end.</summary>
        public double StartSeconds, DurationSeconds;

        /// <summary>Whether drums may be added at all.</summary>
        public bool Drums => DrumMode != 2;

        /// <summary>
        /// The instrument a General MIDI program is played on: tuned percussion (8-15) on the
        /// bell, guitars and basses (24-39) on the axe, everything else on the harp.
        /// </summary>
        public SongInstrument Pick(int gmProgram)
        {
            if (gmProgram >= 8 && gmProgram <= 15) return SongInstrument.Bell;
            if (gmProgram >= 24 && gmProgram <= 39) return SongInstrument.Axe;
            return SongInstrument.Harp;
        }

        public ConvertOptions Copy() => (ConvertOptions)MemberwiseClone();
    }
}
