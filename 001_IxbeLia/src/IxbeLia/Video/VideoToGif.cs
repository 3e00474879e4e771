/*
 * Turns a video file into a list of downscaled packed RGB frames at a target frame rate, with 3
 * bytes per pixel and rows running top to bottom. On Windows, ReadFrames drives a Media Foundation
 * source reader set to 32-bit RGB output and reads the rotation and duration. It then picks an
 * even output size and possibly a lower fps, and hands each sample that falls on the target time
 * grid to Shrink. Elsewhere, ReadFramesFfmpeg lets ffmpeg scale and resample, then reads
 * fixed-size frames from its output. Both paths check cancelled between frames and throw when no
 * frame comes out.
 */
using System;
using System.Collections.Generic;

namespace IxbeLia.Video;

public static class VideoToGif
{
    // MF_MT_VIDEO_ROTATION: the media type's rotation in degrees
    private static readonly Guid VideoRotation = new("c380465d-2271-428c-9b83-ecea3b4a85c1");

    /// <summary>
    /// Shrinks the video's frames with the Media Foundation, already turned the way its
    /// rotation tag (a phone's "portrait") says: Windows hands out the frame as stored
    /// and keeps the tag to itself.
    /// fps comes back lowered when maxPixels capped the work.
    /// </summary>
    public static List<byte[]> ReadFrames(
        string path,
        int maxWidth,
        ref int fps,
        double maxSeconds,
        long maxPixels,
        Action<float>? progress,
        Func<bool>? cancelled,
        out int width,
        out int height)
    {
        // Non-Windows hosts take the ffmpeg path, which returns frames in the same layout.
        if (!Core.HostOS.IsWindows)
            return ReadFramesFfmpeg(path, maxWidth, ref fps, maxSeconds, maxPixels,
                progress, cancelled, out width, out height);
        width = 0;
        height = 0;
        var frames = new List<byte[]>();
        MediaInterop.IMFSourceReader? reader = null;
        var started = false;
        try
        {
            // started records a successful MFStartup, so the finally calls MFShutdown only to
            // balance it.
            MediaInterop.Check(MediaInterop.MFStartup(0x0002_0070, 0), "MFStartup");
            started = true;
            MediaInterop.Check(MediaInterop.MFCreateAttributes(out var attributes, 1), "MFCreateAttributes");
            attributes.SetUINT32(MediaInterop.EnableAdvancedVideoProcessing, 1);
            reader = MediaInput.File(path).CreateReader(attributes);
            MediaInterop.Release(attributes);
            // Everything is deselected first, so only the first video stream is decoded.
            reader.SetStreamSelection(MediaInterop.MF_SOURCE_READER_ALL_STREAMS, false);
            MediaInterop.Check(
                reader.SetStreamSelection(MediaInterop.MF_SOURCE_READER_FIRST_VIDEO_STREAM, true),
                "This file has no picture");

            var rotation = 0;
            long nativeFrameSize = 0;
            if (reader.GetNativeMediaType(MediaInterop.MF_SOURCE_READER_FIRST_VIDEO_STREAM, 0, out var native) >= 0)
            {
                // The rotation tag is optional; without it, rotation stays 0. The modulo folds,
                // for example, 450 to 90.
                if (native.GetUINT32(VideoRotation, out var got) >= 0) rotation = (int)(got % 360);
                // Frame size packs width into the high 32 bits and height into the low 32, which
                // is how ReadFormat unpacks it. It stays 0 if the attribute is missing.
                native.GetUINT64(MediaInterop.FrameSize, out nativeFrameSize);
                MediaInterop.Release(native);
            }

            // 32-bit RGB output, converted by the video processor
            MediaInterop.Check(MediaInterop.MFCreateMediaType(out var output), "MFCreateMediaType");
            output.SetGUID(MediaInterop.MajorType, MediaInterop.MediaTypeVideo);
            output.SetGUID(MediaInterop.Subtype, MediaInterop.VideoFormatRgb32);
            var setType = reader.SetCurrentMediaType(MediaInterop.MF_SOURCE_READER_FIRST_VIDEO_STREAM, IntPtr.Zero, output);
            MediaInterop.Release(output);
            MediaInterop.Check(setType,
                "Windows cannot decode this video (it needs an H.264 or another format Windows plays)");
            ReadFormat(reader, out var sourceWidth, out var sourceHeight, out var stride);

            // Because && binds tighter than ||, only 90 and 270 can survive, and any other angle,
            // 180 included, becomes 0. A quarter turn is also cleared when the decoded frame is
            // non-square and matches the native width and height exactly.
            if (rotation is not (90 or 270) || sourceWidth != sourceHeight
                && (int)(nativeFrameSize >> 32) == sourceHeight && (int)nativeFrameSize == sourceWidth)
                rotation = 0;

            // Duration comes in 100-nanosecond units, so dividing by 1e7 gives seconds. When the
            // duration is missing or zero, maxSeconds is used as the length.
            var durationSeconds = Math.Min(maxSeconds,
                reader.GetPresentationAttribute(MediaInterop.MF_SOURCE_READER_MEDIASOURCE,
                    MediaInterop.Duration, out var duration) >= 0 && duration.HVal > 0
                    ? duration.HVal / 1e7 : maxSeconds);

            var rotated = rotation is 90 or 270;
            var uprightWidth = rotated ? sourceHeight : sourceWidth;
            var uprightHeight = rotated ? sourceWidth : sourceHeight;
            // Width is capped and rounded down to even, and height keeps the upright aspect ratio
            // and is also even. Example: an upright 1080x1920 frame with maxWidth 480 gives width
            // 480 and height round(853.33) = 853, then 852.
            width = Math.Min(maxWidth, uprightWidth) & ~1;
            height = Math.Max(2, (int)Math.Round(uprightHeight * (double)width / uprightWidth)) & ~1;
            // Lowers fps so that width × height × fps × seconds fits within maxPixels, but never
            // below 5. Example: 480x270 at 30 fps for 10 s is 38,880,000; with maxPixels of
            // 20,000,000, fps becomes (int)(20,000,000 / 10 / 129,600) = 15.
            if ((long)width * height * fps * durationSeconds > maxPixels)
                fps = Math.Max(5, (int)(maxPixels / Math.Max(1, durationSeconds) / (width * (long)height)));

            // Grid spacing in 100 ns ticks; 15 fps gives 666,666.
            var interval = 10_000_000L / fps;
            var nextPts = 0L;
            var endPts = (long)(durationSeconds * 1e7);
            while (true)
            {
                if (cancelled?.Invoke() == true) throw new OperationCanceledException();
                var read = reader.ReadSample(MediaInterop.MF_SOURCE_READER_FIRST_VIDEO_STREAM,
                    0, out _, out var flags, out var pts, out var sample);
                if (read < 0) throw new InvalidOperationException($"The video stopped decoding (0x{read:X8}).");
                if ((flags & MediaInterop.MF_SOURCE_READERF_CURRENTMEDIATYPECHANGED) != 0)
                    ReadFormat(reader, out sourceWidth, out sourceHeight, out stride);
                // Reading stops at endPts even if the file goes on, so the output never runs past
                // durationSeconds.
                if ((flags & MediaInterop.MF_SOURCE_READERF_ENDOFSTREAM) != 0 || pts >= endPts)
                {
                    MediaInterop.Release(sample);
                    break;
                }
                // A successful read can still carry no sample, and nothing is added for it.
                if (sample is null) continue;
                try
                {
                    // frames arrive at source fps: keep the ones that fall on the target grid
                    byte[]? frame = null;
                    // Each grid point up to half an interval past this sample's time takes this
                    // sample. A slow source therefore repeats one shrunk array over several
                    // points, while a fast one skips samples. Example with a 30 fps source and a
                    // 15 fps target: sample 0 fills point 0, sample 333,333 fills point 666,666
                    // (exactly 333,333 + 333,333), and sample 666,666 fills nothing.
                    while (nextPts <= pts + interval / 2 && nextPts < endPts)
                    {
                        frame ??= Shrink(sample, sourceWidth, sourceHeight, stride, width, height, rotation);
                        // When a buffer cannot be read, nextPts stays where it is, so the next
                        // sample fills that grid point.
                        if (frame is null) break;
                        frames.Add(frame);
                        nextPts += interval;
                        // Progress is the share of the target length covered so far.
                        progress?.Invoke((float)Math.Min(1, nextPts / (double)endPts));
                    }
                }
                finally { MediaInterop.Release(sample); }
            }
        }
        finally
        {
            MediaInterop.Release(reader);
            if (started) MediaInterop.MFShutdown();
        }
        // This check runs after the finally, so Media Foundation has already been shut down when
        // it throws.
        if (frames.Count == 0) throw new InvalidOperationException("The video has no frames Windows could read.");
        return frames;
    }

