using System;

namespace IxbeLia.Music
{
    /// <summary>Sound made in code: interleaved 16-bit samples, read a block at a time.</summary>
    public interface IPcmSource : IDisposable
    {
        int Channels { get; }
        int SampleRate { get; }

        /// <summary>Fills up to count samples; fewer than asked means the sound has ended.</summary>
        int Read(short[] buffer, int count);
    }
}
