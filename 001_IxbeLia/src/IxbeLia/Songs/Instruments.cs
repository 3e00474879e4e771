using System;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Songs
{
	/// <summary>
	/// Everything the composer needs to know about an instrument: what the timeline calls an
	/// octave, how many keys it has, the token it writes, and the Terraria item and pitch
	/// used to hear it.
	/// </summary>
	public static class Instruments
	{
		public static readonly SongInstrument[] All = new[]
		{
			SongInstrument.Harp, SongInstrument.Bell, SongInstrument.Axe,
			SongInstrument.Guitar, SongInstrument.Drums
		};

		/// <summary>
		/// Melodic keys are semitone offsets from BaseMidi, two octaves either side. That gives 25
		/// keys, so the harp spans midi 60 to 84.
		/// </summary>
		public const int MelodicLow = -12;
		public const int MelodicHigh = 12;

		public static string Code(SongInstrument i)
		{
			switch (i)
			{
				case SongInstrument.Bell:   return "bell";
				case SongInstrument.Axe:    return "axe";
				case SongInstrument.Drums:  return "drums";
				case SongInstrument.Guitar: return "guitar";
				default:                    return "harp";
			}
		}

		/// <summary>
		/// Accepts every code Code writes plus a few aliases, in any case and with surrounding
		/// spaces. Null, empty or unknown text gives null.
		/// </summary>
		public static SongInstrument? FromCode(string code)
		{
			switch ((code ?? "").Trim().ToLowerInvariant())
			{
				case "harp": case "arpa": case "magicalharp": return SongInstrument.Harp;
				case "bell": case "campana":                  return SongInstrument.Bell;
				case "axe": case "theaxe": case "hacha":      return SongInstrument.Axe;
				case "drum": case "bateria": case "drums":    return SongInstrument.Drums;
				case "guitar": case "guitarra":               return SongInstrument.Guitar;
				default:                                      return null;
			}
		}

		public static string Name(SongInstrument i)
		{
			switch (i)
			{
				case SongInstrument.Bell:   return "Bell";
				case SongInstrument.Axe:    return "The Axe";
				case SongInstrument.Drums:  return "Drums";
				case SongInstrument.Guitar: return "Guitar";
				default:                    return "Harp";
			}
		}

		/// <summary>The item that plays this instrument.</summary>
		public static int Item(SongInstrument i)
		{
			switch (i)
			{
				case SongInstrument.Bell:   return 507;
				case SongInstrument.Axe:    return 1305;
				case SongInstrument.Drums:  return 4673;
				case SongInstrument.Guitar: return 4057;
				default:                    return 508;
			}
		}

		/// <summary>The button color each instrument gets.</summary>
		public static Color Color(SongInstrument i)
		{
			switch (i)
			{
				case SongInstrument.Bell:   return new Color(110, 215, 255);
				case SongInstrument.Axe:    return new Color(255, 112, 92);
				case SongInstrument.Drums:  return new Color(140, 230, 120);
				case SongInstrument.Guitar: return new Color(205, 150, 255);
				default:                    return new Color(255, 210, 100);
			}
		}

		// --- keys
		/// <summary>Whether the keys are pitches (harp, bell and axe) rather than parts.</summary>
		public static bool Melodic(SongInstrument i)
		{
			return i == SongInstrument.Harp || i == SongInstrument.Bell || i == SongInstrument.Axe;
		}

		/// <summary>
		/// Drum and guitar keys are indexes into DrumCodes and Chords, so they start at zero.
		/// </summary>
		public static int LowKey(SongInstrument i) => Melodic(i) ? MelodicLow : 0;

		public static int HighKey(SongInstrument i)
		{
			switch (i)
			{
				case SongInstrument.Drums:  return DrumCodes.Length - 1;
				case SongInstrument.Guitar: return Chords.Length - 1;
				default:                    return MelodicHigh;
			}
		}

		/// <summary>
		/// Harp, bell and axe have 25 keys, drums 10 and guitar 6.
		/// </summary>
		public static int KeyCount(SongInstrument i) => HighKey(i) - LowKey(i) + 1;
		public static bool ValidKey(SongInstrument i, int key) => key >= LowKey(i) && key <= HighKey(i);

		/// <summary>Midi note that key zero plays.</summary>
		public static int BaseMidi(SongInstrument i)
		{
			switch (i)
			{
				case SongInstrument.Bell: return 84;   // C6
				case SongInstrument.Axe:  return 48;   // C3
				default:                  return 72;   // C5
			}
		}

		static readonly string[] NoteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

		/// <summary>
		/// DrumCodes, DrumNames, DrumSounds and DrumLengthMs are parallel, indexed by drum key. The
		/// clamps to 9 elsewhere and the drum pitch table in MidiImport.Write assume exactly ten
		/// entries in this order.
		/// </summary>
		public static readonly string[] DrumCodes = { "k", "tl", "tm", "th", "s", "ft", "chh", "hh", "c1", "c2" };

		public static readonly string[] DrumNames =
		{
			"Kick", "Low Tom", "Mid Tom", "High Tom", "Snare", "Floor Tom", "Closed Hi-Hat", "Open Hi-Hat", "Crash", "Splash"
		};

		/// <summary>The sound each kit drum plays.</summary>
		static readonly int[] DrumSounds = { 60, 55, 56, 54, 61, 62, 57, 53, 58, 59 };

		/// <summary>Roughly how long each one rings.</summary>
		static readonly int[] DrumLengthMs = { 260, 380, 360, 320, 240, 420, 70, 1500, 1600, 900 };

		/// <summary>
		/// Chord order is the guitar key order. ChordSounds, ChordValues and the triads in
		/// MidiImport.Write follow it, and the clamps to 5 assume six chords.
		/// </summary>
		public static readonly string[] Chords = { "G", "Am", "Bm", "C", "D", "Em" };

		/// <summary>The sound each guitar chord plays.</summary>
		public static int[] ChordSounds = { 50, 52, 51, 47, 48, 49 };

		public static string MidiName(int midi)
		{
			// The double modulo keeps the note index within 0 to 11 for negative input. Octaves
			// put 60 at C4, so 61 gives "C#4".
			return NoteNames[((midi % 12) + 12) % 12] + (midi / 12 - 1);
		}

		/// <summary>An accidental, to sit between the whites in the piano view.</summary>
		public static bool IsBlackKey(SongInstrument i, int key)
		{
			if (!Melodic(i)) return false;
			// Keys go negative, hence the same double modulo: harp key -12 is midi 60, semitone 0.
			int semi = ((BaseMidi(i) + key) % 12 + 12) % 12;
			return semi == 1 || semi == 3 || semi == 6 || semi == 8 || semi == 10;
		}

		/// <summary>Whether this key is a C, where the octaves change.</summary>
		public static bool IsC(SongInstrument i, int key)
		{
			return Melodic(i) && ((BaseMidi(i) + key) % 12 + 12) % 12 == 0;
		}

		/// <summary>What a key is called, for labels and messages.</summary>
		public static string KeyName(SongInstrument i, int key)
		{
			// Out-of-range drum or guitar keys read as "?" here, whereas Token clamps them to the
			// nearest entry so a file always gets a readable token.
			if (i == SongInstrument.Drums)
				return key >= 0 && key < DrumNames.Length ? DrumNames[key] : "?";
			if (i == SongInstrument.Guitar)
				return key >= 0 && key < Chords.Length ? Chords[key] : "?";
			return MidiName(BaseMidi(i) + key);
		}

		/// <summary>How a key is written in a file.</summary>
		public static string Token(SongInstrument i, int key)
		{
			if (i == SongInstrument.Drums) return DrumCodes[Math.Max(0, Math.Min(DrumCodes.Length - 1, key))];
			if (i == SongInstrument.Guitar) return Chords[Math.Max(0, Math.Min(Chords.Length - 1, key))];
			return MidiName(BaseMidi(i) + key);
		}

		/// <summary>Reads C, C#4, Bb3 and the like into a midi number.</summary>
		public static bool TryParseMidi(string name, out int midi)
		{
			midi = 0;
			// Needs at least a letter and an octave; a bare "C" is rejected.
			if (string.IsNullOrEmpty(name) || name.Length < 2) return false;
			int i = name.Length;
			while (i > 0 && (char.IsDigit(name[i - 1]) || name[i - 1] == '-')) i--;
			if (i == 0 || i == name.Length) return false;
			int octave;
			if (!int.TryParse(name.Substring(i), out octave)) return false;
			string note = name.Substring(0, i);
			int semi;
			switch (char.ToUpperInvariant(note[0]))
			{
				case 'C': semi = 0; break;
				case 'D': semi = 2; break;
				case 'E': semi = 4; break;
				case 'F': semi = 5; break;
				case 'G': semi = 7; break;
				case 'A': semi = 9; break;
				case 'B': semi = 11; break;
				default: return false;
			}
			// Any number of accidentals may follow. The letter is case-insensitive but the flat
			// must be a lowercase b, so "BB3" fails.
			for (int k = 1; k < note.Length; k++)
			{
				if (note[k] == '#') semi++;
				else if (note[k] == 'b') semi--;
				else return false;
			}
			// "Bb3" gives (3 + 1) * 12 + 10 = 58; "C#4" gives 61.
			midi = (octave + 1) * 12 + semi;
			return true;
		}

		/// <summary>Reads a key in its own instrument's way, with names for the drums and guitar.</summary>
		public static bool TryParseKey(SongInstrument i, string token, out int key)
		{
			key = 0;
			if (i == SongInstrument.Drums)
			{
				// Codes are tried first, then names with spaces and hyphens removed. Only hyphens
				// are removed from the token, so "closedhihat" and "Closed-Hi-Hat" match while
				// "Closed Hi-Hat" does not.
				int d = Array.FindIndex(DrumCodes, c => c.Equals(token, StringComparison.OrdinalIgnoreCase));
				if (d < 0) d = Array.FindIndex(DrumNames, c => c.Replace(" ", "").Replace("-", "")
					.Equals(token.Replace("-", ""), StringComparison.OrdinalIgnoreCase));
				key = d;
				return d >= 0;
			}
			if (i == SongInstrument.Guitar)
			{
				key = Array.FindIndex(Chords, c => c.Equals(token, StringComparison.OrdinalIgnoreCase));
				return key >= 0;
			}
			int midi;
			if (!TryParseMidi(token, out midi)) return false;
			// For an out-of-range pitch this returns false, but key still holds the offset.
			key = midi - BaseMidi(i);
			return ValidKey(i, key);
		}

		/// <summary>
		/// Centres of six equal slots of 0 to 1, the same layout the drums get with ten slots.
		/// </summary>
		static readonly float[] ChordValues = { 0.08f, 0.25f, 0.42f, 0.58f, 0.75f, 0.92f };

		/// <summary>How high a key's note plays, from -1 to 1, for the game-side's notes.</summary>
		public static float Value(SongInstrument i, int key)
		{
			// The centre of the key's tenth: key 3 gives 0.35, which KeyOfValue truncates back to
			// 3.
			if (i == SongInstrument.Drums) return (Math.Max(0, Math.Min(9, key)) + 0.5f) / 10f;
			if (i == SongInstrument.Guitar) return ChordValues[Math.Max(0, Math.Min(5, key))];
			// One octave per unit, clamped: key 6 gives 0.5, key -12 gives -1.
			return Math.Max(-1f, Math.Min(1f, key / 12f));
		}

		/// <summary>The nearest key for a given value.</summary>
		public static int KeyOfValue(SongInstrument i, float value)
		{
			if (i == SongInstrument.Drums) return Math.Max(0, Math.Min(9, (int)(value * 10f)));
			if (i == SongInstrument.Guitar)
			{
				int best = 0;
				// The strict less-than keeps the lower chord on a tie.
				for (int k = 1; k < ChordValues.Length; k++)
					if (Math.Abs(ChordValues[k] - value) < Math.Abs(ChordValues[best] - value)) best = k;
				return best;
			}
			// Math.Round rounds halves to even, so 2.5 semitones becomes 2 and 1.5 also becomes 2.
			return Math.Max(MelodicLow, Math.Min(MelodicHigh, (int)Math.Round(value * 12f)));
		}

		/// <summary>The sound behind a drum, for playback and the composer's bits.</summary>
		public static int DrumSound(int key) { return DrumSounds[Math.Max(0, Math.Min(9, key))]; }

		/// <summary>Roughly how long a note rings, for releasing it in time.</summary>
		public static int SoundLengthMs(SongInstrument i, int key)
		{
			// The key only matters for drums; every other note of an instrument rings the same
			// length.
			switch (i)
			{
				case SongInstrument.Bell:   return 160;
				case SongInstrument.Axe:    return 900;
				case SongInstrument.Guitar: return 2600;
				case SongInstrument.Drums:  return DrumLengthMs[Math.Max(0, Math.Min(9, key))];
				default:                    return 450;
			}
		}

		/// <summary>Which drum a General MIDI drum note is, or -1 when it is not one.</summary>
		public static int GmDrumToKey(int note)
		{
			// Each drum pitch that MidiImport.Write emits maps back here to the same key, so
			// written drums read back unchanged.
			switch (note)
			{
				case 35: case 36: return 0;          // kicks
				case 41: case 43: return 5;          // toms
				case 45: case 47: return 1;
				case 48:          return 2;
				case 50:          return 3;
				case 37: case 38: case 39: case 40: return 4;   // rim, snare, clap, snare
				case 42: case 44: return 6;          // hi-hats
				case 46:          return 7;
				case 49: case 52: case 57: return 8; // crashes
				case 51: case 53: case 55: case 59: return 9; // rides and splash
				// Unlisted notes below 41 become the kick and those up to 53 the closed hi-hat.
				// Unlisted notes from 54 up give -1, which the importer drops.
				default:
					if (note < 41) return 0;
					if (note < 54) return 6;         // anything else in the drum range, closest thing we have
					return -1;                       // real melodic percussion, none here
			}
		}
	}
}
