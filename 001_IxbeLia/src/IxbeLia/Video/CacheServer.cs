/*
 * Serves range caches over HTTP on the loopback address, so ffmpeg can open them by URL. Url
 * starts the listener on first use and gives each cache a name that stays the same across calls.
 * It records that name in Served, under Lock, with a weak reference to the cache and its content
 * type. A background thread accepts requests and gives each one its own thread. There Answer looks
 * the name up, waits for the cache's total length and parses any Range header. It then copies
 * bytes from the cache into the response until the range is sent or the cache returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using IxbeLia.Core;

namespace IxbeLia.Video
{
    /// <summary>
    /// A web server on this computer only, for ffmpeg: each range cache gets an address of its own,
    /// and ffmpeg's requests (ranges included) are answered from the cache, which fetches what it
    /// hasn't got yet, so a stream plays while it downloads.
    /// </summary>
    internal static class CacheServer
    {
        private static readonly object Lock = new object();
        private static HttpListener _listener;
        private static string _prefix;
        private static int _next;
        /// <summary>
        /// Maps a name to its cache and content type. Because the reference is weak, a cache nobody
        /// else holds can be collected; requests for its name then get 404.
        /// </summary>
        private static readonly Dictionary<string, (WeakReference<RangeCache> Cache, string Type)> Served =
            new Dictionary<string, (WeakReference<RangeCache>, string)>();
        /// <summary>
        /// Holds its keys weakly, so the name given to a cache does not keep that cache alive.
        /// Calling Url again for the same cache reuses the name and keeps its address.
        /// </summary>
        private static readonly ConditionalWeakTable<RangeCache, string> Names = new ConditionalWeakTable<RangeCache, string>();

        /// <summary>The address ffmpeg reads the cache from; the server starts with the first one.</summary>
        public static string Url(RangeCache cache, string contentType)
        {
            lock (Lock)
            {
                Start();
                if (!Names.TryGetValue(cache, out string name))
                {
                    // The counter makes each name unique, and eight hex digits of a new GUID are
                    // appended. The third cache named gets "3-" followed by eight hex digits.
                    name = (++_next).ToString(CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    Names.Add(cache, name);
                }
                // Rewritten on every call, so the latest content type is the one served. A null
                // type is sent as generic binary.
                Served[name] = (new WeakReference<RangeCache>(cache), contentType ?? "application/octet-stream");
                return _prefix + name;
            }
        }

        private static void Start()
        {
            // Runs only under Lock (Url takes it first), so two first calls cannot both create a
            // listener.
            if (_listener != null) return;
            // A free port, asked of the system, then listened on.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system choose a free port. The probe is stopped so that HttpListener
            // can take the same port.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _prefix = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "IxbeLia video cache server" }.Start();
        }

        private static void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is stopped or closed, which ends this loop
                // and its thread.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // One thread per request, so a read that waits for the download does not hold up
                // ffmpeg's other requests.
                new Thread(() => Answer(context)) { IsBackground = true, Name = "IxbeLia video cache request" }.Start();
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                // The path without its slashes is the name that Url appended to the prefix.
                string name = context.Request.Url.AbsolutePath.Trim('/');
                RangeCache cache = null;
                string type = null;
                lock (Lock)
                    if (Served.TryGetValue(name, out var served) && served.Cache.TryGetTarget(out cache))
                        type = served.Type;
                if (cache == null) { response.StatusCode = 404; return; }

                // The total length must be known before any header can be set, so the cache is
                // given a bounded wait (30000) to learn it.
                cache.WaitForLength(30000);
                long length = cache.Length;
                // With no usable Range header, the whole file is sent, from byte 0 to the last
                // byte.
                long from = 0, to = length - 1;
                var range = Regex.Match(context.Request.Headers["Range"] ?? "", @"bytes=(\d*)-(\d*)");
                // A bare "bytes=-" still matches the pattern but names no bytes, so it is handled
                // as if there were no Range header.
                bool partial = range.Success && (range.Groups[1].Length > 0 || range.Groups[2].Length > 0);
                if (partial)
                {
                    // A suffix range counts back from the end: "bytes=-500" on a 2000-byte file
                    // gives 1500 to 1999. A suffix longer than the file starts at 0.
                    if (range.Groups[1].Length == 0) from = Math.Max(0, length - long.Parse(range.Groups[2].Value));
                    else
                    {
                        from = long.Parse(range.Groups[1].Value);
                        // An end past the file is clipped: "bytes=100-99999" on 2000 bytes gives
                        // 100 to 1999.
                        if (range.Groups[2].Length > 0) to = Math.Min(to, long.Parse(range.Groups[2].Value));
                    }
                    // A start at or past the end, or after the requested end, cannot be served.
                    // The reply is 416 with the total length.
                    if (from >= length || from > to)
                    {
                        response.StatusCode = 416;
                        response.Headers["Content-Range"] = "bytes */" + length;
                        return;
                    }
                    response.StatusCode = 206;
                    response.Headers["Content-Range"] = "bytes " + from + "-" + to + "/" + length;
                }
                response.ContentType = type;
                response.Headers["Accept-Ranges"] = "bytes";
                // The exact body length is declared before the body is written. A HEAD request
                // stops here with headers only.
                response.ContentLength64 = to - from + 1;
                if (context.Request.HttpMethod == "HEAD") return;

                // Read from the cache, which waits for bytes it hasn't got; an answer of nothing
                // means the download failed or stopped.
                var buffer = new byte[256 * 1024];
                Stream output = response.OutputStream;
                for (long at = from; at <= to;)
                {
                    // Asks for no more than what is left of the range. The int cast holds because
                    // the count never exceeds the buffer's length.
                    int got = cache.Read(at, buffer, (int)Math.Min(buffer.Length, to - at + 1));
                    if (got <= 0) break;
                    output.Write(buffer, 0, got);
                    at += got;
                }
            }
            catch (HttpListenerException) { }
            catch (IOException)
            {
                // The stream's server didn't answer: ffmpeg is told so, unless the answer has begun.
                try { response.StatusCode = 502; } catch (Exception) { }
            }
            catch (Exception e) { ClientLog.LogException(e); }
            finally
            {
                // Runs on every path, including 404, 416 and errors, so ffmpeg's connection is
                // always ended. Close can itself throw if the client has already gone.
                try { response.Close(); } catch (Exception) { }
            }
        }
    }
}
