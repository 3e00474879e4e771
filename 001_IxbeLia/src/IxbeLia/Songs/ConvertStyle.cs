namespace IxbeLia.Songs
{
    /// <summary>How heard notes are arranged: everything on the harp, the top line alone, or the highs on the bells.</summary>
    public enum ConvertStyle
    {
        Harp,
        Melody,
        Bright
    }
}
