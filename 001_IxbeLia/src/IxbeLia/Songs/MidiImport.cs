/*
 * Converts between Standard MIDI File bytes and the Song model in both directions. Read checks the
 * header, walks each MTrk chunk to collect note-ons, tempo changes, track names and a time
 * signature, then turns ticks into milliseconds through the tempo map. It groups notes by track
 * and channel into voices and fits each voice to an instrument through Arranger and SongFormat.
 * Write produces a format-1 file: a tempo track, then one track per voice, each built as a sorted
 * event list and delta-encoded with WriteVar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IxbeLia.Songs
{
	/// <summary>Reads a Standard MIDI File into a song, voice by voice.</summary>
	public static class MidiImport
	{
		/// <summary>
		/// One note-on from the file, with its absolute tick and the program active on its channel
		/// in its own track when it sounded.
		/// </summary>
		struct MidiNote
		{
			public long Tick;
			public int Channel, Pitch, Velocity, Program, Track;
		}

		/// <summary>Reads a .mid file. Each track and channel becomes its own voice.</summary>
		public static Song Read(byte[] data, string title, ConvertOptions options = null)
		{
			options = options ?? new ConvertOptions();
			// "MThd", the length, then format, track count and timing.
			int offset = 0;
			if (data.Length < 14 || Encoding.ASCII.GetString(data, 0, 4) != "MThd")
				throw new InvalidDataException("This is not a MIDI file.");
			int chunkLength = BigInt(data, 4);
			int trackCount = BigShort(data, 10);
			int division = BigShort(data, 12);
			// With the top bit clear, division is ticks per quarter note, which MsOf divides by.
			if ((division & 0x8000) != 0) throw new InvalidDataException("MIDI files timed in SMPTE frames are not supported.");
			// The header is skipped by its declared length, so a header longer than six bytes is
			// passed over.
			offset = 8 + chunkLength;

			var notes = new List<MidiNote>();
			var tempos = new List<(long tick, int microsPerBeat)>();
			var names = new Dictionary<int, string>();
			int beatsPerBar = 4;

			// The loop ends early when fewer than eight bytes remain for a chunk header.
			for (int t = 0; t < trackCount && offset + 8 <= data.Length; t++)
			{
				string name = Encoding.ASCII.GetString(data, offset, 4);
				int length = BigInt(data, offset + 4);
				int size = offset + 8;
				// A chunk whose length runs past the data is clamped to the data. Offset moves on
				// before the name check, so a non-MTrk chunk is skipped whole but still uses up
				// one of trackCount.
				int end = Math.Min(data.Length, size + length);
				offset = end;
				if (name != "MTrk") continue;

				int p = size;
				long tick = 0;
				// Kept across events for running status: a byte below 0x80 is data and reuses the
				// last status.
				int status = 0;
				// Reset for each track, so a program change in one track never labels notes in
				// another.
				var programs = new int[16];
				while (p < end)
				{
					tick += ReadVar(data, ref p);
					if (p >= end) break;
					int b = data[p];
					if (b >= 0x80) { status = b; p++; }

					if (status == 0xFF)
					{
						int type = data[p++];
						int len = (int)ReadVar(data, ref p);
						// Tempo is three big-endian bytes of microseconds per quarter note. Only
						// the first name in a track is kept, and only a time signature at tick 0
						// counts, its numerator clamped to 1..16.
						if (type == 0x51 && len >= 3)
							tempos.Add((tick, (data[p] << 16) | (data[p + 1] << 8) | data[p + 2]));
						else if (type == 0x03 && len > 0 && !names.ContainsKey(t))
							names[t] = Encoding.UTF8.GetString(data, p, Math.Min(len, end - p)).Trim();
						else if (type == 0x58 && len >= 2 && tick == 0)
							beatsPerBar = Math.Max(1, Math.Min(16, (int)data[p]));
						p += len;
						// End of track stops reading even if the chunk has bytes left.
						if (type == 0x2F) break;
						continue;
					}
					if (status == 0xF0 || status == 0xF7)
					{
						int len = (int)ReadVar(data, ref p);
						p += len;
						continue;
					}

					int command = status & 0xF0, channel = status & 0x0F;
					int d1 = p < end ? data[p++] : 0;
					// Program change and channel pressure carry one data byte; the other channel
					// messages carry two.
					int d2 = (command == 0xC0 || command == 0xD0) ? 0 : (p < end ? data[p++] : 0);
					// A note-on with velocity zero acts as a note-off and is dropped with the real
					// note-offs; only start times are kept.
					if (command == 0x90 && d2 > 0)
						notes.Add(new MidiNote { Tick = tick, Channel = channel, Pitch = d1, Velocity = d2, Program = programs[channel], Track = t });
					else if (command == 0xC0)
						programs[channel] = d1;
				}
			}
			if (notes.Count == 0) throw new InvalidDataException("This MIDI file has no notes.");

			tempos.Sort((x, y) => x.tick.CompareTo(y.tick));
			// Sums each tempo segment up to tick x. For example, at division 480 and 500000 µs per
			// beat, tick 960 gives 960 × 500 / 480 = 1000 ms.
			double MsOf(long x)
			{
				double ms = 0;
				for (int k = 0; k < tempos.Count; k++)
				{
					long from = tempos[k].tick, to = k + 1 < tempos.Count ? tempos[k + 1].tick : long.MaxValue;
					if (x <= from) break;
					long span = Math.Min(x, to) - from;
					ms += span * (tempos[k].microsPerBeat / 1000.0) / division;
				}
				return ms;
			}
			// Without a tempo at tick 0, 120 bpm (500000 µs) is assumed from the start. MsOf reads
			// this same list, so it sees the insert.
			if (tempos.Count == 0 || tempos[0].tick > 0) tempos.Insert(0, (0, 500000));
			// Only the first tempo becomes the song's bpm. Later changes reach the song only
			// through the millisecond positions MsOf gives each note.
			double bpm = 60000000.0 / tempos[0].microsPerBeat;

			var song = new Song
			{
				Title = string.IsNullOrWhiteSpace(title) ? "MIDI song" : title,
				Author = "",
				Bpm = Math.Round(bpm, 3),
				TicksPerBeat = 24,
				BeatsPerBar = beatsPerBar
			};
			double fine = song.TickMs;
			// With TrimSilence the earliest note lands at tick 0.
			double starts = options.TrimSilence ? MsOf(notes.Min(n => n.Tick)) : 0;

			// Channel 9, the General MIDI percussion channel, is placed after every melodic voice,
			// then voices are ordered by track.
			foreach (var group in notes.GroupBy(n => new { n.Track, n.Channel }).OrderBy(g => g.Key.Channel == 9 ? 1 : 0).ThenBy(g => g.Key.Track))
			{
				var list = group.ToList();
				bool drums = group.Key.Channel == 9;
				if (drums && !options.Drums) continue;
				SongInstrument who = drums ? SongInstrument.Drums
					: options.Pick(list.GroupBy(n => n.Program).OrderByDescending(g => g.Count()).First().Key);
				var voice = new SongTrack { Instrument = drums ? SongInstrument.Drums : who,
					Name = names.TryGetValue(group.Key.Track, out string nm) ? nm : "" };
				// Shift the whole voice so it fits the instrument.
				int shift = drums ? 0 : Arranger.BestShift(list.Select(n => n.Pitch), who);
				foreach (var n in list)
				{
					int key;
					if (drums)
					{
						key = Instruments.GmDrumToKey(n.Pitch);
						// Percussion with no kit drum is dropped.
						if (key < 0) continue;
					}
					else
					{
						key = SongFormat.Fold(n.Pitch + shift - Instruments.BaseMidi(who));
					}
					// Milliseconds are rounded to the nearest song tick, and anything before the
					// trimmed start is clamped to 0.
					int tick = (int)Math.Round((MsOf(n.Tick) - starts) / fine);
					voice.Notes.Add(new SongNote(Math.Max(0, tick), key, Arranger.Velocity(n.Velocity / 127f)));
				}
				voice.Sort();
				if (voice.Notes.Count > 0) song.Tracks.Add(voice);
			}

			// Reached when every voice was drums with drums turned off, or lost all its notes.
			if (song.Tracks.Count == 0) throw new InvalidDataException("Nothing in this MIDI file could be played.");
			Arranger.Finish(song);
			return song;
		}

		static int BigInt(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }
		static int BigShort(byte[] d, int i) { return (d[i] << 8) | d[i + 1]; }
		/// <summary>
		/// Reads up to four 7-bit groups, most significant first, stopping at a byte with its high
		/// bit clear; 0x81 0x00 gives 128.
		/// </summary>
		static long ReadVar(byte[] d, ref int p)
		{
			long v = 0;
			for (int k = 0; k < 4 && p < d.Length; k++)
			{
				byte b = d[p++];
				v = (v << 7) | (uint)(b & 0x7F);
				if ((b & 0x80) == 0) break;
			}
			return v;
		}

		// ---------- writing

		/// <summary>Turns a song back into a format-1 MIDI file, a tempo track and then one track per voice.</summary>
		public static byte[] Write(Song song)
		{
			// Instruments map to General MIDI programs.
			// Percussion sits on channel 10 where it belongs.
			using (var ms = new MemoryStream())
			using (var w = new BinaryWriter(ms))
			{
				void Big32(int v) { w.Write((byte)(v >> 24)); w.Write((byte)(v >> 16)); w.Write((byte)(v >> 8)); w.Write((byte)v); }
				void Big16(int v) { w.Write((byte)(v >> 8)); w.Write((byte)v); }

				w.Write(Encoding.ASCII.GetBytes("MThd"));
				Big32(6);
				Big16(1);                          // format 1: a tempo track, then the music
				Big16(song.Tracks.Count + 1);
				Big16(480);

				var tracks = new List<byte[]>();
				using (var tempo = new MemoryStream())
				{
					int micros = (int)Math.Round(60000000.0 / Math.Max(1, song.Bpm));
					WriteVar(tempo, 0);
					tempo.Write(new byte[] { 0xFF, 0x51, 0x03, (byte)(micros >> 16), (byte)(micros >> 8), (byte)micros }, 0, 6);
					var name = Encoding.UTF8.GetBytes(song.Title ?? "");
					WriteVar(tempo, 0); tempo.WriteByte(0xFF); tempo.WriteByte(0x03); WriteVar(tempo, name.Length); tempo.Write(name, 0, name.Length);
					WriteVar(tempo, 0); tempo.Write(new byte[] { 0xFF, 0x2F, 0x00 }, 0, 3);
					tracks.Add(tempo.ToArray());
				}

				// Melodic voices take channels 0..8 then 10..15 in turn, skipping 9 and wrapping
				// after 15; drums always use 9.
				int channel = 0;
				foreach (var voice in song.Tracks)
				{
					int c = voice.Instrument == SongInstrument.Drums ? 9 : channel;
					if (voice.Instrument != SongInstrument.Drums) { channel = (channel + 1) % 16; if (channel == 9) channel = 10; }
					int program;
					switch (voice.Instrument)
					{
						case SongInstrument.Bell:   program = 14; break;  // tubular bells
						case SongInstrument.Axe:    program = 30; break;  // distortion
						case SongInstrument.Guitar: program = 25; break;  // acoustic guitar (steel)
						default:                    program = 46; break;  // orchestral harp
					}
					var events = new List<(long tick, byte[] data)>();
					events.Add((0, new byte[] { (byte)(0xC0 | c), (byte)program }));
					// Song ticks to file ticks at 480 per beat; 24 song ticks per beat gives 20
					// each.
					double perTick = 480.0 / Math.Max(1, song.TicksPerBeat);
					foreach (var n in voice.Notes)
					{
						var pitches = new List<int>();
						if (voice.Instrument == SongInstrument.Drums)
							pitches.Add(new[] { 36, 45, 48, 50, 38, 41, 42, 46, 49, 55 }[Math.Max(0, Math.Min(9, n.Key))]);
						else if (voice.Instrument == SongInstrument.Guitar)
							pitches.AddRange(new[] { new[] { 55, 59, 62 }, new[] { 57, 60, 64 }, new[] { 59, 62, 66 },
								new[] { 60, 64, 67 }, new[] { 62, 66, 69 }, new[] { 64, 67, 71 } }[Math.Max(0, Math.Min(5, n.Key))]);
						else
							pitches.Add(Instruments.BaseMidi(voice.Instrument) + n.Key);
						long on = (long)Math.Round(n.Tick * perTick);
						// The same length the game plays it.
						long off = on + Math.Max(1, (long)Math.Round(Instruments.SoundLengthMs(voice.Instrument, n.Key) / song.TickMs * perTick));
						// Velocity on a 0..100 scale maps to 1..127; 100 gives 127 and 50 gives
						// 63.
						byte vel = (byte)Math.Max(1, Math.Min(127, n.Velocity * 127 / 100));
						foreach (int pitch in pitches)
						{
							events.Add((on, new byte[] { (byte)(0x90 | c), (byte)pitch, vel }));
							events.Add((off, new byte[] { (byte)(0x80 | c), (byte)pitch, 0 }));
						}
					}
					// At the same tick, switch notes off before any new ones on.
					events = events.OrderBy(e => e.tick).ThenBy(e => (e.data[0] & 0xF0) == 0x80 ? 0 : 1).ToList();

					using (var part = new MemoryStream())
					{
						var name = Encoding.UTF8.GetBytes(voice.Title);
						WriteVar(part, 0); part.WriteByte(0xFF); part.WriteByte(0x03); WriteVar(part, name.Length); part.Write(name, 0, name.Length);
						long last = 0;
						foreach (var e in events)
						{
							// Absolute ticks become deltas; the sorted list keeps every delta at
							// zero or above.
							WriteVar(part, e.tick - last);
							part.Write(e.data, 0, e.data.Length);
							last = e.tick;
						}
						WriteVar(part, 0); part.Write(new byte[] { 0xFF, 0x2F, 0x00 }, 0, 3);
						tracks.Add(part.ToArray());
					}
				}

				foreach (var part in tracks)
				{
					w.Write(Encoding.ASCII.GetBytes("MTrk"));
					// Each chunk is prefixed with its byte length, known only after the track is
					// built in its own stream.
					Big32(part.Length);
					w.Write(part);
				}
				w.Flush();
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Writes 7-bit groups most significant first, setting the high bit on all but the last;
		/// 200 becomes 0x81 0x48. A negative value is written as 0.
		/// </summary>
		static void WriteVar(Stream s, long value)
		{
			value = Math.Max(0, value);
			var bytes = new Stack<byte>();
			bytes.Push((byte)(value & 0x7F));
			value >>= 7;
			while (value > 0)
			{
				bytes.Push((byte)((value & 0x7F) | 0x80));
				value >>= 7;
			}
			while (bytes.Count > 0) s.WriteByte(bytes.Pop());
		}
	}
}
