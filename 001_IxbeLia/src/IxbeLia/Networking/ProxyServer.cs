/*
 * Holds one proxy's address, credentials and test history, and derives from that history whether
 * it counts as working and how it ranks. CountTest updates the saved counters after each test,
 * while Working, Reliability and Score are recomputed on each read and kept out of JSON.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace IxbeLia.Networking {
	public sealed class ProxyServer {
		/// <summary>
		/// Optional scheme, optional user:password@, a host name or IPv4 address, and a port of up
		/// to five digits; matching ignores case.
		/// </summary>
		static readonly Regex _pattern = new Regex(@"^(?:(socks5h?|socks4a?|https?)://)?(?:([^:@\s]+):([^@\s]*)@)?([A-Za-z0-9.\-]+):(\d{1,5})$", RegexOptions.IgnoreCase);

		public string Host;
		public int Port;
		public ProxyProtocol Protocol;
		public string Username = "";
		public string Password = "";
		public string Source = "";

		public int Successes;
		public int Failures;
		/// <summary>
		/// Consecutive failures, reset by any success.
		/// </summary>
		public int Strikes;
		public DateTime LastTest;
		public DateTime LastOk;

		public string Country = "";
		public string CountryName = "";
		public string City = "";
		[JsonIgnore]
		public string Address { get { return Host + ":" + Port; } }
		[JsonIgnore]
		public string Key { get { return SchemeOf(Protocol) + "://" + Address; } }

		public int Ping = -1;
		[JsonIgnore]
		public bool Working { get { return Successes >= 2 && Strikes < 2 && Ping >= 0; } }
		[JsonIgnore]
		public bool Tested { get { return Successes + Failures > 0; } }
		[JsonIgnore]
		public float Reliability { get { return Successes + Failures == 0 ? 0f : (float)Successes / (Successes + Failures); } }
		[JsonIgnore]
		public float Score { get { return Ping * (1 + 2 * (1 - Reliability)) + Strikes * 400; } }

		public static string SchemeOf(ProxyProtocol protocol) {
			switch (protocol) {
				case ProxyProtocol.Socks4: return "socks4";
				case ProxyProtocol.Http: return "http";
				// Any other value keys and saves as socks5.
				default: return "socks5";
			}
		}

		[JsonIgnore]
		public string ProtocolName {
			get {
				switch (Protocol) {
					case ProxyProtocol.Socks4: return "SOCKS4";
					case ProxyProtocol.Http: return "HTTP";
					default: return "SOCKS5";
				}
			}
		}

		public static ProxyServer Parse(string text, ProxyProtocol fallback = ProxyProtocol.Socks5) {
			Match match = _pattern.Match((text ?? "").Trim());
			// Returns null on no match or a port outside 1–65535.
			if (!match.Success || !int.TryParse(match.Groups[5].Value, out int port) || port <= 0 || port > 65535) {
				return null;
			}
			string scheme = match.Groups[1].Value.ToLowerInvariant();
			return new ProxyServer() {
				Protocol = scheme.StartsWith("socks4") ? ProxyProtocol.Socks4 : scheme.StartsWith("http") ? ProxyProtocol.Http : scheme.Length > 0 ? ProxyProtocol.Socks5 : fallback,
				Username = match.Groups[2].Value,
				Password = match.Groups[3].Value,
				Host = match.Groups[4].Value,
				Port = port
			};
		}

		public string ToSavedText() {
			string auth = string.IsNullOrEmpty(Username) ? "" : Username + ":" + Password + "@";
			return SchemeOf(Protocol) + "://" + auth + Address;
		}

		public void CountTest(bool ok, int ms) {
			LastTest = DateTime.Now;
			if (ok) {
				Successes++;
				Strikes = 0;
				LastOk = LastTest;
				// Running average weighting the old ping 2:1. Example: 300 then 120 gives
				// (600+120)/3 = 240.
				Ping = Ping < 0 ? ms : (Ping * 2 + ms) / 3;
			} else {
				Failures++;
				Strikes++;
			}
		}
	}
}
