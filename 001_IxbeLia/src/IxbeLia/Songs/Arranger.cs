/*
 * Turns detected notes and drum hits into a Song. FromHeard trims leading silence, maps onset
 * seconds to ticks and amplitudes to velocities, and can reduce the notes to one melody line with
 * Skyline. It shifts every note by the octave BestShift picks for the harp and splits notes
 * between harp and bell tracks. LimitPolyphony then caps the notes per tick, and Finish sorts
 * every track and gives them all one end, rounded up to a whole bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Songs
{
    public static class Arranger
    {
        // Which octave of the song best matches the instrument's playable pitch range.
        public static int BestShift(IEnumerable<int> pitches, SongInstrument instrument)
        {
            List<int> list=pitches.ToList();
            if(list.Count==0 || !Instruments.Melodic(instrument)) return 0;
            int lo=Instruments.BaseMidi(instrument)-12, hi=Instruments.BaseMidi(instrument)+12;
            int bestShift=0, bestScore=-1;
            // Tries nine octave offsets in the order 0, -1, +1, -2, +2 ... -4, +4 (i=3 gives
            // -(4)/2=-2), scoring pitches within one octave of the base note. Only a strictly
            // higher score replaces the best, so on ties smaller moves win, and downward beats
            // upward.
            for(int i=0;i<=8;i++) {
                int shift=i%2==0 ? i/2 : -(i+1)/2; // 0, -12, 12, -24, 24...
                int score=list.Count(p=>p+shift*12>=lo && p+shift*12<=hi);
                if(score>bestScore) { bestScore=score; bestShift=shift; }
            }
            return bestShift*12;
        }

        public static int Velocity(float amount)
        {
            amount=Math.Max(0f, Math.Min(1f, amount));
            // Clamps to 0..1, lifts quiet values with a 0.7 power curve, then clamps to 8..100:
            // 0.5 gives 100*0.5^0.7≈61.6, so 62, and 0 still gives 8.
            return Math.Max(8, Math.Min(100, (int)Math.Round(100*Math.Pow(amount, 0.7))));
        }

        public static void Finish(Song song)
        {
            int max=0;
            foreach(SongTrack t in song.Tracks) { t.Sort(); max=Math.Max(max, t.Length); }
            int bar=song.TicksPerBar;
            // Leaves at least one beat after the last note and rounds up to whole bars: with a
            // 96-tick bar and 24-tick beat, a longest track of 100 ticks gives ceil(124/96)=2
            // bars, so 192.
            int end=(int)Math.Ceiling((max+song.TicksPerBeat)/(double)bar)*bar;
            foreach(SongTrack t in song.Tracks) t.End=end;
        }

        public static Song FromHeard(List<HeardNote> heard, List<(double Start, int Item, float Amplitude)> drums, ConvertOptions options)
        {
            Song song=new Song(); song.Title=string.IsNullOrWhiteSpace(options.Title)?"Converted song":options.Title.Trim(); song.Author=options.Author??"";
            song.Bpm=120; song.TicksPerBeat=24; song.BeatsPerBar=4;
            double tickMs=song.TickMs;
            double lead=0;
            if(options.TrimSilence) {
                double first=double.MaxValue;
                if(heard.Count>0) first=heard.Min(n=>n.Start);
                if(drums!=null && drums.Count>0) first=Math.Min(first, drums.Min(d=>d.Start));
                if(first!=double.MaxValue) lead=Math.Max(0, first-0.05);
            }
            // The 95th and 8th percentiles keep a few outliers from stretching the velocity scale.
            // Each call gets its own list because Percentile sorts in place.
            float loud=heard.Count==0 ? 1f : Percentile(heard.Select(n=>n.Amplitude).ToList(), 0.95f);
            float quiet=heard.Count==0 ? 0f : Percentile(heard.Select(n=>n.Amplitude).ToList(), 0.08f);
            int Tick(double seconds) => Math.Max(0, (int)Math.Round((seconds-lead)*1000/tickMs));
            // Maps quiet..loud to 0..1, clamps, then rescales to 0.25..1, so the softest note
            // still gets Velocity(0.25)=38. The 0.0001 floor avoids dividing by zero when all
            // amplitudes match.
            int Vel(float a) => Velocity(0.25f+0.75f*Math.Max(0, Math.Min(1f,(a-quiet)/Math.Max(0.0001f, loud-quiet))));

            List<HeardNote> notes=heard;
            if(options.Style==ConvertStyle.Melody) {
                notes=Skyline(heard);
            }

            SongTrack harp=new SongTrack { Name=options.Style==ConvertStyle.Melody ? "Melody" : "Harp", Instrument=SongInstrument.Harp };
            SongTrack bells=new SongTrack { Name="Highs", Instrument=SongInstrument.Bell };
            int shift=BestShift(notes.Select(n=>n.Pitch), SongInstrument.Harp);
            // In Bright style, shifted pitches more than an octave above the harp's base go to the
            // bell track, keyed from the bell's base note.
            int bellCeiling=Instruments.BaseMidi(SongInstrument.Harp)+12;
            foreach(HeardNote n in notes) {
                int midi=n.Pitch+shift;
                int tick=Tick(n.Start);
                int vel=Vel(n.Amplitude);
                if(options.Style==ConvertStyle.Bright && midi>bellCeiling) bells.Notes.Add(new SongNote(tick, SongFormat.Fold(midi-Instruments.BaseMidi(SongInstrument.Bell)), vel));
                else harp.Notes.Add(new SongNote(tick, SongFormat.Fold(midi-Instruments.BaseMidi(SongInstrument.Harp)), vel));
            }
            LimitPolyphony(harp, 6);
            if(harp.Notes.Count>0) song.Tracks.Add(harp);
            if(bells.Notes.Count>0) {
                LimitPolyphony(bells, 1);
                song.Tracks.Add(bells);
            }
            if(options.Drums && drums!=null && drums.Count>0) {
                SongTrack drum=new SongTrack { Name="Drums", Instrument=SongInstrument.Drums, Volume=0.8f };
                // Drum velocity starts at 0.35 and rises with amplitude, capped at 1, so a silent
                // hit still gets Velocity(0.35)=48.
                foreach((double Start, int Item, float Amplitude) d in drums) drum.Notes.Add(new SongNote(Tick(d.Start), d.Item, Velocity(Math.Min(1f,0.35f+d.Amplitude*0.65f))));
                if(drum.Notes.Count>0) song.Tracks.Add(drum);
            }
            Finish(song);
            return song;
        }

        static void LimitPolyphony(SongTrack track, int max)
        {
            track.Sort();
            List<SongNote> kept=new List<SongNote>(track.Notes.Count);
            for(int i=0;i<track.Notes.Count;) {
                int j=i;
                int tick=track.Notes[i].Tick;
                while(j<track.Notes.Count && track.Notes[j].Tick==tick) j++;
                int count=j-i;
                if(count<=max) { for(int k=i;k<j;k++) kept.Add(track.Notes[k]); }
                else {
                    // Keep the top note, then the loudest of the rest.
                    List<SongNote> group=track.Notes.GetRange(i, count);
                    // An over-full chord always keeps its highest Key, fills the rest with the
                    // max-1 loudest others, and stores them in ascending Key order. With max 1
                    // only the top note remains.
                    SongNote top=group.OrderByDescending(n=>n.Key).First();
                    List<SongNote> pick=new List<SongNote>();
                    pick.Add(top);
                    pick.AddRange(group.Where(n=>!n.Equals(top)).OrderByDescending(n=>n.Velocity).Take(max-1));
                    kept.AddRange(pick.OrderBy(n=>n.Key));
                }
                i=j;
            }
            track.Notes.Clear(); track.Notes.AddRange(kept);
        }

        static List<HeardNote> Skyline(List<HeardNote> notes)
        {
            // In each moment keep the highest note; drop quick repeats and strongly
            // overlapped low notes so the song reads as a melody.
            List<HeardNote> kept=new List<HeardNote>();
            // Sorting by start, then falling pitch, puts a chord's highest note first, so the 60
            // ms rule drops its lower partners. Each note is compared only with the last kept
            // note.
            foreach(HeardNote note in notes.OrderBy(n=>n.Start).ThenByDescending(n=>n.Pitch)) {
                if(kept.Count>0) {
                    HeardNote prev=kept[kept.Count-1];
                    if(note.Start-prev.Start<0.06) continue;
                    if(note.Start<prev.End && note.Pitch<prev.Pitch-2) continue;
                }
                kept.Add(note);
            }
            return kept;
        }

        static float Percentile(List<float> values, float p)
        {
            if(values.Count==0) return 0;
            values.Sort();
            // Nearest-rank index: 20 values at p=0.95 give round(18.05)=18.
            int i=(int)Math.Round((values.Count-1)*p);
            return values[Math.Max(0,Math.Min(values.Count-1,i))];
        }
    }
}
