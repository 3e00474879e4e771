/*
 * Loads an XACT audio engine, sound bank and wave bank from fixed paths into static fields, then
 * fills a music cue array. UpdateMusic separately picks a music index from the local player's zone
 * flags. Run InitializeSTWSound before reading these fields, since they start null.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Terraria.STW
{
	public class STWSound
	{
		#region Paths
		private const string engineFile = @"Content/STW/Sounds/STW-Sounds.xgs";
		private const string soundFile = @"Content/STW/Sounds/STW-SoundBank.xsb";
		private const string waveFile = @"Content/STW/Sounds/STW-Wavs.xwb";
		#endregion

		public static AudioEngine STWEngine;
		public static SoundBank STWSoundBank;
		public static WaveBank STWWaveBank;
		public static AudioCategory musicTracks;

		public static void InitializeSTWSound()
		{
			// Both banks are built on the engine, so it must exist first.
			STWEngine = new AudioEngine(engineFile);
			STWSoundBank = new SoundBank(STWEngine, soundFile);
			STWWaveBank = new WaveBank(STWEngine, waveFile);

			musicTracks = STWEngine.GetCategory ("Default");
			music = new Cue[numSTWMusic];

			music [0] = STWSoundBank.GetCue ("test");
		}

		#region Content Arrays
		#region Music
		public const int numSTWMusic = 1;

		private static int STWMusicErrors = 0;

		public static Cue[] music;
		#endregion

		#region Sound Effects
		public const int numSTWSoundFX = 0;
		#endregion

		#region Voice Overs
		public const int numSTWVO = 0;
		#endregion
		#endregion

		public static bool UpdateMusic (Main mainInstance)
		{
			STWPlayer stwPlayer = Main.player [Main.myPlayer];

			// The fort is checked first, so it wins when both flags are set; a false result leaves
			// newMusic unchanged.
			if (stwPlayer.zoneFerrousanguisFort) { mainInstance.newMusic = 33; return true; }
			if (stwPlayer.zoneTutorialTunnel) { mainInstance.newMusic = 7; return true; }
			return false;
		}
	}
}
