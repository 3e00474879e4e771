using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using IxbeLia.Core;

namespace IxbeLia.Video
{
	/// <summary>
	/// Downloads a file with HTTP range requests, writes it sparse on disk,
	/// and serves it as seekable IStream views. Reference-counted so several
	/// readers can share it.
	/// </summary>
	internal sealed class RangeCache
	{
		/// <summary>
		/// One flag in _have covers 256 KiB; a chunk counts only once all its bytes are on disk.
		/// </summary>
		private const int ChunkSize = 256 * 1024;
		/// <summary>
		/// At most 16 missing chunks are asked for in one request.
		/// </summary>
		private const int RequestSize = 4 * 1024 * 1024;
		/// <summary>
		/// Unless DownloadAll is set, only the 256 chunks from the reader onward are fetched.
		/// </summary>
		private const long ReadAhead = 64 * 1024 * 1024;
		/// <summary>
		/// Reads within the last 1 MiB are handled by FetchTail rather than by moving the main
		/// download.
		/// </summary>
		private const long TailSize = 1024 * 1024;

		private readonly string _url;
		private readonly Dictionary<string, string> _headers;
		private readonly Thread _thread;
		private FileStream _file;
		/// <summary>
		/// Stays empty until the size is known; the last chunk may be shorter than ChunkSize.
		/// </summary>
		private bool[] _have = new bool[0];
		private int _haveCount;
		private long _length = -1;
		private long _lastRead;
		private bool _restart;
		private volatile bool _stopped;
		/// <summary>
		/// The running request's byte range and how far it has written, or -1 when no request is
		/// running.
		/// </summary>
		private long _requestStart = -1;
		private long _requestEnd = -1;
		private long _requestDone = -1;
		private bool _tailFetching;
		private bool _tailFailed;

		public RangeCache(string url, Dictionary<string, string> headers, string filePath)
		{
			_url = url;
			_headers = headers ?? new Dictionary<string, string>();
			FilePath = filePath;
			_thread = new Thread(Run)
			{
				IsBackground = true,
				Name = "IxbeLia Video Download",
				Priority = ThreadPriority.BelowNormal
			};
			_thread.Start();
		}

		// Fetches the end of the file on its own, for a read in the tail
		// (such as an MP4 index at the end) that the running download has
		// not reached.
		private void FetchTail(long start)
		{
			// Left false on any early return or exception, which sets _tailFailed so later tail
			// reads restart the main download instead.
			bool ok = false;
			try
			{
				// start is chunk-aligned. For a 10,000,000-byte file it is 8,912,896 and data
				// holds 1,087,104 bytes.
				var end = _length - 1;
				var request = CreateRequest(start, end);
				var data = new byte[end - start + 1];
				using (var response = (HttpWebResponse)request.GetResponse())
				{
					if ((int)response.StatusCode != 206)
					{
						// The server ignored the range; don't download the
						// whole file just to get its end.
						request.Abort();
						return;
					}
					using (var stream = response.GetResponseStream())
					{
						int read = 0;
						while (read < data.Length && !_stopped)
						{
							int n = stream.Read(data, read, data.Length - read);
							if (n <= 0)
							{
								break;
							}
							read += n;
						}

						if (read < data.Length)
						{
							return;
						}
					}
				}

				// Under the lock because the download thread moves the same _file.Position.
				lock (_lock)
				{
					if (_file == null)
					{
						return;
					}
					_file.Position = start;
					_file.Write(data, 0, data.Length);
					// start is chunk-aligned and data runs to the last byte, so every chunk from
					// here to the end is now whole.
					for (int chunk = (int)(start / ChunkSize); chunk < _have.Length; chunk++)
					{
						if (!_have[chunk])
						{
							_have[chunk] = true;
							_haveCount++;
						}
					}
					ok = true;
				}
			}
			catch (Exception)
			{
				// Timed out or connection reset: fall back to downloading
				// from where the reader is.
			}
			finally
			{
				lock (_lock)
				{
					_tailFetching = false;
					_tailFailed = !ok;
					Monitor.PulseAll(_lock);
				}
			}
		}
		/// <summary>
		/// Guards _file, _have, _haveCount, _length and the request fields.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Starts at 1 for the creator.
		/// </summary>
		private int _references = 1;

