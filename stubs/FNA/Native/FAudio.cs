// Stand-in for FNA's FAudio binding: there is no audio device and no voice, so a voice's state
// reads empty.
using System;

public static class FAudio
{
	public struct FAudioVoiceState
	{
		public IntPtr pCurrentBufferContext;
		public uint BuffersQueued;
		public ulong SamplesPlayed;
	}

	public static void FAudioSourceVoice_GetState(IntPtr voice, out FAudioVoiceState pVoiceState, uint flags) => pVoiceState = new FAudioVoiceState();
}
