/*
 * Keeps the proxy settings in a JSON preferences file and turns them into an ordered list of
 * proxies to try whenever a server connection is opened. Load runs once through EnsureLoaded,
 * moves an older single Host/Port entry into the saved list and rebuilds _mine, while every setter
 * calls Save, which rewrites the whole file. TryConnect asks Candidates for proxies by Mode,
 * tunnels through each in turn with ProxyTunnel and reports each outcome to ProxyPool. It then
 * returns the open client, returns null so the caller connects directly, or throws. HandleCommand
 * maps the .proxy and .vpn chat commands onto the same setters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Terraria;
using Terraria.IO;
using IxbeLia.Core;

namespace IxbeLia.Networking
{
    // NorveRo: connects Terraria through a SOCKS5 proxy.
    //
    // Because Terraria reads from the returned socket afterwards, routing it through a proxy
    // does not hide the player's IP, it changes it: the server sees the proxy. Everything
    // after the TCP connection, the version check, the password, the sync, can't tell the
    // difference.
    public static class Proxy
    {
        /// <summary>
        /// When false, TryConnect clears Active and returns null at once, so the caller connects
        /// directly.
        /// </summary>
        public static bool Enabled = false;

        // What to do when the proxies you picked all fail: use your real connection
        // or not connect at all (the default).
        public static bool FallbackDirect = false;

        /// <summary>
        /// Picks the branch taken by Candidates, ChoiceName and ChoiceFlag.
        /// </summary>
        public static ProxyMode Mode = ProxyMode.Fastest;
        /// <summary>
        /// Read in Country mode and also in Server mode, where UseServer sets it to the chosen
        /// server's country so the rest of that country can fill the list.
        /// </summary>
        public static string Country = "";
        /// <summary>
        /// Compared against ProxyServer.Key of pool entries; CustomKey below is compared against
        /// keys in Mine.
        /// </summary>
        public static string ServerKey = "";
        public static string CustomKey = "";
        /// <summary>
        /// Only toggled, saved and loaded here.
        /// </summary>
        public static List<string> FavoriteCountries = new List<string>();

        // The proxies you added yourself, as text lines. Stored as text because that is
        // the one form that survives being typed again.
        public static List<string> SavedProxies = new List<string>();

        /// <summary>
        /// Parsed form of SavedProxies, rebuilt by RebuildMine; every access in this class locks
        /// it, and Mine hands out a copy of the list, not of its entries.
        /// </summary>
        private static readonly List<ProxyServer> _mine = new List<ProxyServer>();

        /// <summary>
        /// Created lazily by Load or Save and then reused, so Save clears and refills the same
        /// object.
        /// </summary>
        private static Preferences _config;
        /// <summary>
        /// Set before the try, so a Load that throws is not repeated by later EnsureLoaded calls.
        /// </summary>
        private static bool _loaded;

        public static string ConfigPath { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "NorveRo.json"); } }

        /// <summary>
        /// Set only by a successful TryConnect and cleared when the proxy is off, nothing connects,
        /// or the direct fallback is taken.
        /// </summary>
        public static ProxyServer Active { get; private set; }
        public static DateTime ActiveSince { get; private set; }
        public static string LastError { get; private set; }
        /// <summary>
        /// Main.netMode 1 is the multiplayer client, so a leftover Active does not count once back
        /// in the menu or in single player.
        /// </summary>
        public static bool Connected { get { return Active != null && !Main.gameMenu && Main.netMode == 1; } }

        public static void EnsureLoaded() { if (!_loaded) Load(); }

        public static void Load()
        {
            _loaded = true;
            try
            {
                Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
                _config = new Preferences(ConfigPath);
                // When the file does not load, defaults are written out and nothing further is
                // read, so the in-memory defaults stand.
                if (!_config.Load()) { Save(); return; }

                Enabled = _config.Get<bool>("Enabled", false);
                ProxyMode mode;
                // An unknown Mode string falls back to Fastest instead of throwing.
                Mode = Enum.TryParse(_config.Get<string>("Mode", ProxyMode.Fastest.ToString()), out mode) ? mode : ProxyMode.Fastest;
                Country = _config.Get("Country", "") ?? "";
                ServerKey = _config.Get("Server", "") ?? "";
                CustomKey = _config.Get("Custom", "") ?? "";
                FallbackDirect = _config.Get("FallbackDirect", false);
                FavoriteCountries = _config.Get("FavoriteCountries", new List<string>()) ?? new List<string>();
                SavedProxies = _config.Get("SavedProxies", new List<string>()) ?? new List<string>();
                // The default prefix list applies only when the key is absent; a stored empty list
                // stays empty.
                ProxyPool.Blocked = _config.Get("BlockedPrefixes", new List<string> { "45.74." }) ?? new List<string>();
                List<string> disabled = _config.Get("DisabledLists", new List<string>()) ?? new List<string>();
                // A source is enabled unless its name is listed, so a source with no stored entry
                // starts enabled.
                foreach (var source in ProxyPool.Sources) source.Enabled = !disabled.Contains(source.Name);

                // An older layout kept one proxy under Host, Port, Username and Password; when
                // Host is present it is moved into SavedProxies.
                string oldHost = _config.Get("Host", "") ?? "";
                if (oldHost.Length > 0)
                {
                    ProxyServer old = new ProxyServer
                    {
                        Host = oldHost, Port = _config.Get("Port", 1080),
                        Username = _config.Get("Username", "") ?? "", Password = _config.Get("Password", "") ?? ""
                    };
                    // Inserted first only if no saved line already parses to the same key; either
                    // way it becomes the Custom choice.
                    if (!SavedProxies.Any(s => ProxyServer.Parse(s, ProxyProtocol.Socks5)?.Key == old.Key))
                        SavedProxies.Insert(0, old.ToSavedText());
                    Mode = ProxyMode.Custom;
                    CustomKey = old.Key;
                    // Save clears the preferences before writing, so the Host keys are dropped and
                    // this move happens once.
                    Save();
                }
                RebuildMine();
            }
            catch (Exception ex) { ClientLog.LogException(ex); }
        }

        /// <summary>
        /// Writes every setting from scratch; any key not put here is lost from the file.
        /// </summary>
        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
                if (_config == null) _config = new Preferences(ConfigPath);
                _config.Clear();
                _config.Put("Enabled", Enabled);
                _config.Put("Mode", Mode.ToString());
                _config.Put("Country", Country);
                _config.Put("Server", ServerKey);
                _config.Put("Custom", CustomKey);
                _config.Put("FallbackDirect", FallbackDirect);
                _config.Put("FavoriteCountries", FavoriteCountries);
                _config.Put("SavedProxies", SavedProxies);
                _config.Put("BlockedPrefixes", ProxyPool.Blocked);
                // Disabled names are stored rather than enabled ones, matching how Load treats
                // missing names.
                _config.Put("DisabledLists", ProxyPool.Sources.Where(s => !s.Enabled).Select(s => s.Name).ToList());
                _config.Save(true);
            }
            catch (Exception ex) { ClientLog.LogException(ex); }
        }

        // The user's own proxies, with whatever the pool has learnt about them so far.
        public static List<ProxyServer> Mine { get { lock (_mine) return _mine.ToList(); } }

        /// <summary>
        /// Rebuilds _mine from SavedProxies in the same order, skipping lines that do not parse
        /// while leaving them in SavedProxies.
        /// </summary>
        private static void RebuildMine()
        {
            lock (_mine)
            {
                // Keep the authenticated copy of anything already in the pool: it carries
                // the working credentials, which a plain list line does not.
                Dictionary<string, ProxyServer> keep = _mine.ToDictionary(s => s.Key, s => s);
                _mine.Clear();
                foreach (string line in SavedProxies)
                {
                    ProxyServer server = ProxyServer.Parse(line, ProxyProtocol.Socks5);
                    if (server == null) continue;
                    ProxyServer existing;
                    if (keep.TryGetValue(server.Key, out existing))
                    {
                        existing.Username = server.Username;
                        existing.Password = server.Password;
                        server = existing;
                    }
                    _mine.Add(server);
                }
            }
        }

        // ---- choosing ------------------------------------------------------
        public static void TurnOn(bool on) { Enabled = on; Save(); }

        /// <summary>
        /// Each choice also turns the proxy on and saves at once.
        /// </summary>
        public static void UseFastest() { Mode = ProxyMode.Fastest; Enabled = true; Save(); }
        public static void UseCountry(string code) { Mode = ProxyMode.Country; Country = code; Enabled = true; Save(); }
        /// <summary>
        /// Copies the server's country so Candidates can add other proxies from the same country
        /// after it.
        /// </summary>
        public static void UseServer(ProxyServer server) { Mode = ProxyMode.Server; ServerKey = server.Key; Country = server.Country; Enabled = true; Save(); }
        public static void UseCustom(ProxyServer server) { Mode = ProxyMode.Custom; CustomKey = server.Key; Enabled = true; Save(); }

        /// <summary>
        /// Returns null on success or a message for the user; Socks5 is the protocol passed when
        /// parsing.
        /// </summary>
        public static string AddMine(string text, ProxyProtocol protocol)
        {
            ProxyServer server = ProxyServer.Parse(text, protocol);
            if (server == null) return "Write it as ip:port (1.2.3.4:1080), optionally with a login: user:pass@1.2.3.4:1080";
            // Any line with the same key is removed first, so adding again moves the entry to the
            // front and replaces its text.
            SavedProxies.RemoveAll(s => ProxyServer.Parse(s, ProxyProtocol.Socks5)?.Key == server.Key);
            SavedProxies.Insert(0, server.ToSavedText());
            RebuildMine();
            Save();
            // Looks up the rebuilt object so the test result lands on the entry Mine holds, not on
            // the throwaway parse.
            ProxyServer added = Mine.FirstOrDefault(s => s.Key == server.Key);
            if (added != null) ProxyPool.TestNow(added);
            return null;
        }

        public static void RemoveMine(ProxyServer server)
        {
            SavedProxies.RemoveAll(s => ProxyServer.Parse(s, ProxyProtocol.Socks5)?.Key == server.Key);
            // Removing the current Custom choice switches to Fastest; Enabled is left as it was.
            if (CustomKey == server.Key && Mode == ProxyMode.Custom) Mode = ProxyMode.Fastest;
            RebuildMine();
            Save();
        }

        // Keep a pool proxy among your own, with what the pool has learnt about it.
        public static void KeepServer(ProxyServer server)
        {
            // Does nothing when the server is already saved, so its existing statistics are not
            // overwritten.
            if (SavedProxies.Any(s => ProxyServer.Parse(s, ProxyProtocol.Socks5)?.Key == server.Key)) return;
            SavedProxies.Insert(0, server.ToSavedText());
            RebuildMine();
            ProxyServer kept = Mine.FirstOrDefault(s => s.Key == server.Key);
            // RebuildMine built a fresh object from text, so the pool's measurements are copied
            // onto it by hand.
            if (kept != null) { kept.Ping = server.Ping; kept.Successes = server.Successes; kept.Country = server.Country; kept.CountryName = server.CountryName; kept.City = server.City; }
            Save();
        }

        public static bool IsMine(ProxyServer server) { lock (_mine) return _mine.Any(s => s.Key == server.Key); }

        public static void ToggleFavorite(string code)
        {
            // Remove returns false when the code is absent, so one call adds it and the next
            // removes it.
            if (!FavoriteCountries.Remove(code)) FavoriteCountries.Add(code);
            Save();
        }

        // ---- connecting ----------------------------------------------------

        // Which proxies to try, in order. Several, because "Fastest" means the pool has a
        // preference, not a promise for this one attempt.
        public static List<ProxyServer> Candidates()
        {
            List<ProxyServer> candidates = new List<ProxyServer>();
            switch (Mode)
            {
                case ProxyMode.Custom:
                    ProxyServer mine = Mine.FirstOrDefault(s => s.Key == CustomKey);
                    // Custom mode yields at most one candidate and never falls back to the pool; a
                    // deleted key leaves the list empty.
                    if (mine != null) candidates.Add(mine);
                    break;
                case ProxyMode.Server:
                    ProxyServer chosen = ProxyPool.Find(ServerKey);
                    if (chosen != null) candidates.Add(chosen);
                    // The chosen server may appear again in this list. Example: chosen A plus best
                    // [A, B, C, D, E] ends as A, B, C, D, E after the dedupe below.
                    candidates.AddRange(ProxyPool.Best(Country, 5)); // the rest of that country
                    break;
                case ProxyMode.Country:
                    candidates.AddRange(ProxyPool.Best(Country, 6));
                    break;
                default:
                    // A null country means any country.
                    candidates.AddRange(ProxyPool.Best(null, 6));
                    break;
            }
            // GroupBy keeps groups in first-seen order, so the preferred entry stays at the front
            // while later duplicates are dropped.
            return candidates.GroupBy(s => s.Key).Select(g => g.First()).ToList();
        }

        // What the menu should say the proxy is doing right now.
        public static string ChoiceName
        {
            get
            {
                switch (Mode)
                {
                    case ProxyMode.Country: return CountryNames.Name(Country);
                    case ProxyMode.Server:
                        ProxyServer chosen = ProxyPool.Find(ServerKey);
                        return chosen == null ? "A saved server" : CountryNames.Name(chosen.Country) + " · " + chosen.Address;
                    case ProxyMode.Custom:
                        ProxyServer mine = Mine.FirstOrDefault(s => s.Key == CustomKey);
                        return mine == null ? "Your proxy" : mine.Address;
                    default: return "Fastest location";
                }
            }
        }

        public static string ChoiceFlag
        {
            get
            {
                switch (Mode)
                {
                    case ProxyMode.Country: return Country;
                    case ProxyMode.Server: return ProxyPool.Find(ServerKey)?.Country ?? "";
                    case ProxyMode.Custom: return Mine.FirstOrDefault(s => s.Key == CustomKey)?.Country ?? "";
                    default: return "auto";
                }
            }
        }

        public static string StatusLine
        {
            // Loads settings first, since the menu may ask before any connection has been
            // attempted.
            get { EnsureLoaded(); return !Enabled ? "off" : Connected ? "connected via " + CountryNames.Name(Active.Country) + " (" + Active.Address + ")" : "on, " + ChoiceName; }
        }

        // The one entry point for opening a server connection.
        public static TcpClient TryConnect(IPAddress target, int targetPort)
        {
            EnsureLoaded();
            // A null return tells the caller to connect directly.
            if (!Enabled) { Active = null; return null; }

            List<ProxyServer> candidates = Candidates();
            if (candidates.Count == 0)
            {
                LastError = Mode == ProxyMode.Country ? "No working proxy in " + CountryNames.Name(Country) + " yet." : "No working proxy found yet.";
                // With fallback on, LastError stays set so the menu can explain why the connection
                // went direct.
                if (FallbackDirect) { Active = null; return null; } // the caller connects directly; the menu says so
                throw new IOException("NorveRo: " + LastError + " Pick another location in the proxy window, or wait a moment while it tests.");
            }

            string lastError = null;
            // Up to six attempts: proxies die without warning, and finding out takes a timeout each.
            foreach (ProxyServer candidate in candidates.Take(6))
            {
                TcpClient client = null;
                try
                {
                    // The measured time spans both the TCP connect and the tunnel handshake, and
                    // that total is what gets reported as the proxy's speed.
                    System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                    client = ProxyTunnel.ConnectTo(candidate, 5000);
                    ProxyTunnel.Open(client.GetStream(), candidate, target, targetPort, 8000);
                    ProxyPool.Report(candidate, true, (int)watch.ElapsedMilliseconds);
                    Active = candidate;
                    ActiveSince = DateTime.Now;
                    LastError = null;
                    return client;
                }
                catch (Exception ex)
                {
                    lastError = ex.Message;
                    ProxyPool.Report(candidate, false, 0);
                    // Closes the half-open socket before the next candidate is tried.
                    client?.Close();
                }
            }
            Active = null;
            // Only the last candidate's failure message is kept.
            LastError = "No proxy could connect: " + lastError;
            if (FallbackDirect) return null;
            throw new IOException("NorveRo: " + LastError);
        }

        // ---- the command line ---------------------------------------------
        //   .proxy                       the menu: open from the chat line
        //   .proxy on | off
        //   .proxy fastest               automatic, any country
        //   .proxy country <code|name>   pick a country: .proxy de, .proxy germany
        //   .proxy add <ip:port|user:pass@ip:port>
        //   .proxy refresh               download the lists again now
        //   .proxy direct                toggle connecting directly when no proxy works
        //   .proxy status
        public static bool HandleCommand(string name, string chatText, string[] parts)
        {
            // Returns false for other command names so another handler can take them.
            if (name != "proxy" && name != "vpn") return false;
            EnsureLoaded();

            // With no subcommand the menu opens; if it cannot, status and usage are printed to
            // chat instead.
            if (parts.Length < 2) { if (!Menu.ProxyMenu.OpenFromCommand()) { Say("Proxy: " + StatusLine + ". " + ProxyPool.WorkingCount + " working proxies."); ClientChat.Notice("  .proxy on | off | fastest | country <code or name> | add <ip:port> | refresh | direct"); } return true; }
            // Only the subcommand is lowercased; rest keeps its case for CountryNames.Find and
            // AddMine.
            string sub = parts[1].ToLowerInvariant();
            string rest = parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : "";

            switch (sub)
            {
                case "on":       TurnOn(true); Say("On: " + ChoiceName + ". It applies on your next server connection."); break;
                case "off":      TurnOn(false); Say("Off. Your next connection goes direct."); break;
                case "fastest": case "best": UseFastest(); Say("On: fastest location (" + ProxyPool.WorkingCount + " working proxies)."); break;
                case "country":
                    string country = CountryNames.Find(rest);
                    if (country == null) { Say("Which country? For example .proxy country de or .proxy country germany"); break; }
                    UseCountry(country);
                    // int.MaxValue makes Best return every working proxy for the country, giving a
                    // count.
                    int count = ProxyPool.Best(country, int.MaxValue).Count;
                    Say("On: " + CountryNames.Name(country) + " (" + count + " working " + (count == 1 ? "server" : "servers") + (count == 0 ? ", still looking" : "") + ").");
                    break;
                case "add": case "set":
                {
                    string error = AddMine(rest, ProxyProtocol.Socks5);
                    if (error != null) { Say(error); break; }
                    // Mine[0] is the new entry, because AddMine put its line at index 0 and
                    // RebuildMine keeps that order.
                    UseCustom(Mine[0]);
                    Say("Added and chosen: " + Mine[0].Address + ". It applies on your next server connection.");
                    break;
                }
                case "refresh": case "fetch": ProxyPool.Refresh(); Say("Downloading the lists again; new proxies are tested in the background."); break;
                // Toggles and saves at once; the effect shows on the next failed connection.
                case "direct": FallbackDirect = !FallbackDirect; Save(); Say("When no proxy works: " + (FallbackDirect ? "connect directly" : "don't connect (privacy first)") + "."); break;
                case "list": case "status": Say(StatusLine + ". " + ProxyPool.WorkingCount + " working of " + ProxyPool.TestedCount + " tested (" + ProxyPool.KnownCount + " known)."); break;
                // Returns true anyway, so an unknown subcommand is consumed here and only a usage
                // line is shown.
                default: Say("Unknown option. .proxy on | off | fastest | country <code> | add <ip:port> | refresh | direct | status"); return true;
            }
            return true;
        }

        /// <summary>
        /// Every reply from the proxy commands goes through here with the same prefix.
        /// </summary>
        private static void Say(string text) { ClientChat.Info("[Proxy] " + text); }
    }
}