		public string FilePath { get; }

		// Set by the download thread if it gives up, so readers can stop waiting.
		public string Error { get; private set; }

		// True while a reader is sitting inside Read() waiting for bytes that
		// are not on disk yet.
		public bool Waiting { get; private set; }

		// Keep the file on disk when the last reference is released.
		public bool KeepFile;

		// Download the whole file rather than only a window ahead of the reader.
		public volatile bool DownloadAll;

		// Reads report the edts boxes inside moov as "free" boxes; the file
		// on disk is left unchanged.
		public bool HideEditLists;

		// Positions of the type fields of the edts boxes found at the front
		// of the file.
		private List<long> _patches;

		// Total size of the file, or -1 until the server has said.
		public long Length
		{
			get { return _length; }
		}

		public bool Complete
		{
			get
			{
				lock (_lock)
				{
					// The _length check keeps the empty array from counting as complete before the
					// size is known.
					return _length >= 0 && _haveCount == _have.Length;
				}
			}
		}

		public float Progress
		{
			get
			{
				lock (_lock)
				{
					return _have.Length == 0 ? 0f : (float)_haveCount / _have.Length;
				}
			}
		}

		// Blocks until the total size is known, the download fails or the
		// timeout runs out.
		public void WaitForLength(int timeoutMs)
		{
			var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			lock (_lock)
			{
				while (_length < 0 && Error == null && !_stopped)
				{
					// Recomputed each pass because a pulse can end the wait early.
					int wait = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
					if (wait <= 0)
					{
						throw new IOException("The video server did not answer.");
					}
					Monitor.Wait(_lock, Math.Min(wait, 250));
				}
			}

			// Stopping before the size is known returns without throwing, with Length still -1.
			if (Error != null)
			{
				throw new IOException(Error);
			}
		}

		public void AddReference()
		{
			lock (_lock)
			{
				_references++;
			}
		}

		public void Release()
		{
			lock (_lock)
			{
				// Only the last release stops the download.
				if (--_references > 0)
				{
					return;
				}

				_stopped = true;
				Monitor.PulseAll(_lock);
			}

			// Let the download thread finish before closing the file.
			new Thread(() =>
			{
				// Waits at most 5 seconds. Fetch checks _file for null under the lock, so closing
				// it early is noticed.
				_thread.Join(5000);

				lock (_lock)
				{
					_file?.Dispose();
					_file = null;
				}

				// Readers may still hold the file for a moment, so retry
				// the delete a few times.
				for (int i = 0; i < 5; i++)
				{

					// Up to five attempts, one second apart; KeepFile is read each time.
					if (KeepFile || !File.Exists(FilePath))
					{
						break;
					}

					try
					{
						File.Delete(FilePath);
					}
					catch
					{
						Thread.Sleep(1000);
					}
				}
			})
			{
				IsBackground = true
			}.Start();
		}

		// Downloaded runs as fractions of the file, for a progress bar.
		public List<KeyValuePair<float, float>> Ranges()
		{
			var ranges = new List<KeyValuePair<float, float>>();
			lock (_lock)
			{
				int n = _have.Length;
				int i = 0;
				while (i < n)
				{
					if (!_have[i])
					{
						i++;
						continue;
					}

					int start = i;
					while (i < n && _have[i])
					{
						i++;
					}

					// For 400 chunks with chunks 100–199 present, this adds (0.25, 0.5).
					ranges.Add(new KeyValuePair<float, float>((float)start / n, (float)i / n));
				}
			}

			return ranges;
		}

		public View OpenView()
		{
			return new View(this);
		}

		// How many bytes at this position are already on disk going forward,
		// up to the end of the file.
		private long AvailableAt(long position)
		{
			if (_length < 0 || position >= _length)
			{
				return 0;
			}

			long until = position;
			int first = (int)(position / ChunkSize);
			while (first < _have.Length && _have[first])
			{
				first++;
				// Capped at _length for the short last chunk.
				until = Math.Min(_length, (long)first * ChunkSize);
			}

			// Bytes that have arrived but are not a full chunk yet still count.
			if (_requestStart >= 0 && until >= _requestStart && until < _requestDone)
			{
				until = _requestDone;
			}

			return until - position;
		}

