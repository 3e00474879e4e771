namespace IxbeLia.Net.Pipe
{
    /// <summary>One message that came over the pipe from another IxbeLia player.</summary>
    public sealed class PipeInbound
    {
        /// <summary>The channel it was sent on; each feature listens to its own.</summary>
        public byte Channel;

        /// <summary>The message itself, as its sender wrote it.</summary>
        public byte[] Data;

        /// <summary>The slot of the player who sent it.</summary>
        public int FromPlayer;

        /// <summary>Sent to everyone rather than to this player alone.</summary>
        public bool Broadcast;
    }
}
