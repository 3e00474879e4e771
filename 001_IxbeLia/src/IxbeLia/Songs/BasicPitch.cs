/*
 * Turns mono audio at 22050 Hz into a list of notes in two stages. Predict pads the audio and cuts
 * it into overlapping windows. It runs those windows through an ONNX session in batches of up to
 * four and stitches the middle frames of each window into frame and onset grids of 88 pitches per
 * frame. Notes limits both grids to the settings' pitch range, strengthens onsets where frame
 * energy rises, and traces notes from onset peaks. It then passes the energy that is left to
 * Melodia. Traced frames are zeroed in a shared remaining grid, so later traces treat those frames
 * as silence.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxbeLia.Songs
{
    /// Polyphonic note transcription with the Basic Pitch network.
    ///
    /// Stage 1 is a pure network pass: the sound is cut into windows of 43844
    /// samples overlapping by 30 frames, run through the network in batches,
    /// and the central portions are joined back into one continuous time line.
    ///
    /// Stage 2 turns the frame and onset grids into notes: onset peaks above the
    /// confidence level are followed forward until their energy leaves, then the
    /// strongest remaining energy is followed both ways in time. The result is
    /// sorted by start time.
    public static class BasicPitch
    {
        const int Hop = 256;
        const int WindowSamples = 43844;
        const int WindowFrames = 172;
        const int OverlapFrames = 30;
        /// <summary>
        /// Thirty frames of 256 samples make 7680 samples of overlap, so windows start 43844 - 7680
        /// = 36164 samples apart.
        /// </summary>
        const int OverlapSamples = OverlapFrames * Hop;
        const int HopSamples = WindowSamples - OverlapSamples; // 36 164
        const int Bins = 88;
        const int MidiOffset = 21;
        /// <summary>
        /// This many consecutive frames below the frame threshold end a trace; shorter dips are
        /// bridged.
        /// </summary>
        const int EnergyTolerance = 11;
        const int Batch = 4;

        /// Frames per second of the network's time grid; note lengths derive
        /// from it.
        const double FramesPerSecond = 86.1328125;

        /// Mono sample rate the network expects.
        public const int SampleRate = 22050;

        /// <summary>
        /// Filled on the first read of Model and returned unchanged after that.
        /// </summary>
        static byte[] _model;

        public static byte[] Model {
            get {
                if (_model == null) {
                    using (Stream stream = typeof(BasicPitch).Assembly
                        .GetManifestResourceStream("IxbeLia.Assets.BasicPitch.onnx")) {
                        // A build without the embedded resource throws here instead of returning
                        // null bytes.
                        if (stream == null)
                            throw new FileNotFoundException(
                                "The note model is missing from this build.");
                        using (MemoryStream bytes = new MemoryStream()) {
                            stream.CopyTo(bytes);
                            _model = bytes.ToArray();
                        }
                    }
                }
                return _model;
            }
        }

        public sealed class Settings
        {
            /// <summary>
            /// Detail 0 requires stronger activations and longer notes, and 2 accepts weaker and
            /// shorter ones; any other value keeps the field defaults.
            /// </summary>
            public static Settings ForDetail(int detail) {
                switch (detail) {
                    case 0: return new Settings {
                        Onset = 0.6f, Frame = 0.35f, MinNoteMs = 120
                    };
                    case 2: return new Settings {
                        Onset = 0.4f, Frame = 0.25f, MinNoteMs = 58
                    };
                    default: return new Settings();
                }
            }

            public float Onset = 0.5f;
            public float Frame = 0.3f;
            public double MinNoteMs = 80;
            /// <summary>
            /// With these defaults Bin maps 40 Hz to bin 6 and 2200 Hz to bin 76, so Notes keeps
            /// bins 6 to 75.
            /// </summary>
            public double MinHz = 40;
            public double MaxHz = 2200;
        }

        public static List<HeardNote> Transcribe(float[] audio, Settings settings,
            Action<float> progress, Func<bool> cancel) {
            Predict(audio, progress, cancel, out float[] frameAct, out float[] onsetAct,
                out int frames);
            return Notes(frameAct, onsetAct, frames, settings);
        }

        /// Stage 1 alone: the network's frame and onset grids.
        public static void Predict(float[] audio, Action<float> progress,
            Func<bool> cancel, out float[] notes, out float[] onsets, out int frames) {
            int sampleCount = audio.Length;
            // FramesHead is 3840 zero samples, exactly the 15 frames trimmed from each window's
            // start, so the first audio frame lands on the first kept frame.
            float[] padded = new float[FramesHead + sampleCount];
            Array.Copy(audio, 0, padded, FramesHead, sampleCount);

            List<int> starts = new List<int>();
            // The last window may run past the padded end; its missing samples stay zero in the
            // batch buffer.
            for (int start = 0; start < padded.Length; start += HopSamples)
                starts.Add(start);

            int perWindow = WindowFrames - OverlapFrames;   // 142
            int assembled = starts.Count * perWindow;
            // Length follows the unpadded audio: 22050 samples give floor(22050 * 86 / 22050) = 86
            // frames, capped at 142 kept frames per window.
            frames = (int)Math.Floor(sampleCount * (86.0 / SampleRate));
            frames = Math.Min(frames, assembled);

            notes = new float[Math.Max(0, frames) * Bins];
            onsets = new float[Math.Max(0, frames) * Bins];

            // Uses one to four threads, leaving one core free when there are several.
            int threads = Math.Max(1, Math.Min(Batch, Environment.ProcessorCount - 1));
            using (OnnxRuntime.Session session = new OnnxRuntime.Session(Model, threads)) {
                for (int b = 0; b < starts.Count; b += Batch) {
                    // Cancellation is checked before each batch, so a cancelled run stops after at
                    // most one more batch.
                    if (cancel != null && cancel()) throw new OperationCanceledException();

                    int count = Math.Min(Batch, starts.Count - b);
                    float[] windows = new float[count * WindowSamples];
                    for (int i = 0; i < count; i++) {
                        int from = starts[b + i];
                        int available = Math.Min(WindowSamples, padded.Length - from);
                        if (available > 0)
                            Array.Copy(padded, from, windows, i * WindowSamples, available);
                    }

                    long[][] shapes;
                    float[][] outputs = session.Run("serving_default_input_2:0", windows,
                        new long[] { count, WindowSamples, 1 },
                        new[] { "StatefulPartitionedCall:1", "StatefulPartitionedCall:2" }, out shapes);
                    // The frames per window are read from the returned shape, not taken from
                    // WindowFrames.
                    int windowFrames = (int)shapes[0][1];

                    for (int i = 0; i < count; i++) {
                        // Dropping 15 frames at each edge keeps 142 of 172 frames, matching the
                        // hop, so window w's first kept frame lands at w * 142.
                        for (int frame = 15; frame < windowFrames - 15; frame++) {
                            int target = (b + i) * perWindow + (frame - 15);
                            // Frames past the audio length, which come from padding and the zero
                            // tail, are discarded.
                            if (target >= frames) break;

                            for (int pitch = 0; pitch < Bins; pitch++) {
                                // Output 0 fills the frame grid and output 1 the onset grid, both
                                // time-major with 88 pitches per frame.
                                notes[target * Bins + pitch] = outputs[0][
                                    (i * windowFrames + frame) * Bins + pitch];
                                onsets[target * Bins + pitch] = outputs[1][
                                    (i * windowFrames + frame) * Bins + pitch];
                            }
                        }
                    }
                    // Reports the share of windows done after each batch.
                    if (progress != null) progress((b + count) / (float)starts.Count);
                }
            }
        }

        const int FramesHead = OverlapSamples / 2;

        /// Stage 2: notes from the frame and onset grids.
        public static List<HeardNote> Notes(float[] frameAct, float[] onsetAct,
            int frames, Settings settings) {
            List<HeardNote> result = new List<HeardNote>();
            // The rise measure looks two frames back, so fewer than three frames yields no notes.
            if (frames < 3) return result;

            // Copies are masked and edited, so the caller's grids stay unchanged.
            float[] frame = (float[])frameAct.Clone();
            float[] onset = (float[])onsetAct.Clone();
            int low = Math.Max(0, Math.Min(Bins, Bin(settings.MinHz)));
            int high = Math.Max(0, Math.Min(Bins, Bin(settings.MaxHz)));
            for (int t = 0; t < frames; t++)
                for (int f = 0; f < Bins; f++)
                    if (f >= high || f < low) {
                        frame[t * Bins + f] = 0;
                        onset[t * Bins + f] = 0;
                    }

            float maximum = 0;
            foreach (float v in onset) maximum = Math.Max(maximum, v);

            // The smaller of each pitch's rises over the last two frames, rescaled
            // to the onset maximum.
            float[] dropped = new float[frames * Bins];
            float largest = 0;
            for (int t = 2; t < frames; t++)
                for (int f = 0; f < Bins; f++) {
                    float before = frame[t * Bins + f];
                    float fall = Math.Min(before - frame[(t - 1) * Bins + f],
                        before - frame[(t - 2) * Bins + f]);
                    dropped[t * Bins + f] = Math.Max(0, fall);
                    largest = Math.Max(largest, dropped[t * Bins + f]);
                }
            // Rises are scaled so the largest equals the strongest onset, then merged by maximum,
            // letting a sudden swell in frame energy act as an onset.
            if (largest > 0) {
                float level = maximum / largest;
                for (int i = 0; i < onset.Length; i++)
                    onset[i] = Math.Max(onset[i], dropped[i] * level);
            }

            // 80 ms at 86.13 frames per second rounds to 7 frames; a note must span more than
            // that.
            int minLength = (int)Math.Round(settings.MinNoteMs / 1000 * FramesPerSecond);
            float[] remaining = (float[])frame.Clone();

            // Onset peaks above the threshold, taken from the latest back.
            List<(int t, int f)> starts = new List<(int, int)>();
            // A peak must reach the onset threshold and strictly exceed both time neighbours, so
            // the first and last frames never qualify.
            for (int t = 1; t < frames - 1; t++)
                for (int f = 0; f < Bins; f++) {
                    float a = onset[t * Bins + f];
                    if (a >= settings.Onset && a > onset[(t - 1) * Bins + f]
                        && a > onset[(t + 1) * Bins + f])
                        starts.Add((t, f));
                }
            // Onsets are processed from latest to earliest, so a later note's frames are already
            // zeroed when an earlier walk reaches them, and that walk ends there as if in silence.
            for (int i = starts.Count - 1; i >= 0; i--) {
                (int t, int f) = starts[i];
                if (t >= frames - 1) continue;
                int start = t + 1;
                int dipped = 0;
                while (start < frames - 1 && dipped < EnergyTolerance) {
                    dipped = remaining[start * Bins + f] < settings.Frame ? dipped + 1 : 0;
                    start++;
                }
                // Example: t+1..t+5 loud and t+6..t+16 quiet ends the loop at t+17 with dipped 11,
                // giving an exclusive end of t+6.
                start -= dipped;
                if (start - t > minLength) {
                    // The pitch and both neighbours are cleared, so Melodia cannot rebuild this
                    // note from nearby bins.
                    for (int u = t; u < start; u++) {
                        remaining[u * Bins + f] = 0;
                        if (f < Bins - 1) remaining[u * Bins + f + 1] = 0;
                        if (f > 0) remaining[u * Bins + f - 1] = 0;
                    }
                    result.Add(Make(frame, t, start, f));
                }
            }

            Melodia(frame, remaining, frames, settings, minLength, result);
            // Onset notes were added latest first and Melodia notes by strength, so this sort
            // restores time order.
            result.Sort((a, b) => a.Start.CompareTo(b.Start));
            return result;
        }

        /// <summary>
        /// Start and end times come from FrameTime with end exclusive; amplitude is the mean
        /// activation over the span, guarded against a zero-length span.
        /// </summary>
        static HeardNote Make(float[] frames, int start, int end, int f) {
            double sum = 0;
            for (int t = start; t < end; t++) sum += frames[t * Bins + f];
            return new HeardNote {
                Start = FrameTime(start),
                End = FrameTime(end),
                Pitch = f + MidiOffset,
                Amplitude = (float)(sum / Math.Max(1, end - start))
            };
        }

        /// The strongest remaining energy, followed forward and then backward in
        /// time until it stays below the frame threshold.
        static void Melodia(float[] frames, float[] remaining, int count,
            Settings settings, int minLength, List<HeardNote> result) {
            List<int> order = new List<int>();
            for (int i = 0; i < remaining.Length; i++)
                if (remaining[i] > settings.Frame) order.Add(i);
            // Strongest first; ties fall back to grid order, which keeps the result deterministic.
            order.Sort((a, b) => {
                int c = remaining[b].CompareTo(remaining[a]);
                return c != 0 ? c : a.CompareTo(b);
            });
            float[] keep = (float[])remaining.Clone();
            foreach (int center in order) {
                // A candidate zeroed by an earlier trace no longer matches its snapshot and is
                // skipped.
                if (remaining[center] <= settings.Frame || remaining[center] != keep[center])
                    continue;
                int t0 = center / Bins;
                int f0 = center % Bins;
                remaining[center] = 0;

                int end = t0 + 1;
                int dip = 0;
                while (end < count - 1 && dip < EnergyTolerance) {
                    dip = remaining[end * Bins + f0] < settings.Frame ? dip + 1 : 0;
                    // The forward walk clears every frame it passes, including the trailing quiet
                    // run.
                    Clear(remaining, end, f0);
                    end++;
                }
                // Example: t0+1..t0+3 loud and then 11 quiet frames end the loop at t0+15, giving
                // t0+15-1-11 = t0+3.
                int lastEnd = end - 1 - dip;

                int start = t0 - 1;
                dip = 0;
                while (start > 0 && dip < EnergyTolerance) {
                    dip = remaining[start * Bins + f0] < settings.Frame ? dip + 1 : 0;
                    Clear(remaining, start, f0);
                    start--;
                }
                // Example: t0-1 and t0-2 loud and then 11 quiet frames leave start at t0-14,
                // giving t0-14+1+11 = t0-2.
                int firstStart = start + 1 + dip;
                if (lastEnd - firstStart > minLength)
                    result.Add(Make(frames, firstStart, lastEnd, f0));
            }
        }

        /// <summary>
        /// Zeroes pitch f and its two neighbours at frame t, staying inside the 88 bins.
        /// </summary>
        static void Clear(float[] remaining, int t, int f) {
            remaining[t * Bins + f] = 0;
            if (f < Bins - 1) remaining[t * Bins + f + 1] = 0;
            if (f > 0) remaining[t * Bins + f - 1] = 0;
        }

        static double FrameTime(int frame) {
            // Each window of 172 frames brings its own offset.
            double lastWindowOffset = 0.010326077097505668;
            // Frame 86 gives 86 * 256 / 22050 ≈ 0.998 s with nothing subtracted; frame 344 has
            // passed two full 172-frame blocks, so twice the offset is subtracted from about 3.994
            // s.
            return frame * Hop / (double)SampleRate - lastWindowOffset * Math.Floor(
                frame / (double)WindowFrames);
        }

        static int Bin(double hz) {
            // Standard MIDI number from frequency, shifted so bin 0 is MIDI 21; 440 Hz gives 69 -
            // 21 = bin 48.
            return (int)Math.Round(69 + 12 * Math.Log(hz / 440.0, 2) - MidiOffset);
        }
    }
}
