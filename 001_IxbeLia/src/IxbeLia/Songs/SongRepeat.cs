namespace IxbeLia.Songs
{
    /// <summary>What happens when a song ends: stop, play it again, or go on to the next one.</summary>
    public enum SongRepeat
    {
        Off,
        One,
        All
    }
}
