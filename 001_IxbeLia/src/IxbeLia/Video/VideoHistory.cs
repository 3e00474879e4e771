using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using Newtonsoft.Json;

namespace IxbeLia.Video;

/// <summary>
/// The videos the player has watched, newest first (up to sixty), with how
/// far through each one got. Kept as JSON in the videos folder.
/// </summary>
public static class VideoHistory
{
    /// <summary>One video, with how far through it got when last on.</summary>
    public sealed class Entry
    {
        public string Id;

        public string Title;

        public string Channel;

        public double Duration;

        public string Source;

        public string Thumbnail;

        /// <summary>A video saved on disk (no Source to go back through).</summary>
        public string LocalPath;

        /// <summary>Seconds in; zero means the start (or that it was finished).</summary>
        public double Position;

        public DateTime WatchedUtc;

        /// <summary>How far through it got, 0 to 1.</summary>
        [JsonIgnore]
        public float Watched
            => Duration > 0 ? (float)Math.Min(1.0, Position / Duration) : 0f;

        /// <summary>The entry as a video to play (local when on disk, or its
        /// page address otherwise).</summary>
        public VideoInfo ToInfo()
        {
            if (LocalPath != null)
            {
                VideoInfo info = VideoSource.FromFile(LocalPath);
                // The recorded duration replaces whatever the file reports.
                info.Duration = Duration;
                return info;
            }

            return new()
                   {
                       Id = Id,
                       Title = Title,
                       Channel = Channel,
                       Duration = Duration,
                       Source = Source,
                       Thumbnail = Thumbnail
                   };
        }
    }

    private const int MaxEntries = 60;

    private static readonly object _lock = new();

    /// <summary>
    /// Null until the first Load. After that the file is read no more.
    /// </summary>
    private static List<Entry> _entries;

    private static string FilePath => Path.Combine(VideoPlayer.VideosFolder, "History.json");

    /// <summary>The recorded videos, newest first.</summary>
    public static List<Entry> Recent()
    {
        lock (_lock)
        {
            Load();

            return new(_entries);
        }
    }

    /// <summary>Records how far through a video got (moves it to the top,
    /// replacing the entry when it was there already). A video back near its
    /// start, or finished, keeps no saved position, so playing the whole thing
    /// and starting again from the list still starts it again.</summary>
    public static void Note(VideoInfo info, double position)
    {
        if (info == null) return;

        lock (_lock)
        {
            Load();

            // Matched by Id. The entry is taken out and put back at the top, or created there if
            // new.
            Entry entry = _entries.FirstOrDefault(e => e.Id == info.Id) ?? new() { Id = info.Id };
            _entries.Remove(entry);
            _entries.Insert(0, entry);

            entry.Title = info.Title;
            entry.Channel = info.Channel;
            // An unknown duration (zero or less) keeps the one recorded before.
            entry.Duration = info.Duration > 0 ? info.Duration : entry.Duration;
            entry.Source = info.Source;
            entry.Thumbnail = info.Thumbnail;
            // Web videos keep no LocalPath, so ToInfo goes back through Source for them.
            entry.LocalPath = info.Web ? null : info.LocalPath;
            // Uses the duration just updated. With 600 s, a position of 590 or 5 is stored as 0,
            // and 300 stays 300.
            entry.Position = position < 10 || (entry.Duration > 0 && position > entry.Duration - 15)
                             ? 0 : position;
            entry.WatchedUtc = DateTime.UtcNow;

            // Trimmed after the insert, so the oldest entries are the ones dropped.
            if (_entries.Count > MaxEntries)
                _entries.RemoveRange(MaxEntries, _entries.Count - MaxEntries);

            Save();
        }
    }

    /// <summary>Takes a video off the list.</summary>
    public static void Forget(string id)
    {
        lock (_lock)
        {
            Load();

            _entries.RemoveAll(e => e.Id == id);
            Save();
        }
    }

    /// <summary>Clears the list.</summary>
    public static void Clear()
    {
        lock (_lock)
        {
            // Replaces the list without reading the file first.
            _entries = new();
            Save();
        }
    }

    private static void Load()
    {
        if (_entries != null) return;

        try
        {
            // A missing file gives an empty list. An unreadable one is logged, and the next Save
            // overwrites it.
            _entries = File.Exists(FilePath)
                       ? JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(FilePath))
                       : null;
        }
        catch (Exception ex)
        {
            ClientLog.LogException(ex);
        }

        // Also covers a file that deserializes to null.
        _entries ??= new();
    }

    private static void Save()
    {
        try
        {
            Directory.CreateDirectory(VideoPlayer.VideosFolder);

            // The whole list is written to a temp file first, so a failed write leaves the old
            // file as it was.
            string temp = FilePath + ".tmp";

            File.WriteAllText(temp, JsonConvert.SerializeObject(_entries, Formatting.Indented));

            // File.Move on .NET Framework cannot overwrite, hence the delete first.
            if (File.Exists(FilePath)) File.Delete(FilePath);
            File.Move(temp, FilePath);
        }
        catch (Exception ex)
        {
            ClientLog.LogException(ex);
        }
    }
}
