using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Video;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Gta
{
    /// <summary>
    /// The trailer of the GTA sequence: fetched once in the background from <see cref="Address"/>
    /// into the client's folder (the sequence's fake install follows the real download), then
    /// played with its sound through the client's own video playback.
    /// </summary>
    public static class GtaTrailer
    {
        /// <summary>Where the trailer's video file is fetched from (http, https or file).</summary>
        [Setting("GtaTrailerAddress")]
        public static string Address = "";

        private static volatile bool _downloading;
        private static volatile float _progress;
        private static volatile string _error;
        private static volatile bool _ready;
        private static string _path;
        private static VideoPlayback _playback;

        public static bool Downloading => _downloading;

        /// <summary>How much of the download has arrived, 0 to 1.</summary>
        public static float Progress => _progress;

        /// <summary>The file is here and can be played.</summary>
        public static bool Ready => _ready;

        /// <summary>Why the last download failed, or null.</summary>
        public static string Error => _error;

        /// <summary>The trailer's length in seconds; endless until the playback knows it.</summary>
        public static double Length => _playback != null && _playback.Duration > TimeSpan.Zero ? _playback.Duration.TotalSeconds : double.PositiveInfinity;

        /// <summary>Seconds played.</summary>
        public static double Position => _playback?.Position.TotalSeconds ?? 0;

        public static bool HasPicture => _playback != null && _playback.HasPicture;

        public static bool Ended => _playback == null || _playback.Ended;

        /// <summary>Starts the download unless the file is here already or on its way.</summary>
        public static void Prepare()
        {
            if (_downloading || _ready) return;
            _error = null;
            string address = (Address ?? "").Trim();
            if (address.Length == 0)
            {
                _error = "No trailer address is set (the GtaTrailerAddress setting).";
                return;
            }
            try { _path = FileFor(address); }
            catch (UriFormatException) { _error = "The trailer address is not an address."; return; }
            if (File.Exists(_path)) { _ready = true; return; }
            _progress = 0;
            _downloading = true;
            string path = _path;
            Task.Run(() => Download(address, path));
        }

        /// <summary>The file a trailer address is kept in, named after the address.</summary>
        private static string FileFor(string address)
        {
            string extension = Path.GetExtension(new Uri(address).AbsolutePath);
            if (extension.Length < 2 || extension.Length > 5) extension = ".mp4";
            uint hash = 2166136261;
            foreach (char c in address) hash = (hash ^ c) * 16777619;
            return Path.Combine(ClientSettings.IxbeLiaFolder, "GtaTrailer-" + hash.ToString("x8") + extension);
        }

        private static void Download(string address, string path)
        {
            string part = path + ".part";
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (WebResponse response = WebRequest.Create(address).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(part))
                {
                    long total = response.ContentLength, done = 0;
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        if (total > 0) _progress = Math.Min(1f, (float)done / total);
                    }
                }
                if (File.Exists(path)) File.Delete(path);
                File.Move(part, path);
                _progress = 1f;
                _ready = true;
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                _error = "The trailer could not be downloaded: " + e.Message;
                try { File.Delete(part); } catch { }
            }
            finally
            {
                _downloading = false;
            }
        }

        /// <summary>Plays the downloaded trailer from its start.</summary>
        public static void Play(float volume)
        {
            Stop();
            if (!_ready) return;
            _playback = new VideoPlayback(MediaInput.File(_path), MediaInput.File(_path), TimeSpan.Zero, volume, 1f, false);
            _playback.Failed += message => ClientLog.LogException(new Exception("GTA trailer: " + message));
            _playback.Start();
        }

        public static void Stop()
        {
            _playback?.Stop();
            _playback?.Dispose();
            _playback = null;
        }

        public static void SetVolume(float volume)
        {
            if (_playback != null) _playback.Volume = volume;
        }

        /// <summary>The picture to show now, or null before the first one.</summary>
        public static Texture2D Frame() => _playback?.Frame(Main.instance.GraphicsDevice);
    }
}
