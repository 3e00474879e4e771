namespace IxbeLia.Songs
{
    /// <summary>The five instruments a song can play, in the order of <see cref="Instruments.All"/>; the value indexes per-instrument tables.</summary>
    public enum SongInstrument : byte
    {
        Harp,
        Bell,
        Axe,
        Guitar,
        Drums
    }
}