		internal int Read(long position, byte[] buffer, int count)
		{
			while (true)
			{
				long fetchTail = -1;
				lock (_lock)
				{
					bool known = _length >= 0;
					// Returns once min(count, bytes left) are on disk. Once stopped or failed, it
					// returns whatever is there, possibly 0.
					if (_stopped || Error != null || (known && (position >= _length || AvailableAt(position) >= Math.Min((long)count, _length - position))))
					{
						Waiting = false;
						if (known && position < _length - TailSize)
						{
							// Reads in the tail don't move where the
							// download continues from.
							_lastRead = position;
						}

						return Copy(position, buffer, count);
					}

					// A read outside the running request restarts the
					// download there, except in the tail of the file, which
					// is fetched on its own.
					bool within = _requestStart >= 0 && position >= _requestStart && position <= _requestEnd;
					if (!within && known && position >= _length - TailSize && !_tailFailed)
					{
						// Only one tail fetch runs at a time; other tail readers wait for its
						// pulse.
						if (!_tailFetching)
						{
							_tailFetching = true;
							// Rounded down to a chunk boundary so whole chunks can be marked.
							// Example: for 10,000,000 bytes, 8,951,424 becomes 8,912,896.
							fetchTail = Math.Max(0, _length - TailSize) / ChunkSize * ChunkSize;
						}
					}
					else
					{
						if (!within)
						{
							_restart = true;
						}

						_lastRead = position;
					}

					if (fetchTail < 0)
					{
						Waiting = true;
						// The 200 ms limit makes it re-check even if no pulse comes.
						Monitor.Wait(_lock, 200);
						continue;
					}
				}

				// Runs on the reader's thread outside the lock; the read blocks for the whole
				// request.
				FetchTail(fetchTail);
			}
		}

		// Only called with _lock held.
		private int Copy(long position, byte[] buffer, int count)
		{
			if (_file == null || _length < 0 || position >= _length)
			{
				return 0;
			}

			// May copy fewer than count bytes; callers advance by what is returned.
			int take = (int)Math.Min((long)count, AvailableAt(position));
			_file.Position = position;
			int copied = 0;
			while (copied < take)
			{
				int n = _file.Read(buffer, copied, take - copied);
				if (n <= 0)
				{
					break;
				}
				copied += n;
			}

			if (HideEditLists)
			{
				FindPatches();
				// _patches stays null until enough of the front is on disk, so later reads try
				// again.
				foreach (long tag in _patches ?? new List<long>())
				{
					for (int i = 0; i < 4; i++)
					{
						// The tag offset is turned into an index into this buffer; only bytes
						// inside the copied range are changed.
						long at = tag + i - position;
						if (at >= 0 && at < copied)
						{
							buffer[at] = (byte)"free"[i];
						}
					}
				}
			}

			return copied;
		}

		private void FindPatches()
		{
			if (_patches != null)
			{
				return;
			}

			// Only the first couple of megabytes are searched.
			long limit = Math.Min(_length, 2 * 1024 * 1024);
			int want = (int)Math.Min(AvailableAt(0), 2 * 1024 * 1024);
			if (want < 16)
			{
				return;
			}

			var front = new byte[want];
			_file.Position = 0;
			int copied = 0;
			while (copied < want)
			{
				int n = _file.Read(front, copied, want - copied);
				if (n <= 0)
				{
					break;
				}
				copied += n;
			}

			// Walk the top-level boxes to moov, then its trak boxes and
			// their edts boxes.
			long at = 0;
			var found = new List<long>();
			bool sawMoov = false;
			while (at + 8 <= copied)
			{
				long size = BoxSize(front, at, copied, out int header);
				string type = BoxType(front, at);
				// A size of 0 (box runs to end of file) or any size below the header ends the
				// walk.
				if (size < 8)
				{
					break;
				}

				if (type == "moov")
				{
					// Returns without setting _patches, so a later read retries, when the
					// file read came up short or more of the searched front may still arrive.
					if (at + size > copied && (copied < want || want < limit))
					{
						return;
					}
					sawMoov = true;

					// The type is reported as "free" rather than the box
					// being removed, so every byte after it stays where it is.
					foreach (long track in Children(front, at + header, Math.Min(copied, at + size), "trak"))
					{
						long trackSize = BoxSize(front, track, copied, out int trackHeader);
						foreach (long edts in Children(front, track + trackHeader, Math.Min(copied, track + trackSize), "edts"))
						{
							// Skips the 4-byte size field to reach the type.
							found.Add(edts + 4);
						}
					}
					// Only the first moov is searched.
					break;
				}

				at += size;
			}

			// moov may still lie in the part of the searched front not on disk yet.
			if (!sawMoov && at < limit && copied < limit)
			{
				return;
			}

			_patches = found;
		}

