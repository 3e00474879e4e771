/*
 * Caches thumbnail textures by URL for drawing code that asks for them every frame. The first Get
 * for a URL adds an empty entry and starts a background download, with at most four downloads at
 * once. A later Get on the game thread turns the downloaded bytes into a texture. Update trims the
 * cache toward MaxKept by evicting the least recently used entries that have finished or failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Video;

internal static class VideoThumbnails
{
    /// <summary>
    /// Data is filled by the download task and Texture by Get. Failed is set by whichever step
    /// throws.
    /// </summary>
    private sealed class Thumbnail
    {
        public byte[]? Data;
        public Texture2D? Texture;
        public bool Failed;
        public double LastUsed;
    }

    private static readonly Dictionary<string, Thumbnail> _thumbnails = new();
    /// <summary>
    /// Limits downloads to four at a time; further tasks block in Wait until a slot is released.
    /// </summary>
    private static readonly SemaphoreSlim _downloads = new(4);
    private const int MaxKept = 120;

    public static Texture2D? Get(string? url)
    {
        if (string.IsNullOrEmpty(url)) return null;
        Thumbnail thumbnail;
        lock (_thumbnails)
        {
            if (!_thumbnails.TryGetValue(url, out thumbnail!))
            {
                thumbnail = new Thumbnail();
                _thumbnails[url] = thumbnail;
                // Started inside the lock, so a concurrent Get for the same URL finds the entry
                // instead of downloading again.
                Fetch(url, thumbnail);
            }
        }

        thumbnail.LastUsed = Main.timeForVisualEffects;
        if (thumbnail.Texture is null && thumbnail.Data != null && !thumbnail.Failed)
        {
            // Texture2D.FromStream uploads to the GPU, which must happen on the
            // game thread
            try
            {
                using var stream = new System.IO.MemoryStream(thumbnail.Data);
                thumbnail.Texture = Texture2D.FromStream(Main.instance.GraphicsDevice, stream);
            }
            catch
            {
                thumbnail.Failed = true;
            }

            // The bytes are dropped after one attempt, so a failed decode is not retried and this
            // URL returns null until the entry is evicted.
            thumbnail.Data = null;
        }

        return thumbnail.Texture;
    }

    private static void Fetch(string url, Thumbnail thumbnail)
    {
        Task.Run(() =>
        {
            _downloads.Wait();
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using var web = new WebClient();
                web.Headers[HttpRequestHeader.UserAgent] = "IxbeLia";
                thumbnail.Data = web.DownloadData(url);
            }
            catch
            {
                thumbnail.Failed = true;
            }
            finally
            {
                _downloads.Release();
            }
        });
    }

    public static void Update()
    {
        lock (_thumbnails)
        {
            if (_thumbnails.Count <= MaxKept) return;
            foreach (var entry in _thumbnails.OrderBy(t => t.Value.LastUsed)
                         .Take(_thumbnails.Count - MaxKept)
                         .ToList())
            {
                // never free one that was used within the last second
                if (Main.timeForVisualEffects - entry.Value.LastUsed < 60) continue;
                // Entries still downloading are kept, since their task still writes into them.
                if (entry.Value.Texture is null && entry.Value.Data is null && !entry.Value.Failed) continue;
                entry.Value.Texture?.Dispose();
                _thumbnails.Remove(entry.Key);
            }
        }
    }
}
