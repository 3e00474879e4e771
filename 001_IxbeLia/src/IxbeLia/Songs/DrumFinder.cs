using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxbeLia.Songs {
    /// Drums are recognizable by what a note is NOT: surprise in time, noise where a
    /// note holds one pitch. HPSS (Driedger & Muller) splits the spectrogram along
    /// time and frequency. Hits are then peaks of the percussive part's spectral flux,
    /// classified by band: 0 kick, 4 snare (a 150-1500 Hz thump with 2-6 kHz wires),
    /// 6/8 hi-hat or cymbal. Hat vs cymbal splits on the cymbal staying bright after
    /// its peak.
    public static class DrumFinder {
        /// <summary>
        /// Must stay a power of two for Fft.
        /// </summary>
        const int Size = 1024;
        const int Hop = 256;
        const int Bins = Size / 2 + 1;        // 513 one-sided bins at 1024 points

        /// Share of the energy the last separation found percussive.
        public static float PercussiveShare { get; private set; }

        /// Where the audio has enough percussion, these are the drum hits detected,
        /// otherwise empty. `force` runs the detection even where the percussive
        /// share is low.
        public static List<(double time, int note, float amp)> Find(
            float[] audio, int rate, bool force, Func<bool> cancel) {
            List<(double, int, float)> result = new List<(double, int, float)>();
            // Below 8960 samples there are fewer than 32 frames, so nothing is returned and
            // PercussiveShare keeps the previous call's value.
            int frames = (audio.Length - Size) / Hop + 1;
            if (frames < 32) return result;

            float[][] spec = Spectrogram(audio, frames);
            // The only cancellation check.
            if (cancel?.Invoke() == true) throw new OperationCanceledException();

            // HPSS: a percussive bin is one whose FREQUENCY median dominates its
            // TIME median.
            float[][] perc = Separate(spec, frames, out float share);
            PercussiveShare = share;
            if (!force && share < 0.09f) return result;  // too little percussion

            double binHz = rate / (double)Size;
            // Bins stay within 1..512, so DC is never summed. At 44100 Hz a bin is about 43 Hz, so
            // 130 Hz maps to bin 3.
            int BinAt(double hz) => Math.Max(1, Math.Min(512, (int)Math.Round(hz / binHz)));

            float[] low = BandSum(perc, frames, BinAt(35), BinAt(130));      // kick body
            float[] mid = BandSum(perc, frames, BinAt(150), BinAt(1500));    // snare thump, tom
            float[] noise = BandSum(perc, frames, BinAt(2000), BinAt(6000)); // snare wires
            // The upper bound is exclusive, so bin 512 is left out.
            float[] high = BandSum(perc, frames, BinAt(7000), Bins - 1);     // hats, cymbal sizzle

            // Each band's peak over the hit frame and the three after it.
            float[] Channel(int t) => new[] { PeakAhead(low, t), PeakAhead(mid, t), PeakAhead(noise, t), PeakAhead(high, t) };

            // Spectral flux: total energy ARRIVING per frame (rectified log-spectral increase).
            float[] flux = new float[frames];
            for (int t = 1; t < frames; t++) {
                double f = 0;
                float[] cur = perc[t], pre = perc[t - 1];
                for (int k = 1; k < Bins; k++) {
                    // log(1 + 10x) compresses loudness so a quiet hit's rise still counts. Only
                    // rises add, and bin 0 is skipped.
                    double d = Math.Log(1 + cur[k] * 10) - Math.Log(1 + pre[k] * 10);
                    if (d > 0) f += d;
                }
                flux[t] = (float)f;
            }
            // Scaled to 0..1 by this file's largest flux. A silent percussive part returns
            // nothing.
            float max = flux.Max();
            if (max <= 0) return result;
            for (int t = 0; t < frames; t++) flux[t] /= max;

            // Peaks with a three-frame refractory period.
            List<int> peaks = new List<int>();
            int refractory = 0;
            // Starts and stops 3 frames in, so the ±3 comparison stays in range.
            for (int t = 3; t < frames - 3; t++) {
                // After a hit the next 3 frames are skipped, about 17 ms at 44100 Hz.
                if (refractory-- > 0) continue;
                float cur = flux[t];
                bool isPeak = true;
                // Equal neighbours don't disqualify a peak, so a flat top still counts once,
                // thanks to the refractory period.
                for (int d = -3; d <= 3 && isPeak; d++) if (d != 0 && flux[t + d] > cur) isPeak = false;
                if (!isPeak) continue;
                // Local mean from ten frames before to three frames after.
                double baseline = 0;
                int a = Math.Max(0, t - 10), b = Math.Min(frames, t + 4);
                for (int k = a; k < b; k++) baseline += flux[k];
                baseline /= Math.Max(1, b - a);
                // Must beat the mean of t-10 to t+3, peak included, by 0.07 of the maximum.
                if (cur > baseline + 0.07) { peaks.Add(t); refractory = 3; }
            }
            if (peaks.Count == 0) return result;

            // How much each band STANDS OUT at a hit, against this file's own hits:
            // each band is measured against the 90th percentile of its values at all hits.
            List<float[]> at = peaks.Select(t => Channel(t)).ToList();
            float[] floor = new float[4];
            for (int b = 0; b < 4; b++) {
                List<float> sorted = at.Select(f => f[b]).OrderBy(v => v).ToList();
                // With 11 hits, index 9 is used. With one hit every ratio is about 1, and 1e-9
                // keeps division off zero.
                floor[b] = sorted[(int)Math.Round((sorted.Count - 1) * 0.9)] + 1e-9f;
            }

            // A cymbal rings on; a hat's energy dies away.
            int sustainFrames = (int)(0.35 * rate / Hop);
            for (int i = 0; i < peaks.Count; i++) {
                int t = peaks[i];
                float kick = at[i][0] / floor[0], snare = at[i][1] / floor[1];
                float wires = at[i][2] / floor[2], hat = at[i][3] / floor[3];
                double time = (double)t * Hop / rate;

                // Ratios can exceed 1, so strength is capped at 1.
                float height = Math.Min(1f, Math.Max(Math.Max(kick, snare), Math.Max(wires, hat)));
                // The kick, snare and hat tests are independent, so one hit may add several drums.
                if (kick > 0.45f && kick >= 0.7f * Math.Max(snare, wires)) result.Add((time, 0, height));
                if (snare > 0.40f && wires > 0.35f && snare >= 0.6f * kick) result.Add((time, 4, height));
                if (hat > 0.35f) {
                    // Compares the high band 0.35 s later with its peak at the hit, clamped to the
                    // last frame. A strong hit still ringing is a cymbal (8), otherwise a hi-hat
                    // (6).
                    float sustain = high[Math.Min(t + sustainFrames, frames - 1)] / (PeakAhead(high, t) + 1e-9f);
                    result.Add((time, sustain > 0.45f && hat > 0.8f ? 8 : 6, height));
                }
            }
            return result;
        }

        static float[] BandSum(float[][] spec, int frames, int from, int to) {
            float[] sums = new float[frames];
            for (int t = 0; t < frames; t++) {
                float s = 0;
                for (int k = from; k < to; k++) s += spec[t][k];
                sums[t] = s;
            }
            return sums;
        }

        static float[][] Spectrogram(float[] audio, int frames) {
            float[] window = new float[Size];
            // Periodic Hann window (divides by Size).
            for (int i = 0; i < Size; i++) window[i] = (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * i / Size));
            float[][] mag = new float[frames][];
            // Each frame is an independent transform: one frame per core instead of
            // the whole pass stepping one at a time.
            Parallel.For(0, frames, () => (new double[Size], new double[Size]), (t, _, buffers) => {
                var (re, im) = buffers;
                int start = t * Hop;
                // im is rezeroed because the buffers are reused.
                for (int i = 0; i < Size; i++) { re[i] = audio[start + i] * window[i]; im[i] = 0; }
                Fft(re, im);
                float[] m = new float[Bins];
                for (int k = 0; k < Bins; k++) m[k] = (float)Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
                mag[t] = m;
                return buffers;
            }, _ => { });
            return mag;
        }

        /// Driedger's HPSS: median filtering over 17 frames in time and 17 bins in
        /// frequency, then each bin weighted by its percussive share.
        static float[][] Separate(float[][] mag, int frames, out float share) {
            float[][] percussive = new float[frames][];
            double total = 0, perc = 0;
            var sync = new object();
            Parallel.For(0, frames, () => (new float[17], new float[17], 0d, 0d), (t, _, state) => {
                var (timeBuffer, freqBuffer, localTotal, localPerc) = state;
                float[] p = new float[Bins];
                for (int k = 0; k < Bins; k++) {
                    int n = 0;
                    // Near the edges fewer than 17 values are taken, and the median is over those.
                    for (int d = -8; d <= 8; d++) {
                        int u = t + d;
                        if (u >= 0 && u < frames) timeBuffer[n++] = mag[u][k];
                    }
                    float timeMedian = Median(timeBuffer, n);   // what HOLDS across 17 frames

                    n = 0;
                    for (int d = -8; d <= 8; d++) {
                        int j = k + d;
                        if (j >= 0 && j < Bins) freqBuffer[n++] = mag[t][j];
                    }
                    float freqMedian = Median(freqBuffer, n);   // what spreads across 17 bins

                    // Percussive strength as a share of the two together, 0.5 at a tie.
                    float harmonic2 = timeMedian * timeMedian, percussive2 = freqMedian * freqMedian;
                    // With both medians zero, the bin gets weight 0.
                    float weight = harmonic2 + percussive2 > 0 ? percussive2 / (harmonic2 + percussive2) : 0f;
                    p[k] = mag[t][k] * weight;
                    localTotal += mag[t][k] * mag[t][k];
                    localPerc += p[k] * p[k];
                }
                percussive[t] = p;
                return (timeBuffer, freqBuffer, localTotal, localPerc);
            }, state => { lock (sync) { total += state.Item3; perc += state.Item4; } });
            share = total > 0 ? (float)(perc / total) : 0f;
            return percussive;
        }

        static float Median(float[] values, int count) {
            // Sorts the buffer in place. For an even count the upper middle is taken, e.g. 10
            // values give index 5.
            Array.Sort(values, 0, count);
            return values[count / 2];
        }

        /// In-place iterative Cooley-Tukey on re/im (n must be a power of two).
        static void Fft(double[] re, double[] im) {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++) {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { (re[i], re[j]) = (re[j], re[i]); (im[i], im[j]) = (im[j], im[i]); }
            }
            for (int len = 2; len <= n; len <<= 1) {
                // A negative angle gives the forward transform, unscaled.
                double ang = -2 * Math.PI / len;
                double wr = Math.Cos(ang), wi = Math.Sin(ang);
                for (int i = 0; i < n; i += len) {
                    double r = 1, s = 0;
                    for (int k = 0; k < len / 2; k++) {
                        int a = i + k, b = i + k + len / 2;
                        double vr = re[b] * r - im[b] * s, vi = re[b] * s + im[b] * r;
                        re[b] = re[a] - vr; im[b] = im[a] - vi;
                        re[a] += vr; im[a] += vi;
                        // The twiddle advances by rotation instead of a fresh cos/sin per k.
                        double nr = r * wr - s * wi; s = r * wi + s * wr; r = nr;
                    }
                }
            }
        }

        /// <summary>
        /// The largest value from t over the next three frames, cut at the band's end.
        /// </summary>
        internal static float PeakAhead(float[] band, int t) { float m = 0; for (int k = t; k < Math.Min(band.Length, t + 4); k++) m = Math.Max(m, band[k]); return m; }
    }
}
