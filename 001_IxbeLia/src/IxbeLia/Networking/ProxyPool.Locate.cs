using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using IxbeLia.Core;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Networking {
	public static partial class ProxyPool {
		/// <summary>The geo-IP service a working proxy's address is looked up at; {0} is the address.
		/// It answers JSON with countryCode, country and city.</summary>
		[Setting("ProxyGeoIpUrl")]
		public static string GeoIpUrl = "http://ip-api.com/json/{0}?fields=status,countryCode,country,city";

		/// <summary>Where the lists are downloaded from instead of their own hosts: the list's host and
		/// path follow it (empty: from the lists' own addresses).</summary>
		[Setting("ProxyListsMirror")]
		public static string ListsMirror = "";

		static string Mirrored(string url) =>
			string.IsNullOrEmpty(ListsMirror) ? url : ListsMirror.TrimEnd('/') + "/" + new Uri(url).Host + new Uri(url).PathAndQuery;

		/// <summary>Where each working proxy is: its country code, the country's name and the city,
		/// one lookup every 1.5 s (the service's own limit) from the servers queued for it.</summary>
		static void Locate() {
			while (true) {
				try {
					if (!_toLocate.TryDequeue(out ProxyServer server)) {
						Thread.Sleep(1000);
						continue;
					}
					if (server.Country.Length > 0) {
						continue;
					}
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(GeoIpUrl, Uri.EscapeDataString(server.Host)));
					request.Timeout = request.ReadWriteTimeout = 10000;
					request.UserAgent = "IxbeLia/" + ClientInfo.FullVersion;
					JObject answer;
					using (WebResponse response = request.GetResponse())
					using (StreamReader read = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
						answer = JObject.Parse(read.ReadToEnd());
					}
					string code = (string)answer["countryCode"] ?? "";
					lock (_lock) {
						server.Country = code.ToLowerInvariant();
						server.CountryName = (string)answer["country"] ?? CountryNames.Name(server.Country);
						server.City = (string)answer["city"] ?? "";
						_dirty = true;
					}
				} catch (Exception exception) {
					ClientLog.LogOnce(exception);
				}
				Thread.Sleep(1500);
			}
		}
	}
}
