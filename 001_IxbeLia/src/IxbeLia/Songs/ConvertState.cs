namespace IxbeLia.Songs
{
    /// <summary>Where a conversion job is: waiting for its turn, running, or finished one way or another.</summary>
    public enum ConvertState
    {
        Queued,
        Working,
        Done,
        Failed,
        Canceled
    }
}
