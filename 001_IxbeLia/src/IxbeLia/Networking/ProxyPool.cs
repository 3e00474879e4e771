/*
 * Keeps a pool of proxy servers. A background loop downloads address lists from the enabled
 * sources and merges new hosts into a keyed table guarded by one lock. It feeds them to tester
 * threads through two queues, and servers that have ever succeeded go to the retest queue, which
 * is drained ahead of untested ones. Workers test each server through ProxyTunnel.Test and record
 * the result on the server, and readers get a ranked view rebuilt at most every half second.
 * Servers with a success are cached to JSON, loaded before the first test pass and rewritten after
 * changes; Start launches all threads once, and Refresh and Reset call it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IxbeLia.Core;
using Newtonsoft.Json;

namespace IxbeLia.Networking {
	public static partial class ProxyPool {
		/// <summary>
		/// Once this many servers are working, workers stop pulling untested servers from the main
		/// queue, while the retest queue keeps draining.
		/// </summary>
		public const int Target = 250;
		/// <summary>
		/// Number of tester threads started; Allowed lets only the lowest indices actually test.
		/// </summary>
		const int Workers = 48;

		public sealed class Source {
			public string Name;
			public string Url;
			public ProxyProtocol Protocol;
			/// <summary>
			/// Mixed lists carry a scheme on each line, which overrides Protocol; lines without a
			/// recognized scheme are skipped.
			/// </summary>
			public bool Mixed;
			public bool Enabled = true;
			/// <summary>
			/// Count of valid, unblocked addresses matched in the last download, including ones
			/// already known.
			/// </summary>
			public int Downloaded;
			/// <summary>
			/// Message of the last failed download, cleared on the next success.
			/// </summary>
			public string Error;
		}
		public static readonly List<Source> Sources = new List<Source>() {
			new Source() { Name = "hideip.me (zloi-user)", Protocol = ProxyProtocol.Socks5, Url = "https://raw.githubusercontent.com/zloi-user/hideip.me/main/socks5.txt" },
			new Source() { Name = "ProxyScrape SOCKS4", Protocol = ProxyProtocol.Socks4, Url = "https://api.proxyscrape.com/v4/free-proxy-list/get?request=display_proxies&protocol=socks4&proxy_format=ipport&format=text" },
			new Source() { Name = "ProxyScrape SOCKS5", Protocol = ProxyProtocol.Socks5, Url = "https://api.proxyscrape.com/v4/free-proxy-list/get?request=display_proxies&protocol=socks5&proxy_format=ipport&format=text" },
			new Source() { Name = "monosans HTTP", Protocol = ProxyProtocol.Http, Url = "https://raw.githubusercontent.com/monosans/proxy-list/main/proxies/http.txt" },
			new Source() { Name = "jetkai SOCKS5", Protocol = ProxyProtocol.Socks5, Url = "https://raw.githubusercontent.com/jetkai/proxy-list/main/online-proxies/txt/proxies-socks5.txt" },
			new Source() { Name = "monosans SOCKS4", Protocol = ProxyProtocol.Socks4, Url = "https://raw.githubusercontent.com/monosans/proxy-list/main/proxies/socks4.txt" },
			new Source() { Name = "monosans SOCKS5", Protocol = ProxyProtocol.Socks5, Url = "https://raw.githubusercontent.com/monosans/proxy-list/main/proxies/socks5.txt" },
			new Source() { Name = "ProxyScrape HTTP", Protocol = ProxyProtocol.Http, Url = "https://api.proxyscrape.com/v4/free-proxy-list/get?request=display_proxies&protocol=http&proxy_format=ipport&format=text" },
			new Source() { Name = "TheSpeedX SOCKS4", Protocol = ProxyProtocol.Socks4, Url = "https://raw.githubusercontent.com/TheSpeedX/SOCKS-List/master/socks4.txt" },
			new Source() { Name = "TheSpeedX SOCKS5", Protocol = ProxyProtocol.Socks5, Url = "https://raw.githubusercontent.com/TheSpeedX/SOCKS-List/master/socks5.txt" },
			new Source() { Name = "TheSpeedX HTTP", Protocol = ProxyProtocol.Http, Url = "https://raw.githubusercontent.com/TheSpeedX/SOCKS-List/master/http.txt" },
			new Source() { Name = "dpangestuw SOCKS5", Protocol = ProxyProtocol.Socks5, Url = "https://raw.githubusercontent.com/dpangestuw/Free-Proxy/main/socks5_proxies.txt" },
			new Source() { Name = "r00tee SOCKS5", Protocol = ProxyProtocol.Socks5, Url = "https://raw.githubusercontent.com/r00tee/Proxy-List/main/Socks5.txt" },
			new Source() { Name = "proxifly (all)", Protocol = ProxyProtocol.Socks5, Mixed = true, Url = "https://raw.githubusercontent.com/proxifly/free-proxy-list/main/proxies/all/data.txt" },
			new Source() { Name = "hookzof SOCKS5", Protocol = ProxyProtocol.Socks5, Url = "https://raw.githubusercontent.com/hookzof/socks5_list/master/proxy.txt" },
		};
		/// <summary>
		/// Host prefixes compared ordinally against the start of each address; matching hosts are
		/// dropped from downloads and from the loaded cache, and empty prefixes are ignored.
		/// </summary>
		public static List<string> Blocked = new List<string>() { "45.74." };

		/// <summary>
		/// Guards _all, _queued, _dirty and the servers' counters; the queues themselves are
		/// concurrent.
		/// </summary>
		static readonly object _lock = new object();
		static readonly Dictionary<string, ProxyServer> _all = new Dictionary<string, ProxyServer>();
		static readonly ConcurrentQueue<ProxyServer> _queue = new ConcurrentQueue<ProxyServer>();
		/// <summary>
		/// Servers that have succeeded before; workers take from here first and regardless of
		/// Enough.
		/// </summary>
		static readonly ConcurrentQueue<ProxyServer> _retest = new ConcurrentQueue<ProxyServer>();
		/// <summary>
		/// Keys currently waiting in either queue, so a server is queued at most once until a
		/// worker picks it up.
		/// </summary>
		static readonly HashSet<string> _queued = new HashSet<string>();

		static bool _started;
		/// <summary>
		/// Set from other threads and consumed by Loop on its next one-second tick.
		/// </summary>
		static volatile bool _refreshWanted;
		/// <summary>
		/// Tests in progress, changed by workers with Interlocked and counted in Waiting.
		/// </summary>
		static volatile int _running;
		static int _testsDone;
		static DateTime _lastSave = DateTime.Now;
		static bool _dirty;

		public static string Activity { get; private set; }
		public static DateTime ListsUpdated { get; private set; } = DateTime.MinValue;
		public static bool Paused;
		public static volatile bool PlayingOnline;
		public static bool CanTest { get; private set; } = true;

		static string Folder { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "Proxy"); } }
		static string CachePath { get { return Path.Combine(Folder, "Pool.json"); } }

		/// <summary>
		/// Runs once per process: one loop thread, Workers tester threads each given its own index,
		/// and one Locate thread, all as background threads so they don't keep the process alive.
		/// </summary>
		public static void Start() {
			if (_started) {
				return;
			}
			_started = true;
			Proxy.EnsureLoaded();
			new Thread(Loop, 262144) { IsBackground = true, Name = "BellatroProxy pool", Priority = ThreadPriority.BelowNormal }.Start();
			for (int a = 0; a < Workers; a++) {
				int index = a;
				new Thread(() => Work(index), 131072) { IsBackground = true, Name = "BellatroProxy test " + a, Priority = ThreadPriority.BelowNormal }.Start();
			}
			new Thread(Locate, 131072) { IsBackground = true, Name = "BellatroProxy locate", Priority = ThreadPriority.BelowNormal }.Start();
		}

		public static void Refresh() {
			Start();
			_refreshWanted = true;
		}

		/// <summary>
		/// Puts every working server back up for testing; servers already queued are skipped by
		/// Enqueue.
		/// </summary>
		public static void RetestWorking() {
			lock (_lock) {
				foreach (ProxyServer server in _all.Values.Where(s => s.Working)) {
					Enqueue(server);
				}
			}
		}

		/// <summary>
		/// Servers that just became working with no country, consumed by the Locate thread.
		/// </summary>
		static readonly ConcurrentQueue<ProxyServer> _toLocate = new ConcurrentQueue<ProxyServer>();

		static void Loop() {
			try {
				// The cache is loaded first, then a reachability check that gates all testing
				// through Allowed; previously successful servers are queued best score first so
				// known-good ones are rechecked early.
				LoadCache();
				CanTest = ProxyTunnel.TestServerReachable();
				lock (_lock) {
					foreach (ProxyServer server in _all.Values.Where(s => s.Successes > 0).OrderBy(s => s.Score)) {
						Enqueue(server);
					}
				}
			} catch (Exception exception) {
				ClientLog.LogOnce(exception);
			}
			DateTime retest = DateTime.Now;
			while (true) {
				try {
					// Lists are fetched on the first pass, on request, or when older than 45
					// minutes; a failed reachability check is retried here so testing can resume
					// after a refresh.
					if (_refreshWanted || ListsUpdated == DateTime.MinValue || (DateTime.Now - ListsUpdated).TotalMinutes > 45) {
						_refreshWanted = false;
						if (!CanTest) {
							CanTest = ProxyTunnel.TestServerReachable();
						}
						Download();
					}
					// Every six minutes, working servers not tested in the last five are queued
					// again so dead ones drop out.
					if ((DateTime.Now - retest).TotalMinutes >= 6) {
						retest = DateTime.Now;
						lock (_lock) {
							foreach (ProxyServer server in _all.Values.Where(s => s.Working && (DateTime.Now - s.LastTest).TotalMinutes >= 5)) {
								Enqueue(server);
							}
						}
					}
					// The untested queue only counts as activity while the pool is short of
					// Target, matching what workers actually take.
					Activity = _retest.Count > 0 || _running > 0 || (_queue.Count > 0 && !Enough) ? "Testing proxies" : null;
					// Saves are batched: at most once per 20 seconds, and only after some change.
					if (_dirty && (DateTime.Now - _lastSave).TotalSeconds > 20) {
						SaveCache();
					}
				} catch (Exception exception) {
					ClientLog.LogOnce(exception);
				}
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// How many worker indices may test: none when paused or when the test server was
		/// unreachable, 6 while playing online, otherwise all of them.
		/// </summary>
		static int Allowed {
			get {
				if (Paused || !CanTest) {
					return 0;
				}
				if (PlayingOnline) {
					return 6;
				}
				return Workers;
			}
		}

		static void Work(int index) {
			while (true) {
				try {
					ProxyServer server = null;
					// An index at or above Allowed idles; otherwise the retest queue is tried
					// first, then the main queue only while the pool is not Enough. Example: while
					// PlayingOnline, workers 6 to 47 just sleep.
					if (index >= Allowed || !_retest.TryDequeue(out server) && (Enough || !_queue.TryDequeue(out server))) {
						Thread.Sleep(400);
						continue;
					}
					// The decrement sits in finally so a throwing test doesn't leave _running
					// inflated.
					Interlocked.Increment(ref _running);
					try {
						Test(server);
					} finally {
						Interlocked.Decrement(ref _running);
					}
				} catch (Exception exception) {
					ClientLog.LogOnce(exception);
					Thread.Sleep(1000);
				}
			}
		}

		static void Test(ProxyServer server) {
			lock (_lock) {
				// Removing the key first lets the server be queued again while its test runs.
				_queued.Remove(server.Key);
			}
			// A positive millisecond result is a success; anything else is counted as a failure.
			int ms = ProxyTunnel.Test(server, 5000);
			bool wasWorking = server.Working;
			lock (_lock) {
				server.CountTest(ms > 0, ms);
				_dirty = true;
				_testsDone++;
			}
			// A first success is confirmed at once, since Working needs two successes; a server
			// passing both becomes working in one pass.
			if (ms > 0 && server.Successes == 1) {
				int again = ProxyTunnel.Test(server, 5000);
				lock (_lock) {
					server.CountTest(again > 0, again);
				}
			}
			// Only a change into Working queues a country lookup, and only when no country is
			// known.
			if (server.Working && !wasWorking && server.Country.Length == 0) {
				_toLocate.Enqueue(server);
			}
		}

		/// <summary>
		/// Callers hold _lock, since _queued is a plain HashSet.
		/// </summary>
		static void Enqueue(ProxyServer server) {
			if (!_queued.Add(server.Key)) {
				return;
			}
			(server.Successes > 0 ? _retest : _queue).Enqueue(server);
		}

		static readonly Regex _line = new Regex(@"(?:([A-Za-z0-9]+)://)?(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}):(\d{2,5})");

		static void Download() {
			// Adds TLS 1.2 to whatever protocols are already allowed.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
			List<Source> sources = Sources.Where(s => s.Enabled).ToList();
			int added = 0;
			for (int a = 0; a < sources.Count; a++) {
				Source source = sources[a];
				Activity = "Downloading lists " + (a + 1) + "/" + sources.Count;
				string text;
				try {
					// A failing source records its message and is skipped; the remaining sources
					// still download.
					text = DownloadText(Mirrored(source.Url), 25000);
					source.Error = null;
				} catch (Exception exception) {
					source.Error = exception.Message;
					continue;
				}
				int found = 0;
				List<ProxyServer> fresh = new List<ProxyServer>();
				foreach (Match match in _line.Matches(text)) {
					ProxyProtocol protocol = source.Protocol;
					if (source.Mixed) {
						// список со всеми протоколами в одном файле: берём протокол со строки
						string scheme = match.Groups[1].Value.ToLowerInvariant();
						// StartsWith lets socks5h and socks4a map to their base protocol.
						if (scheme.StartsWith("socks5")) {
							protocol = ProxyProtocol.Socks5;
						} else if (scheme.StartsWith("socks4")) {
							protocol = ProxyProtocol.Socks4;
						} else if (scheme == "http" || scheme == "https") {
							protocol = ProxyProtocol.Http;
						} else {
							continue;
						}
					}
					string host = match.Groups[2].Value;
					if (IsBlocked(host)) {
						continue;
					}
					if (!int.TryParse(match.Groups[3].Value, out int port) || port <= 0 || port > 65535) {
						continue;
					}
					found++;
					ProxyServer server = new ProxyServer() { Host = host, Port = port, Protocol = protocol, Source = source.Name };
					lock (_lock) {
						if (_all.TryGetValue(server.Key, out ProxyServer known)) {
							// A known server is requeued only if never tested, or if it is failing
							// and was last tested over 30 minutes ago, so repeats across lists
							// don't trigger retests.
							if (!known.Tested || (known.Strikes > 0 && (DateTime.Now - known.LastTest).TotalMinutes > 30)) {
								fresh.Add(known);
							}
						} else {
							_all[server.Key] = server;
							fresh.Add(server);
							added++;
						}
					}
				}
				source.Downloaded = found;
				// Queued per source right after parsing, so workers start on early lists while
				// later ones download.
				lock (_lock) {
					foreach (ProxyServer server in fresh) {
						Enqueue(server);
					}
				}
			}
			ListsUpdated = DateTime.Now;
			Activity = null;
			lock (_lock) {
				// Above 60000 entries, tested servers that never succeeded are pruned; untested
				// ones and any with a success stay.
				if (_all.Count > 60000) {
					foreach (string key in _all.Where(p => p.Value.Successes == 0 && p.Value.Tested).Select(p => p.Key).ToList()) {
						_all.Remove(key);
					}
				}
			}
		}

		/// <summary>
		/// One timeout covers both the response and the reading of the body, which is decoded as
		/// UTF-8.
		/// </summary>
		static string DownloadText(string url, int timeoutMs) {
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = timeoutMs;
			request.ReadWriteTimeout = timeoutMs;
			request.UserAgent = "IxbeLia/" + ClientInfo.FullVersion;
			request.AutomaticDecompression = HostOS.HttpDecompression;
			using (WebResponse response = request.GetResponse())
			using (StreamReader read = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
				return read.ReadToEnd();
			}
		}

		public static bool IsBlocked(string host) {
			// Reads the field once so a replacement of the list during the check doesn't change
			// what is scanned.
			List<string> blocked = Blocked;
			return blocked != null && blocked.Any(prefix => prefix.Length > 0 && host.StartsWith(prefix, StringComparison.Ordinal));
		}

		public static int KnownCount {
			get {
				lock (_lock) {
					return _all.Count;
				}
			}
		}

		// всё выше крутится много раз в секунду, а пересчитывать пул под локом незачем
		sealed class Snapshot {
			public List<ProxyServer> Working;
			public List<CountryInfo> Countries;
			public int Tested;
			/// <summary>
			/// TickCount at build time; the age is taken by subtraction, which still comes out
			/// right across tick counter wraparound.
			/// </summary>
			public int At;
		}
		static Snapshot _snapshot;

		/// <summary>
		/// Rebuilt at most every 500 ms, and concurrent callers may each rebuild, with the last
		/// write kept. Working is sorted by Score, lowest first, and countries group working
		/// servers with a known code, keeping the best ping and best reliability of each group.
		/// </summary>
		static Snapshot Current {
			get {
				Snapshot cached = _snapshot;
				if (cached != null && Environment.TickCount - cached.At < 500) {
					return cached;
				}
				lock (_lock) {
					List<ProxyServer> working = _all.Values.Where(s => s.Working).OrderBy(s => s.Score).ToList();
					cached = new Snapshot() {
						Working = working,
						Tested = _all.Values.Count(s => s.Tested),
						Countries = working.Where(s => s.Country.Length > 0).GroupBy(s => s.Country).Select(g => new CountryInfo() { Code = g.Key, Name = g.First().CountryName, Servers = g.Count(), BestPing = g.Min(s => s.Ping), Reliability = g.Max(s => s.Reliability) }).ToList(),
						At = Environment.TickCount
					};
				}
				_snapshot = cached;
				return cached;
			}
		}
		public static int TestedCount { get { return Current.Tested; } }
		public static int WorkingCount { get { return Current.Working.Count; } }
		/// <summary>
		/// Counts queued and running tests the way workers see them: untested entries are left out
		/// once Enough.
		/// </summary>
		public static int Waiting { get { return _retest.Count + (Enough ? 0 : _queue.Count) + _running; } }
		public static bool Enough { get { return WorkingCount >= Target; } }

		/// <summary>
		/// Lowest scores first, filtered by exact country code when one is given; max caps the
		/// count.
		/// </summary>
		public static List<ProxyServer> Best(string country = null, int max = int.MaxValue) {
			return Current.Working.Where(s => country == null || s.Country == country).Take(max).ToList();
		}

		public sealed class CountryInfo {
			public string Code;
			public string Name;
			public int Servers;
			public int BestPing;
			public float Reliability;
		}
		public static List<CountryInfo> Countries() {
			// Returns a new list so callers can't alter the shared snapshot list.
			return Current.Countries.ToList();
		}

		public static ProxyServer Find(string key) {
			lock (_lock) {
				return key != null && _all.TryGetValue(key, out ProxyServer server) ? server : null;
			}
		}

		/// <summary>
		/// Feeds results from real use into a known server's counters; a failure passes 0 ms, and
		/// servers not in the pool are ignored.
		/// </summary>
		public static void Report(ProxyServer server, bool ok, int ms) {
			lock (_lock) {
				if (_all.TryGetValue(server.Key, out ProxyServer known)) {
					known.CountTest(ok, ok ? ms : 0);
					_dirty = true;
				}
			}
		}

		/// <summary>
		/// Tests one server on the thread pool, outside the workers, Allowed and the queues; unlike
		/// Test it doesn't mark the cache dirty.
		/// </summary>
		public static void TestNow(ProxyServer server) {
			ThreadPool.QueueUserWorkItem(delegate {
				int ms = ProxyTunnel.Test(server, 5000);
				lock (_lock) {
					server.CountTest(ms > 0, ms);
				}
				if (ms > 0 && server.Country.Length == 0) {
					_toLocate.Enqueue(server);
				}
			});
		}

		/// <summary>
		/// Drops all known servers and queued work, then forces a new download; setting dirty lets
		/// the next save overwrite the cache.
		/// </summary>
		public static void Reset() {
			lock (_lock) {
				_all.Clear();
				_queued.Clear();
				while (_retest.TryDequeue(out _)) {
				}
				while (_queue.TryDequeue(out _)) {
				}
				_dirty = true;
			}
			Refresh();
		}

		sealed class Cache {
			public DateTime Saved;
			public List<ProxyServer> Proxies = new List<ProxyServer>();
		}

		/// <summary>
		/// Entries with no host or a blocked host are skipped, and a later duplicate replaces an
		/// earlier one by key; any error is logged and keeps what was loaded so far.
		/// </summary>
		static void LoadCache() {
			try {
				if (!File.Exists(CachePath)) {
					return;
				}
				Cache cache = JsonConvert.DeserializeObject<Cache>(File.ReadAllText(CachePath));
				lock (_lock) {
					foreach (ProxyServer server in (cache == null ? null : cache.Proxies) ?? new List<ProxyServer>()) {
						if (server != null && server.Host != null && !IsBlocked(server.Host)) {
							_all[server.Key] = server;
						}
					}
				}
			} catch (Exception exception) {
				ClientLog.LogOnce(exception);
			}
		}

		static void SaveCache() {
			try {
				string json;
				lock (_lock) {
					_dirty = false;
					_lastSave = DateTime.Now;
					// Builds the JSON under the lock and writes it outside: only servers with a
					// success, the best 3000 by Score.
					json = JsonConvert.SerializeObject(new Cache() { Saved = DateTime.Now, Proxies = _all.Values.Where(s => s.Successes > 0).OrderBy(s => s.Score).Take(3000).ToList() });
				}
				Directory.CreateDirectory(Folder);
				// Written to a temporary file first, so a failure while writing leaves the
				// previous cache in place.
				string path = CachePath + ".tmp";
				File.WriteAllText(path, json);
				if (File.Exists(CachePath)) {
					File.Delete(CachePath);
				}
				File.Move(path, CachePath);
			} catch (Exception exception) {
				ClientLog.LogOnce(exception);
			}
		}
	}
}