    /// <summary>
    /// Decodes the video with ffmpeg where Windows is not available:
    /// every frame scaled, raw rows from the pipe's stdout.
    /// </summary>
    private static List<byte[]> ReadFramesFfmpeg(
        string path, int maxWidth, ref int fps, double maxSeconds, long maxPixels,
        Action<float>? progress, Func<bool>? cancelled,
        out int width, out int height)
    {
        if (!Core.FfmpegTool.EnsureNow(null))
            throw new InvalidOperationException(
                "ffmpeg is needed to read videos on " + Core.HostOS.Name + ": install it with your package manager");
        var info = Core.FfmpegTool.Probe(path);
        if (!info.HasVideo || info.Width <= 0 || info.Height <= 0)
            throw new InvalidOperationException("This file has no picture");

        var durationSeconds = info.Duration > TimeSpan.Zero
            ? Math.Min(maxSeconds, info.Duration.TotalSeconds) : maxSeconds;
        width = Math.Max(2, Math.Min(maxWidth, info.Width) & ~1);
        // Unlike the Windows path, both sides are clamped to at least 2 after rounding down to
        // even.
        height = Math.Max(2, (int)Math.Round(info.Height * (double)width / info.Width) & ~1);
        if ((long)width * height * fps * durationSeconds > maxPixels)
            fps = Math.Max(5, (int)(maxPixels / Math.Max(1, durationSeconds) / (width * (long)height)));

        // -t limits decoding to durationSeconds, -an and -sn drop audio and subtitles, and the fps
        // filter resamples to the target rate. rgb24 raw output gives 3 bytes per pixel in R, G, B
        // order, the same layout Shrink writes.
        var vf = $"-t {durationSeconds.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)}"
            + $" -an -sn -vf fps={fps},scale={width}:{height}"
            + " -f rawvideo -pix_fmt rgb24";

        var frames = new List<byte[]>();
        var process = Core.FfmpegTool.Decode(path, TimeSpan.Zero, vf);
        // The finally kills the process on every exit: cancellation, an exception, or a normal end
        // of output.
        try
        {
            var stdout = process.StandardOutput.BaseStream;
            // Raw rgb24 frames have no row padding, so each frame is exactly this many bytes.
            var frameSize = width * height * 3;
            var expected = Math.Max(1, durationSeconds * fps);
            while (true)
            {
                if (cancelled?.Invoke() == true) throw new OperationCanceledException();
                var frame = new byte[frameSize];
                var filled = 0;
                // A pipe read can return fewer bytes than asked, so reading repeats until the
                // frame is full or the stream ends.
                while (filled < frameSize)
                {
                    var got = stdout.Read(frame, filled, frameSize - filled);
                    if (got <= 0) break;
                    filled += got;
                }
                if (filled < frameSize) break; // end of ffmpeg's output
                frames.Add(frame);
                // Progress is frames read over duration × fps, capped at 1.
                progress?.Invoke((float)Math.Min(1, frames.Count / expected));
            }
        }
        finally { Core.FfmpegTool.Kill(process); }
        if (frames.Count == 0)
            throw new InvalidOperationException("The video has no frames ffmpeg could read.");
        return frames;
    }