		private static IEnumerable<long> Children(byte[] data, long from, long to, string type)
		{
			long pos = from;
			while (pos + 8 <= to)
			{
				long size = BoxSize(data, pos, to, out int header);
				if (size < 8)
				{
					yield break;
				}

				if (BoxType(data, pos) == type)
				{
					yield return pos;
				}

				pos += size;
			}
		}

		private static long BoxSize(byte[] data, long pos, long end, out int headerLength)
		{
			headerLength = 8;
			// Big-endian 32-bit size.
			long size = ((long)data[pos] << 24) | ((long)data[pos + 1] << 16) | ((long)data[pos + 2] << 8) | data[pos + 3];
			// A size of 1 means a 64-bit size follows the type, making the header 16 bytes.
			if (size == 1 && pos + 16 <= end)
			{
				headerLength = 16;
				size = 0;
				for (int i = 0; i < 8; i++)
				{
					size = (size << 8) | data[pos + 8 + i];
				}
			}
			return size;
		}

		private static string BoxType(byte[] data, long pos)
		{
			return new string(new[] { (char)data[pos + 4], (char)data[pos + 5], (char)data[pos + 6], (char)data[pos + 7] });
		}

		private void Run()
		{
			int attempts = 0;
			var buffer = new byte[64 * 1024];
			while (!_stopped)
			{
				long start, end;
				lock (_lock)
				{
					if (_length >= 0)
					{
						// First hole at or after where the reader is now,
						// extended to a whole request at once.
						int chunk = NextMissing();
						if (chunk < 0)
						{
							Monitor.Wait(_lock, 300);
							continue;
						}

						start = (long)chunk * ChunkSize;
						int last = chunk;
						// Example: chunk 10 with the following chunks missing extends to chunk 25,
						// so end = 26 × 262,144 − 1.
						while (last + 1 < _have.Length && !_have[last + 1] && (long)(last + 1 - chunk) * ChunkSize < RequestSize)
						{
							last++;
						}

						end = Math.Min(_length, (long)(last + 1) * ChunkSize) - 1;
					}
					else
					{
						start = 0;
						// Size not known yet: ask for the start of the file.
						end = RequestSize - 1;
					}

					// Cleared before fetching, so a read during the new request can set it again.
					_restart = false;
				}

				try
				{
					Fetch(start, end, buffer);
					attempts = 0;
				}
				catch (WebException ex) when (!_stopped)
				{
					var response = ex.Response as HttpWebResponse;
					int status = response == null ? 0 : (int)response.StatusCode;
					// 403, 404 and 410 fail at once. Other errors get up to six tries, waiting
					// 0.5, 1, 1.5, 2 and 2.5 s between them.
					if (++attempts >= 6 || status == 403 || status == 404 || status == 410)
					{
						Fail(status == 403 || status == 410 ? "The video link expired or was refused (" + status + "). Play it again." : "Download failed: " + ex.Message);
						return;
					}
					Thread.Sleep(500 * attempts);
				}
				catch (Exception ex) when (!_stopped)
				{
					if (DiskFull(ex))
					{
						Fail("Not enough free disk space for the video (free some space on " + Path.GetPathRoot(FilePath) + ").");
						return;
					}
					if (++attempts >= 6)
					{
						Fail("Download failed: " + ex.Message);
						ClientLog.LogException(ex);
						return;
					}
					Thread.Sleep(500 * attempts);
				}
				catch
				{
					return;
				}
			}
		}

