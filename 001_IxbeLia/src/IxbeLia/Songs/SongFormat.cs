/*
 * Converts between JSON and `Song` objects. `Read` walks any mix of arrays, packs and single
 * songs. Each song object is read in one of two layouts: the current one with `bpm`, or an older
 * one timed by `unitMs`. Each track's notes are a line of whitespace-separated tokens of the form
 * "keys:length@velocity", with "R" for a pause and "+" joining chord keys; `ParseTokens` reads
 * these and `Place` puts them on ticks. Writing always uses the current layout, and `Tokens`
 * rebuilds the token line from a track's sorted notes. `HubSongsOptions` holds the conversion
 * options that the song screens share.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Songs
{
    public static class HubSongsOptions
    {
        /// <summary>
        /// Shared, mutable options: link conversion from the clipboard uses this object, and the
        /// audio panel starts from its `Copy()`.
        /// </summary>
        public static ConvertOptions Current = new ConvertOptions();
    }

    /// <summary>
    /// Reads and writes songs: ".isasong" (UTF-8 JSON) with a "title" and a "tracks" array,
    /// or a pack with a "songs" array.
    /// </summary>
    public static class SongFormat
    {
        /// <summary>
        /// These tags are written as "format", but reading never checks them; it goes only by the
        /// "songs" and "tracks" keys.
        /// </summary>
        public const string SongTag = "ixbelia-song";
        public const string PackTag = "ixbelia-songs";
        public const string Extension = ".isasong";

        /// <summary>
        /// Empty or whitespace text gives an empty list. Text that isn't JSON throws from
        /// `JToken.Parse`.
        /// </summary>
        public static List<Song> Read(string text)
        {
            var songs = new List<Song>();
            if (string.IsNullOrWhiteSpace(text)) return songs;
            Collect(JToken.Parse(text), songs);
            return songs;
        }

        public static bool LooksLikeSongs(string text)
        {
            try { return Read(text).Count > 0; }
            catch { return false; }
        }

        /// <summary>
        /// Recurses through arrays and "songs" arrays, so packs nested inside arrays or other packs
        /// are flattened into one list. Objects without a "tracks" array, and songs that end up
        /// with no tracks, are ignored.
        /// </summary>
        private static void Collect(JToken token, List<Song> songs)
        {
            if (token is JArray array)
            {
                foreach (var item in array) Collect(item, songs);
                return;
            }
            if (!(token is JObject obj)) return;

            if (obj["songs"] is JArray many) { Collect(many, songs); return; }

            if (obj["tracks"] is JArray)
            {
                // The older layout is chosen only when "unitMs" is present and "bpm" is missing.
                // Files written by `Json` always carry "bpm", so they read back through
                // `ReadSong`.
                var song = obj["unitMs"] != null && obj["bpm"] == null ? ReadLegacy(obj) : ReadSong(obj);
                if (song != null && song.Tracks.Count > 0) songs.Add(song);
            }
        }

        /// <summary>
        /// A song in the current form: lengths count ticks, and melodic keys count from the
        /// instrument's base note. A missing or unknown instrument plays on the harp.
        /// </summary>
        private static Song ReadSong(JObject obj)
        {
            // Defaults are 120 BPM, 4 ticks per beat and 4 beats per bar. Ticks per beat and beats
            // per bar are raised to at least 1; BPM is taken as given.
            var song = new Song
            {
                Title = Str(obj, "title", "Untitled"),
                Author = Str(obj, "author", ""),
                Description = Str(obj, "description", ""),
                Bpm = (double?)obj["bpm"] ?? 120,
                TicksPerBeat = Math.Max(1, (int?)obj["ticksPerBeat"] ?? 4),
                BeatsPerBar = Math.Max(1, (int?)obj["beatsPerBar"] ?? 4),
            };
            foreach (var t in obj["tracks"].OfType<JObject>())
            {
                var instrument = Instruments.FromCode(Str(t, "instrument", "")) ?? SongInstrument.Harp;
                var track = NewTrack(t, instrument);
                Place(track, ParseTokens(Str(t, "notes", ""), instrument, false), 1);
                song.Tracks.Add(track);
            }
            return song;
        }

        /// <summary>
        /// The older form: every length counts units of "unitMs" milliseconds, and melodic keys
        /// count from MIDI 60. A unit becomes a beat of four ticks, so half units still land on a
        /// tick, and the tempo keeps the unit's length.
        /// </summary>
        private static Song ReadLegacy(JObject obj)
        {
            const int TicksPerUnit = 4;
            // Without "unitMs" a unit is 500 ms, and a value below 1 ms is raised to 1. With 500
            // ms, 60000 / 500 gives 120 BPM, so one unit lasts one beat.
            double unitMs = Math.Max(1, (double?)obj["unitMs"] ?? 500);
            var song = new Song
            {
                Title = Str(obj, "title", "Untitled"),
                Author = Str(obj, "author", ""),
                Description = Str(obj, "description", ""),
                Bpm = 60000.0 / unitMs,
                TicksPerBeat = TicksPerUnit,
                BeatsPerBar = Math.Max(1, (int?)obj["beatsPerBar"] ?? 4),
            };
            foreach (var t in obj["tracks"].OfType<JObject>())
            {
                var instrument = Instruments.FromCode(Str(t, "instrument", "")) ?? SongInstrument.Harp;
                var track = NewTrack(t, instrument);
                // Each unit becomes 4 ticks, so a length of 1.5 becomes 6 ticks and 0.5 becomes 2.
                Place(track, ParseTokens(Str(t, "notes", ""), instrument, true), TicksPerUnit);
                song.Tracks.Add(track);
            }
            return song;
        }

        /// <summary>
        /// Volume is clamped to 0..1 and pan to −1..1. Missing loop and mute flags default to off.
        /// </summary>
        private static SongTrack NewTrack(JObject t, SongInstrument instrument)
        {
            return new SongTrack()
            {
                Name = Str(t, "name", ""),
                Instrument = instrument,
                Volume = Clamp01((float?)t["volume"] ?? 1f),
                Pan = Math.Max(-1, Math.Min(1, (float?)t["pan"] ?? 0f)),
                Loop = (bool?)t["loop"] ?? false,
                Muted = (bool?)t["muted"] ?? false,
            };
        }

        /// <summary>Fills a track from the notes and the pauses between them (in serial notation).</summary>
        private static void Place(SongTrack track, List<Raw> raw, int multiplier)
        {
            // Every key of a token starts at the current tick, so the keys of a chord share a
            // tick. Time then advances by the rounded length × multiplier, and a pause only
            // advances. With multiplier 1, "a:2 R:1 b+c:3" puts a at 0 and b and c at 3, and sets
            // `End` to 6. A token whose keys all failed to parse still advances the time.
            int tick = 0;
            foreach (var r in raw)
            {
                if (r.Keys != null)
                    foreach (var key in r.Keys) track.Notes.Add(new SongNote(tick, key, r.Velocity));
                tick += (int)Math.Round(r.Units * multiplier);
            }
            track.End = tick;
            track.Sort();
        }

        // --- tokens ---

        private struct Raw { public int[] Keys; public double Units; public int Velocity; }  // keys null = a pause

        private static List<Raw> ParseTokens(string data, SongInstrument instrument, bool legacy)
        {
            var result = new List<Raw>();
            foreach (string piece in (data ?? "").Split(new[] { ' ', '\n', '\r', '\t' },
                StringSplitOptions.RemoveEmptyEntries))
            {
                // "|" tokens mark bars only and carry no time. A token with no colon, or with
                // nothing before it, is dropped.
                if (piece == "|") continue;
                int colon = piece.LastIndexOf(':');
                if (colon <= 0) continue;
                string keys = piece.Substring(0, colon);
                string rest = piece.Substring(colon + 1);

                int velocity = 100;
                int at = rest.IndexOf('@');
                // A velocity that fails to parse keeps the default of 100. Any value is then
                // clamped to 1..100, so "@150" gives 100 and "@0" gives 1.
                if (at >= 0)
                {
                    if (double.TryParse(rest.Substring(at + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                        velocity = (int)Math.Round(v);
                    rest = rest.Substring(0, at);
                }
                // A token with a bad or negative length is dropped completely and doesn't advance
                // the time.
                if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double length) || length < 0) continue;

                var raw = new Raw { Units = length, Velocity = Math.Max(1, Math.Min(100, velocity)) };
                // "R" in any case is a pause, and its `Keys` stays null. Other tokens keep only
                // the keys that parse, which may leave an empty array.
                if (!keys.Equals("R", StringComparison.OrdinalIgnoreCase))
                {
                    var list = new List<int>();
                    foreach (string part in keys.Split('+'))
                        if (ParseKey(instrument, part, legacy, out int key)) list.Add(key);
                    raw.Keys = list.ToArray();
                }
                result.Add(raw);
            }
            return result;
        }

        private static bool ParseKey(SongInstrument instrument, string token, bool legacy, out int key)
        {
            key = 0;
            // Non-melodic instruments parse keys in their own way. Melodic keys are read as MIDI
            // numbers and offset from 60 in the older layout, or from the instrument's base note
            // otherwise, then folded.
            if (!Instruments.Melodic(instrument)) return Instruments.TryParseKey(instrument, token, out key);
            if (!Instruments.TryParseMidi(token, out int midi)) return false;
            key = legacy ? midi - 60 : midi - Instruments.BaseMidi(instrument);
            key = Fold(key);
            return true;
        }

        /// <summary>
        /// Moves a key by whole octaves into −12..12, keeping its pitch class. For example, 27
        /// becomes 15 and then 3, and −30 becomes −18 and then −6, while ±12 is left as is.
        /// </summary>
        public static int Fold(int key)
        {
            while (key > 12) key -= 12;
            while (key < -12) key += 12;
            return key;
        }

        // --- writing ---

        public static string Write(Song song, bool indented = true)
        {
            return Json(song).ToString(indented ? Formatting.Indented : Formatting.None);
        }

        /// <summary>Writes several songs in one file (as a pack, like ".json").</summary>
        public static string WritePack(IEnumerable<Song> songs)
        {
            // Every song in a pack gets the same per-song object that `Json` writes, inside an
            // outer object tagged as a pack.
            var array = new JArray(songs.Select(Json));
            return new JObject { ["format"] = PackTag, ["version"] = 1, ["songs"] = array }.ToString(Formatting.Indented);
        }

        public static JObject Json(Song song)
        {
            var root = new JObject
            {
                ["format"] = SongTag,
                ["version"] = 1,
                ["title"] = song.Title ?? "",
            };
            // Author and description are left out when they are empty. Reading restores them as
            // "".
            if (!string.IsNullOrEmpty(song.Author)) root["author"] = song.Author;
            if (!string.IsNullOrEmpty(song.Description)) root["description"] = song.Description;
            root["bpm"] = Math.Round(song.Bpm, 4);
            root["ticksPerBeat"] = song.TicksPerBeat;
            root["beatsPerBar"] = song.BeatsPerBar;

            var tracks = new JArray();
            foreach (var track in song.Tracks)
            {
                var t = new JObject();
                if (!string.IsNullOrWhiteSpace(track.Name)) t["name"] = track.Name;
                t["instrument"] = Instruments.Code(track.Instrument);
                t["volume"] = Math.Round(track.Volume, 3);
                // A pan within 0.001 of centre is left out, and reading it back gives 0.
                if (Math.Abs(track.Pan) > 0.001f) t["pan"] = Math.Round(track.Pan, 3);
                if (track.Loop) t["loop"] = true;
                if (track.Muted) t["muted"] = true;
                t["notes"] = Tokens(track);
                tracks.Add(t);
            }
            root["tracks"] = tracks;
            return root;
        }

        /// <summary>Turns a track's notes into serial notation (notes, chords and pauses). Every tick lines up.</summary>
        public static string Tokens(SongTrack track)
        {
            var sb = new StringBuilder();
            int cursor = 0;
            var notes = track.Notes;

            int i = 0;
            while (i < notes.Count)
            {
                int tick = notes[i].Tick;
                if (tick > cursor)
                {
                    Append(sb, "R:" + (tick - cursor));
                    cursor = tick;
                }

                int end = i;
                while (end < notes.Count && notes[end].Tick == tick) end++;

                int start = i;
                while (start < end)
                {
                    int velocity = notes[start].Velocity;
                    int group = start;
                    var keys = new List<string>();
                    while (group < end && notes[group].Velocity == velocity)
                    {
                        keys.Add(Instruments.Token(track.Instrument, notes[group].Key));
                        group++;
                    }

                    int length = 0;
                    if (group >= end)
                    {
                        // After the last note, the length runs to `End`, or to one tick if `End`
                        // is not past this tick. In that case the track written back ends one tick
                        // after its last note.
                        int nextTick = end < notes.Count ? notes[end].Tick : Math.Max(track.End, tick + 1);
                        length = Math.Max(0, nextTick - tick);
                    }
                    string token = string.Join("+", keys) + ":" + length + (velocity >= 100 ? "" : "@" + velocity);
                    Append(sb, token);
                    cursor += length;
                    start = group;
                }
                i = end;
            }

            // A trailing pause keeps the silence at the end. A track with no notes becomes just
            // "R:End", or an empty string when `End` is 0.
            if (track.End > cursor) Append(sb, "R:" + (track.End - cursor));
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, string token)
        {
            // Puts a single space between tokens, which `ParseTokens` splits on.
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(token);
        }

        // --- json helpers ---

        private static string Str(JObject o, string name, string fallback)
        {
            var v = o[name];
            // A missing value or a JSON null gives the fallback. Any other value, including a
            // number, is taken as its text.
            return v != null && v.Type != JTokenType.Null ? v.ToString() : fallback;
        }

        private static float Clamp01(float v) { return Math.Max(0, Math.Min(1, v)); }
    }
}