    /// <summary>
    /// Reads the reader's current output size and stride. Stride falls back to width × 4 bytes when
    /// the type has no default stride; a negative value marks bottom-up rows, which Shrink handles.
    /// Sizes outside 1 to 8192 on either side are rejected.
    /// </summary>
    private static void ReadFormat(
        MediaInterop.IMFSourceReader reader, out int width, out int height, out int stride)
    {
        MediaInterop.Check(
            reader.GetCurrentMediaType(MediaInterop.MF_SOURCE_READER_FIRST_VIDEO_STREAM, out var type),
            "GetCurrentMediaType");
        type.GetUINT64(MediaInterop.FrameSize, out var frameSize);
        width = (int)(frameSize >> 32);
        height = (int)frameSize;
        stride = type.GetUINT32(MediaInterop.DefaultStride, out var got) >= 0 ? got : width * 4;
        MediaInterop.Release(type);
        if (width <= 0 || height <= 0 || width > 8192 || height > 8192)
            throw new InvalidOperationException($"Unsupported picture size {width}x{height}.");
    }

    /// <summary>
    /// Box-averages the frame into <c>width</c>x<c>height</c> packed RGB rows,
    /// rotated +rotation (screen y is down, so 90 is Windows' clockwise).
    /// </summary>
    private static unsafe byte[]? Shrink(
        MediaInterop.IMFSample sample, int sourceWidth, int sourceHeight,
        int stride, int width, int height, int rotation)
    {
        // Returns null when the sample's bytes cannot be reached, and the caller then skips the
        // sample.
        if (sample.ConvertToContiguousBuffer(out var buffer) < 0) return null;
        try
        {
            if (buffer.Lock(out var data, out _, out var capacity) < 0) return null;
            try
            {
                var pitch = Math.Abs(stride);
                if (pitch < sourceWidth * 4 || (long)pitch * sourceHeight > capacity)
                {
                    // the driver lied about the stride: infer it from the buffer's length
                    pitch = capacity / sourceHeight;
                    if (pitch < sourceWidth * 4) return null;
                }

                // dimensions before rotation; the pixel walk below is in the source's own coordinates
                var rotatedW = rotation is 90 or 270 ? height : width;
                var rotatedH = rotation is 90 or 270 ? width : height;
                var pixels = new byte[width * height * 3];
                var source = (byte*)(nint)data;
                for (var v = 0; v < rotatedH; v++)
                {
                    // Box edges come from integer division; 1080 source rows into 270 gives rows
                    // 4v to 4v+4. Math.Max keeps at least one row when the output is larger than
                    // the source.
                    var y0 = v * sourceHeight / rotatedH;
                    var y1 = Math.Max(y0 + 1, (v + 1) * sourceHeight / rotatedH);
                    for (var u = 0; u < rotatedW; u++)
                    {
                        var x0 = u * sourceWidth / rotatedW;
                        var x1 = Math.Max(x0 + 1, (u + 1) * sourceWidth / rotatedW);
                        // sparse sampling: at most 4x4 pixels per box
                        int r = 0, g = 0, b = 0, samples = 0;
                        // The step is a quarter of the box side, rounded down. An 8-pixel side
                        // gives step 2 and 4 samples, while a 7-pixel side gives step 1 and all 7.
                        var stepY = Math.Max(1, (y1 - y0) / 4);
                        var stepX = Math.Max(1, (x1 - x0) / 4);
                        for (var sy = y0; sy < y1; sy += stepY)
                        {
                            // A negative stride means the rows are stored bottom-up, so the row
                            // index is flipped before the pitch is applied.
                            var row = source + (stride < 0 ? sourceHeight - 1 - sy : sy) * (long)pitch;
                            for (var sx = x0; sx < x1; sx += stepX)
                            {
                                var p = row + sx * 4;
                                // RGB32 pixels lie in memory as blue, green, red, then an unused
                                // byte.
                                b += p[0]; g += p[1]; r += p[2]; samples++;
                            }
                        }
                        int out_u, out_v;
                        // Maps source-oriented (u, v) to output coordinates. For 90, source row v
                        // goes to column rotatedH - 1 - v, so the top source row lands in the
                        // right-hand column.
                        switch (rotation)
                        {
                            case 90: out_u = rotatedH - 1 - v; out_v = u; break;       // clockwise
                            case 180: out_u = rotatedW - 1 - u; out_v = rotatedH - 1 - v; break;
                            case 270: out_u = v; out_v = rotatedW - 1 - u; break;      // counterclockwise
                            default: out_u = u; out_v = v; break;
                        }
                        var o = (out_v * width + out_u) * 3;
                        // samples is at least 1, since every box spans at least one row and one
                        // column.
                        pixels[o] = (byte)(r / samples);
                        pixels[o + 1] = (byte)(g / samples);
                        pixels[o + 2] = (byte)(b / samples);
                    }
                }
                return pixels;
            }
            finally { buffer.Unlock(); }
        }
        finally { MediaInterop.Release(buffer); }
    }
}
