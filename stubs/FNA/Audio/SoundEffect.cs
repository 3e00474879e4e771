// Stand-in for FNA's sound classes: they keep their state (pan, playing or not) and play nothing.
// A DynamicSoundEffectInstance queues the buffers it is given and, while it plays, uses them up at
// the rate their samples would take, so callers see the queue drain.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
	public enum SoundState { Playing, Paused, Stopped }

	public enum AudioChannels { Mono = 1, Stereo = 2 }

	public enum AudioStopOptions { AsAuthored, Immediate }

	public class SoundEffect
	{
		public static float MasterVolume { get; set; } = 1f;
	}

	public class SoundEffectInstance : IDisposable
	{
		public SoundState State { get; protected set; } = SoundState.Stopped;
		public float Pan { get; set; }
		public bool IsDisposed { get; private set; }

		public virtual void Play() => State = SoundState.Playing;
		public virtual void Pause() { if (State == SoundState.Playing) State = SoundState.Paused; }
		public virtual void Resume() { if (State == SoundState.Paused) State = SoundState.Playing; }
		public virtual void Stop() => State = SoundState.Stopped;
		public void Dispose() { Stop(); IsDisposed = true; }
	}

	public sealed class DynamicSoundEffectInstance : SoundEffectInstance
	{
		private readonly int bytesPerSecond;
		private readonly Queue<double> pending = new Queue<double>();
		private readonly Stopwatch clock = new Stopwatch();
		private double headPlayed;

		public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels)
		{
			if (sampleRate <= 0) throw new ArgumentOutOfRangeException(nameof(sampleRate));
			bytesPerSecond = sampleRate * (int)channels * 2;
		}

		/// <summary>Buffers submitted and not yet used up by playback.</summary>
		public int PendingBufferCount { get { lock (pending) { Advance(); return pending.Count; } } }

		public void SubmitBuffer(byte[] buffer)
		{
			if (buffer == null || buffer.Length == 0) throw new ArgumentException("The buffer is empty.", nameof(buffer));
			lock (pending) { Advance(); pending.Enqueue((double)buffer.Length / bytesPerSecond); }
		}

		public override void Play() { lock (pending) { Advance(); State = SoundState.Playing; clock.Restart(); } }
		public override void Pause() { lock (pending) { Advance(); if (State == SoundState.Playing) State = SoundState.Paused; clock.Reset(); } }
		public override void Resume() { if (State == SoundState.Paused) Play(); }
		public override void Stop() { lock (pending) { pending.Clear(); headPlayed = 0; State = SoundState.Stopped; clock.Reset(); } }

		// Uses up the queued buffers by the time that has passed while playing, oldest first.
		private void Advance()
		{
			if (State != SoundState.Playing) return;
			double elapsed = clock.Elapsed.TotalSeconds;
			clock.Restart();
			while (pending.Count > 0 && elapsed > 0)
			{
				double left = pending.Peek() - headPlayed;
				if (elapsed < left) { headPlayed += elapsed; break; }
				elapsed -= left;
				headPlayed = 0;
				pending.Dequeue();
			}
		}
	}
}