		private static bool DiskFull(Exception ex)
		{
			// The low 16 bits of HResult hold the Win32 error code.
			int code = ex.HResult & 0xFFFF;
			return ex is IOException && (code == 112 || code == 39); // ERROR_DISK_FULL / ERROR_HANDLE_DISK_FULL
		}

		private void Fail(string message)
		{
			lock (_lock)
			{
				Error = message;
				Monitor.PulseAll(_lock);
			}
		}

		// Only called with _lock held.
		private int NextMissing()
		{
			// The reader's chunk, clamped to the array.
			int around = (int)Math.Min(_have.Length, Math.Max(0, _lastRead / ChunkSize));

			int limit = DownloadAll ? _have.Length : (int)Math.Min(_have.Length, around + ReadAhead / ChunkSize);
			for (int i = around; i < limit; i++)
			{
				if (!_have[i])
				{
					return i;
				}
			}

			// Holes behind the reader are only filled when the whole file
			// is wanted.
			if (!DownloadAll)
			{
				return -1;
			}

			for (int i = 0; i < around; i++)
			{
				if (!_have[i])
				{
					return i;
				}
			}

			return -1;
		}

		private HttpWebRequest CreateRequest(long start, long end)
		{
			// Adds TLS 1.2 to the process-wide setting, keeping protocols already enabled.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

			var request = (HttpWebRequest)WebRequest.Create(_url);
			request.Timeout = 20000;
			request.ReadWriteTimeout = 20000;
			// No decompression, so response bytes map directly to file offsets.
			request.AutomaticDecompression = DecompressionMethods.None;
			// Allows at least 16 connections to the host, so a tail fetch can run alongside the
			// main download.
			request.ServicePoint.ConnectionLimit = Math.Max(request.ServicePoint.ConnectionLimit, 16);

			foreach (var pair in _headers)
			{
				SetHeader(request, pair.Key, pair.Value);
			}

			request.AddRange(start, end);
			return request;
		}

		internal static void SetHeader(HttpWebRequest request, string name, string value)
		{
			switch (name.ToLowerInvariant())
			{
				case "user-agent": request.UserAgent = value; return;
				case "accept": request.Accept = value; return;
				case "referer": request.Referer = value; return;
				// These are set by the request itself (Range via AddRange) and are skipped.
				case "connection": case "host": case "range": case "content-length": return;
			}

			try
			{
				request.Headers[name] = value;
			}
			catch
			{
				// Some headers can only be set through the named properties.
			}
		}

