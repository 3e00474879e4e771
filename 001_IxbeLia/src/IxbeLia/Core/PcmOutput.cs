/*
 * Streams 16-bit PCM through a DynamicSoundEffectInstance and reports how many buffers are queued
 * and how many frames have played. On FNA, when the instance's native handle can be read,
 * FnaBridge.VoiceState supplies the played sample count and queued buffer count directly.
 * Otherwise the code keeps a queue of per-buffer frame counts and credits a buffer's frames once
 * it is no longer pending. Reset clears the counters and stores the current sample count, so
 * PlayedFrames starts again from zero.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IxbeLia.Fna;
using Microsoft.Xna.Framework.Audio;
namespace IxbeLia.Core;
public sealed class PcmOutput : IDisposable
{
	private readonly DynamicSoundEffectInstance _instance;

	private long _submittedFrames;

	private long _playedBase;

	private ulong _samplesAtReset;

	private int _queued;

	public readonly int Channels;

	public readonly int SampleRate;

	private static readonly FieldInfo HandleField = typeof(SoundEffectInstance).GetField("handle", BindingFlags.Instance | BindingFlags.NonPublic);

	private readonly Queue<int> _frames = new Queue<int>();

	public int Queued
	{
		get
		{
			Refresh();
			return _queued;
		}
	}

	public long PlayedFrames
	{
		get
		{
			if (TryState(out var samples, out var _))
			{
				// Counts only the samples played since the last Reset.
				return (long)samples - (long)_samplesAtReset;
			}
			Refresh();
			return _playedBase;
		}
	}

	public PcmOutput(int sampleRate, int channels)
	{
		// The channel count is clamped to 1 or 2; for example, 6 becomes 2 and 0 becomes 1.
		Channels = Math.Max(1, Math.Min(2, channels));
		SampleRate = sampleRate;
		_instance = new DynamicSoundEffectInstance(sampleRate, (Channels == 1) ? AudioChannels.Mono : AudioChannels.Stereo);
	}

	public void Submit(short[] samples, int count)
	{
		if (count > 0)
		{
			// count is in interleaved shorts at two bytes each; a stereo count of 2048 gives 4096
			// bytes and 1024 frames.
			byte[] buffer = new byte[count * 2];
			Buffer.BlockCopy(samples, 0, buffer, 0, buffer.Length);
			_instance.SubmitBuffer(buffer);
			_submittedFrames += count / Channels;
			lock (_frames)
			{
				_frames.Enqueue(count / Channels);
			}
			_queued++;
			if (_instance.State == SoundState.Stopped)
			{
				// Playback starts by itself on the first submission while the instance is stopped.
				_instance.Play();
			}
		}
	}

	public void Pause()
	{
		if (_instance.State == SoundState.Playing)
		{
			_instance.Pause();
		}
	}

	public void Resume()
	{
		if (_instance.State == SoundState.Paused)
		{
			_instance.Resume();
		}
	}

	public void Reset()
	{
		_instance.Stop();
		_submittedFrames = 0L;
		_playedBase = 0L;
		_queued = 0;
		lock (_frames)
		{
			_frames.Clear();
		}
		_samplesAtReset = TryState(out var samples, out var _) ? samples : 0uL;
	}

	private void Refresh()
	{
		if (TryState(out var _, out var buffers))
		{
			_queued = buffers;
			return;
		}
		int pendingBufferCount = _instance.PendingBufferCount;
		lock (_frames)
		{
			// This assumes buffers finish in the order they were submitted; with 5 tracked and 2
			// pending, the oldest 3 are added to the played total.
			while (_frames.Count > pendingBufferCount)
			{
				_playedBase += _frames.Dequeue();
			}
		}
		_queued = pendingBufferCount;
	}

	private bool TryState(out ulong samples, out int buffers)
	{
		samples = 0uL;
		buffers = 0;
		try
		{
			// Under XNA, or when the handle field cannot be found, this returns false and callers
			// use the frame-queue fallback.
			if (Engine.IsXna || HandleField == null)
			{
				return false;
			}
			IntPtr intPtr = (IntPtr)HandleField.GetValue(_instance);
			if (intPtr == IntPtr.Zero)
			{
				return false;
			}
			return FnaBridge.VoiceState(intPtr, out samples, out buffers);
		}
		catch
		{
			return false;
		}
	}

	public void Dispose()
	{
		try
		{
			_instance.Stop();
			_instance.Dispose();
		}
		catch
		{
		}
	}
}
