namespace IxbeLia.Songs
{
    /// <summary>One note the transcriber heard: when it starts and ends (seconds), its MIDI pitch and how loud it was.</summary>
    public struct HeardNote
    {
        public double Start;
        public double End;
        public int Pitch;
        public float Amplitude;
    }
}