		private void Fetch(long start, long end, byte[] buffer)
		{
			var request = CreateRequest(start, end);
			using (var response = (HttpWebResponse)request.GetResponse())
			{
				// On a 200 the server sent the whole file, so writing starts at 0 whatever was
				// asked for.
				bool partial = (int)response.StatusCode == 206;
				// Content-Range gives the total after the slash. A 200 without Content-Length
				// gives -1 and fails below.
				long total = partial ? ParseTotal(response.Headers["Content-Range"]) : response.ContentLength;
				long writePos = partial ? start : 0;

				lock (_lock)
				{
					if (_length < 0)
					{
						if (total <= 0)
						{
							throw new IOException("The server did not say how big the video is.");
						}
						Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
						// Other handles may read, write or delete the file while it is open.
						_file = new FileStream(FilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);

						// NTFS holds big empty files by recording holes
						// rather than writing that many zeros, so only the
						// part that has arrived ever takes space on disk.
						if (HostOS.IsWindows)
						{
							// The result is ignored; if it fails, the file works the same but
							// takes full space.
							DeviceIoControl(_file.SafeFileHandle, FsctlSetSparse, IntPtr.Zero, 0, IntPtr.Zero, 0, out _, IntPtr.Zero);
						}

						// Full size up front, so any part can be written
						// where it belongs as it arrives.
						_file.SetLength(total);
						// Rounds up: 1,000,000 bytes gives 4 chunks, the last holding 213,568
						// bytes.
						_have = new bool[(total + ChunkSize - 1) / ChunkSize];
						_length = total;
						// Wakes WaitForLength.
						Monitor.PulseAll(_lock);
					}

					_requestStart = writePos;
					_requestEnd = partial ? end : _length - 1;
					_requestDone = writePos;
				}

				using (var stream = response.GetResponseStream())
				{
					try
					{
						while (!_stopped)
						{
							int n = stream.Read(buffer, 0, buffer.Length);
							if (n <= 0)
							{
								break;
							}

							lock (_lock)
							{
								if (_file == null || _stopped)
								{
									break;
								}

								// Bytes past the declared size are dropped.
								if (writePos + n > _length)
								{
									n = (int)(_length - writePos);
								}

								_file.Position = writePos;
								_file.Write(buffer, 0, n);
								long from = writePos;
								writePos += n;
								_requestDone = writePos;

								for (int chunk = (int)(from / ChunkSize); chunk < _have.Length && (long)chunk * ChunkSize < writePos; chunk++)
								{
									long chunkStart = (long)chunk * ChunkSize;
									long chunkEnd = Math.Min(_length, chunkStart + ChunkSize);

									// Only count a chunk that this request
									// wrote whole.
									if (!_have[chunk] && chunkEnd <= writePos && chunkStart >= _requestStart)
									{
										_have[chunk] = true;
										_haveCount++;
									}
								}

								Monitor.PulseAll(_lock);
								// On _restart, Run picks a new start from where the reader is.
								if (_restart || writePos >= _length)
								{
									break;
								}
							}
						}
					}
					finally
					{
						// Bytes of an unfinished chunk stop counting once the
						// request is over.
						lock (_lock)
						{
							_requestStart = -1;
							_requestEnd = -1;
							_requestDone = -1;
						}

						// Aborts so disposing the response doesn't read the rest of the body.
						if (_restart || _stopped)
						{
							request.Abort();
						}
					}
				}
			}
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool DeviceIoControl(SafeFileHandle device, int code, IntPtr input, int inputSize, IntPtr output, int outputSize, out int returned, IntPtr overlapped);
		private const int FsctlSetSparse = 0x000900C4;

		// "Content-Range: bytes 0-262143/104857600"
		private static long ParseTotal(string contentRange)
		{
			// A missing header, or a total that is not a number such as "*", gives -1.
			int slash = contentRange?.LastIndexOf('/') ?? -1;
			return slash < 0 || !long.TryParse(contentRange.Substring(slash + 1), out long total) ? -1 : total;
		}

		// A seekable, read-only stream over the file; each view keeps its
		// own position.
		[ComVisible(true)]
		internal sealed class View : IStream
		{
			private readonly RangeCache _cache;
			private long _position;

			internal View(RangeCache cache)
			{
				_cache = cache;
			}

			public void Read(byte[] pv, int cb, IntPtr pcbRead)
			{
				int read = _cache.Read(_position, pv, cb);
				_position += read;
				if (pcbRead != IntPtr.Zero)
				{
					Marshal.WriteInt32(pcbRead, read);
				}
			}

			public void Write(byte[] pv, int cb, IntPtr pcbWritten)
			{
				throw new UnauthorizedAccessException();
			}

			public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
			{
				// Origins 0, 1 and 2 are from the start, the current position and the end. The end
				// counts as 0 until the size is known, and the result is never below 0.
				long origin = dwOrigin == 1 ? _position : dwOrigin == 2 ? Math.Max(0, _cache.Length) : 0;
				_position = Math.Max(0, origin + dlibMove);
				if (plibNewPosition != IntPtr.Zero)
				{
					Marshal.WriteInt64(plibNewPosition, _position);
				}
			}

			public void SetSize(long libNewSize) { throw new NotSupportedException(); }
			public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
			/// <summary>
			/// Nothing is ever written, so there is nothing to commit or revert.
			/// </summary>
			public void Commit(int grfCommitFlags) { }
			public void Revert() { }
			public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
			public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
			public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
			{
				// cbSize is 0 until the size is known.
				pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { type = 2 /* STGTY_STREAM */, cbSize = Math.Max(0, _cache.Length) };
			}
			public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm)
			{
				// The clone starts at this position and then moves on its own over the same cache.
				ppstm = new View(_cache) { _position = _position };
			}
		}
	}
}
