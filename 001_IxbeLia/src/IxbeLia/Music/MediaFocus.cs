/*
 * Couples media playback to the game's own audio. It fades game sound down while the player's
 * music or video plays (when QuietGame is set) or while the cinema plays, and it reports whether
 * game music should be silenced. Claim and Release only raise events carrying an owner tag such as
 * the music or video constants. The Func hooks return false until they are reassigned. Update must
 * run repeatedly, because each call moves the volume one step.
 */
using System;
using IxbeLia.Core;
using Microsoft.Xna.Framework.Audio;

namespace IxbeLia.Music
{
	public static class MediaFocus
	{
		public const string MusicOwner = "music";

		public const string VideoOwner = "video";

		[Setting("QuietGameWhileMediaPlays")]
		public static bool QuietGame = true;

		public static Func<bool> VideoPlaying = () => false;

		public static Func<bool> VideoOpen = () => false;

		private static float _gameVolume = 1f;

		public static float ConsoleSoundScale = 1f;

		private static bool _touched;

		private static float _mediaSoundScale = 1f;

		public static float GameSoundScale => ConsoleSoundScale * _mediaSoundScale;

		public static Func<bool> GamePlaying = () => false;

		public static Func<bool> CinemaPlaying = () => false;

		public static Func<bool> ConsolePlaying = () => false;

		public static Func<bool> CasinoPlaying = () => false;

		public static bool SilencesGameMusic
		{
			get
			{
				if (!MusicPlayer.SilencesGameMusic)
				{
					if (MusicPlayer.MuteGameMusic && VideoOpen())
					{
						return true;
					}
					if (GamePlaying() || ConsolePlaying() || CasinoPlaying())
					{
						return true;
					}
					return CinemaPlaying();
				}
				return true;
			}
		}

		public static event Action<string> Claimed;

		public static event Action<string> Released;

		public static void Claim(string owner)
		{
			MediaFocus.Claimed?.Invoke(owner);
		}

		public static void Release(string owner)
		{
			MediaFocus.Released?.Invoke(owner);
		}

		public static void Update()
		{
			bool quiet = (QuietGame && (MusicPlayer.IsPlaying || VideoPlaying())) || CinemaPlaying();
			float target = (quiet ? 0f : 1f);
			// Does nothing until a fade has started, so a game volume that was never lowered is
			// never written.
			if (!_touched && !quiet)
			{
				return;
			}
			// Moves at most 0.05 toward the target per call, so a full fade from 1 to 0 takes 20
			// calls.
			_gameVolume += Math.Sign(target - _gameVolume) * Math.Min(Math.Abs(target - _gameVolume), 0.05f);
			// Off Windows, the level is applied through GameSoundScale instead of the master
			// volume. If writing the master volume throws, _touched is cleared, so later calls
			// that are not quiet return early.
			if (!HostOS.IsWindows)
			{
				_mediaSoundScale = _gameVolume;
				_touched = _gameVolume < 1f;
				return;
			}
			try
			{
				SoundEffect.MasterVolume = _gameVolume;
				_touched = _gameVolume < 1f;
			}
			catch
			{
				_touched = false;
			}
		}
	}
}
