/*
 * Write sends the work to WriteFfmpeg off Windows, and otherwise drives Media Foundation itself,
 * with OpenStream linking each given input's first picture or sound stream to a new stream of one
 * sink writer. Both paths write to a ".part.mp4" beside the output, move it into place only once
 * it is complete, and delete any leftover part on failure or cancellation. Progress is reported as
 * a fraction of the given duration, and cancelled is polled on every read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using IxbeLia.Core;

namespace IxbeLia.Video
{
    /// <summary>
    /// Saves a picture and a sound that travelled separately as a regular .mp4.
    /// Windows: Media Foundation copies the compressed frames straight into the
    /// container, so nothing is re-encoded and quality is untouched.
    /// Mac/Linux: ffmpeg does the same copy.
    /// </summary>
    static class VideoRemux
    {
        // Media Foundation source reader stream indices and sample flags
        const int FirstVideoStream = -4;
        const int FirstAudioStream = -3;
        const int AllStreams = -2;
        const int EndOfStream = 2;
        const int StreamTickFlag = 256;

        public static void Write(MediaInput video, MediaInput audio, string output, TimeSpan duration, Action<float> progress, Func<bool> cancelled)
        {
            if (!HostOS.IsWindows)
            {
                WriteFfmpeg(video, audio, output, duration, progress, cancelled);
                return;
            }

            MediaInterop.IMFSinkWriter writer = null;
            MediaInterop.IMFSourceReader videoReader = null, audioReader = null;
            // For "clip.mp4" this is "clip.part.mp4", so the real output never exists
            // half-written.
            string part = Path.ChangeExtension(output, ".part.mp4");

            // Startup sits outside the try, so a failed start never reaches the MFShutdown that
            // pairs with it in the finally.
            MediaInterop.Check(MediaInterop.MFStartup(0x20070, 0), "MFStartup");
            try
            {
                if (File.Exists(part)) File.Delete(part);

                MediaInterop.IMFAttributes attributes;
                MediaInterop.Check(MediaInterop.MFCreateAttributes(out attributes, 1), "MFCreateAttributes");
                // Lets the writer accept samples as fast as the loop reads them instead of pacing
                // them.
                attributes.SetUINT32(MediaInterop.SinkWriterDisableThrottling, 1);
                MediaInterop.Check(MediaInterop.MFCreateSinkWriterFromURL(part, IntPtr.Zero, attributes, out writer), "Could not create the file");
                MediaInterop.Release(attributes);

                int videoStream = -1, audioStream = -1;
                // A missing input leaves its write index at -1; its clock below starts at
                // long.MaxValue, so it is never picked.
                if (video != null) videoReader = OpenStream(video, FirstVideoStream, writer, out videoStream);
                if (audio != null) audioReader = OpenStream(audio, FirstAudioStream, writer, out audioStream);

                MediaInterop.Check(writer.BeginWriting(), "Could not start writing the file");

                // Interleave in time order so players can seek and read as we go.
                long videoAt = videoReader == null ? long.MaxValue : 0;
                long audioAt = audioReader == null ? long.MaxValue : 0;
                // Each clock becomes long.MaxValue at its end of stream, so the loop ends once
                // both inputs are drained.
                while (videoAt != long.MaxValue || audioAt != long.MaxValue)
                {
                    if (cancelled())
                        throw new OperationCanceledException();

                    // The stream that is further behind is read next, and ties go to the picture:
                    // with video at 2 s and audio at 1.5 s, the audio is read.
                    bool takeVideo = videoAt <= audioAt;
                    MediaInterop.IMFSourceReader reader = takeVideo ? videoReader : audioReader;
                    int stream = takeVideo ? FirstVideoStream : FirstAudioStream;
                    int writeIndex = takeVideo ? videoStream : audioStream;

                    int flags, streamIndex;
                    long position;
                    MediaInterop.IMFSample sample;
                    MediaInterop.Check(reader.ReadSample(stream, 0, out streamIndex, out flags, out position, out sample), "Could not read the video");

                    if ((flags & EndOfStream) != 0)
                    {
                        MediaInterop.Release(sample);
                        if (takeVideo) videoAt = long.MaxValue; else audioAt = long.MaxValue;
                        continue;
                    }

                    // A stream tick marks a gap with no data; passing it on at that position keeps
                    // the writer's timeline in step.
                    if ((flags & StreamTickFlag) != 0)
                        writer.SendStreamTick(writeIndex, position);

                    if (sample != null)
                    {
                        MediaInterop.Check(writer.WriteSample(writeIndex, sample), "Could not write the video");
                        MediaInterop.Release(sample);
                    }

                    // Max keeps each clock from moving backwards when a sample carries an earlier
                    // timestamp.
                    if (takeVideo) videoAt = Math.Max(videoAt, position); else audioAt = Math.Max(audioAt, position);

                    if (duration > TimeSpan.Zero)
                    {
                        // Both clocks are in 100-ns units, like TimeSpan ticks; a finished stream
                        // is at MaxValue, so the other one sets the progress.
                        long done = Math.Min(videoAt, audioAt);
                        if (progress != null) progress((float)Math.Min(1, (double)done / duration.Ticks));
                    }
                }

                // Finalizing must come before the move, and clearing writer stops the finally from
                // releasing it again.
                MediaInterop.Check(writer.DoFinalize(), "Could not finish the file");
                MediaInterop.Release(writer);
                writer = null;

                // File.Move fails when the target exists, so an older copy is removed first.
                if (File.Exists(output)) File.Delete(output);
                File.Move(part, output);
                if (progress != null) progress(1f);
            }
            finally
            {
                MediaInterop.Release(writer);
                MediaInterop.Release(videoReader);
                MediaInterop.Release(audioReader);
                MediaInterop.MFShutdown();
                // Errors are swallowed so cleanup can't replace the exception already in flight;
                // after a successful move there is no part left.
                try { if (File.Exists(part)) File.Delete(part); } catch { }
            }
        }

        private static MediaInterop.IMFSourceReader OpenStream(MediaInput input, int stream, MediaInterop.IMFSinkWriter writer, out int index)
        {
            MediaInterop.IMFSourceReader reader = input.CreateReader(null);
            MediaInterop.IMFMediaType nativeType = null;
            try
            {
                // Only the one wanted stream stays selected, so ReadSample returns nothing from
                // the others.
                reader.SetStreamSelection(AllStreams, false);
                MediaInterop.Check(reader.SetStreamSelection(stream, true), stream == FirstVideoStream ? "No picture to save" : "No sound to save");

                MediaInterop.Check(reader.GetCurrentMediaType(stream, out nativeType), "GetCurrentMediaType");
                // Give the writer exactly what the source holds, so it copies with no conversion.
                MediaInterop.Check(writer.AddStream(nativeType, out index), stream == FirstVideoStream
                    ? "This picture format cannot go into an .mp4"
                    : "This sound format cannot go into an .mp4");
                MediaInterop.Check(writer.SetInputMediaType(index, nativeType, IntPtr.Zero), "SetInputMediaType");
            }
            catch
            {
                // The caller never receives a reader that failed here, so it is released before
                // the exception goes on.
                MediaInterop.Release(reader);
                throw;
            }
            finally
            {
                // The media type is needed only to set up the writer, and is released whether
                // setup succeeded or not.
                MediaInterop.Release(nativeType);
            }
            return reader;
        }

        private static void WriteFfmpeg(MediaInput video, MediaInput audio, string output, TimeSpan duration, Action<float> progress, Func<bool> cancelled)
        {
            if (!FfmpegTool.EnsureNow(null))
                throw new InvalidOperationException("ffmpeg is needed to save videos on " + HostOS.Name + ": install it with your package manager");

            string part = Path.ChangeExtension(output, ".part.mp4");
            if (File.Exists(part)) File.Delete(part);

            StringBuilder args = new StringBuilder("-nostdin -hide_banner -loglevel error -y");
            int input = 0;
            string map = "";
            // Inputs are numbered as added: with both present the maps read "0:v:0" and "1:a:0";
            // with sound alone, "0:a:0".
            if (video != null) { args.Append(" -i ").Append(FfmpegTool.Quote(video.FfmpegInput())); map += " -map " + input + ":v:0"; input++; }
            if (audio != null) { args.Append(" -i ").Append(FfmpegTool.Quote(audio.FfmpegInput())); map += " -map " + input + ":a:0"; input++; }
            // "-c copy" avoids re-encoding, "+faststart" puts the index at the front, and
            // "-progress pipe:1" writes the key=value lines read below.
            args.Append(map).Append(" -c copy -movflags +faststart -progress pipe:1 ").Append(FfmpegTool.Quote(part));

            ProcessStartInfo start = new ProcessStartInfo(FfmpegTool.Path, args.ToString());
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.CreateNoWindow = true;
            Process process = Process.Start(start);

            StringBuilder errors = new StringBuilder();
            // Stderr is drained on another thread, hence the lock, so neither pipe can fill up and
            // stall ffmpeg while stdout is read.
            process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
            process.BeginErrorReadLine();

            try
            {
                // ffmpeg reports how far along it is as key=value lines on stdout
                string line;
                // The loop ends when ffmpeg closes stdout, normally as it exits.
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    if (cancelled()) throw new OperationCanceledException();
                    if (line.StartsWith("out_time_us=", StringComparison.Ordinal) && duration > TimeSpan.Zero)
                    {
                        long done;
                        // The 12 characters skipped are "out_time_us=". Microseconds times 10
                        // gives ticks, so 15,000,000 µs on a 30 s clip gives 0.5.
                        if (long.TryParse(line.Substring(12), out done) && progress != null)
                            progress((float)Math.Min(1, done * 10.0 / duration.Ticks));
                    }
                }

                process.WaitForExit();
                // A zero exit code alone is not trusted; the part file must exist too.
                if (process.ExitCode != 0 || !File.Exists(part))
                {
                    string error;
                    lock (errors) error = errors.ToString().Trim();
                    // Only the first stderr line goes into the message, to keep it short.
                    throw new InvalidOperationException("ffmpeg could not save the video" + (error.Length > 0 ? ": " + error.Split('\n')[0] : "."));
                }

                if (File.Exists(output)) File.Delete(output);
                File.Move(part, output);
                if (progress != null) progress(1f);
            }
            finally
            {
                // This runs on every exit path, including a cancellation thrown in the middle of
                // reading.
                FfmpegTool.Kill(process);
                if (File.Exists(part)) try { File.Delete(part); } catch { }
            }
        }
    }
}
