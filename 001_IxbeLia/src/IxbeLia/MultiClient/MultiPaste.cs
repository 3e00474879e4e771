using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxbeLia.Building;
using IxbeLia.Core;
using IxbeLia.Networking;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.MultiClient
{
    /// <summary>
    /// Shares building work out among your controlled dummies. The region is cut into vertical strips:
    /// one for you (unless you only let the bots work) and one for each ready dummy.
    /// </summary>
    public static class MultiPaste
    {
        public static bool Enabled;

        /// <summary>Which set's bots to call. Empty: yours alone.</summary>
        public static string SetId = "";
        /// <summary>Use the bots already here instead of starting the chosen set.</summary>
        public static bool UseBotsHere;
        /// <summary>Whether you paste a strip too. Off: only the bots do.</summary>
        public static bool YouPasteToo = true;
        /// <summary>Bots wear a Plumber outfit while they paste.</summary>
        public static bool Plumbers = true;
        /// <summary>The work buff the bots wear while they paste. 0 none.</summary>
        public static int PasteBuff = 230;
        /// <summary>The rate of a bot with no rate of its own.</summary>
        public static int DefaultRate = 3;
        /// <summary>Max Mode for the bots' strips.</summary>
        public static bool BotMaxMode;
        public const float OutfitSeconds = 10f;
        /// <summary>The rate for one dummy.</summary>
        public static int RateOf(ClientSession s) => s?.Name != null && Rates.TryGetValue(s.Name, out int r) ? r : DefaultRate;
        public static void SetAllRates(int rate) { DefaultRate = Math.Max(1, Math.Min(1000, rate)); Rates.Clear(); MultiClientManager.Save(); }
        public static void SetRate(string name, int rate)
        {
            if (string.IsNullOrEmpty(name)) return;
            Rates[name] = Math.Max(1, Math.Min(1000, rate));
            MultiClientManager.Save();
        }
        /// <summary>Each dummy's rate, by name.</summary>
        public static Dictionary<string, int> Rates = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The Plumber outfit: hat, shirt, pants.</summary>
        private static readonly int[] Outfit = { ItemID.PlumbersHat, ItemID.PlumbersShirt, ItemID.PlumbersPants };

        /// <summary>Simple dyes only.</summary>
        private static readonly int[] SimpleDyes =
        {
            ItemID.RedDye, ItemID.OrangeDye, ItemID.YellowDye, ItemID.LimeDye, ItemID.GreenDye, ItemID.TealDye,
            ItemID.CyanDye, ItemID.SkyBlueDye, ItemID.BlueDye, ItemID.PurpleDye, ItemID.VioletDye, ItemID.PinkDye,
        };

        private static readonly Dictionary<ClientSession, PasteJob> _parts = new Dictionary<ClientSession, PasteJob>();
        private static PasteGroup _group;
        private static DateTime _undressAt = DateTime.MaxValue;

        private static readonly HashSet<ClientSession> _called = new HashSet<ClientSession>();
        private static readonly Random _random = new Random();
        private static readonly Dictionary<ClientSession, int> _dyes = new Dictionary<ClientSession, int>();
        private static readonly Dictionary<ClientSession, DateTime> _dressedAt = new Dictionary<ClientSession, DateTime>();
        private static readonly Dictionary<ClientSession, DateTime> _buffsSentAt = new Dictionary<ClientSession, DateTime>();

        private const int TeleportTiles = 50;

        /// <summary>Change the buff the bots wear while they paste, here and now. 0 none.</summary>
        public static void SetPasteBuff(int buff)
        {
            PasteBuff = buff > 0 && buff < BuffID.Count ? buff : 0;
            foreach (ClientSession s in MultiClientManager.All.Where(s => s.WorkBuff > 0))
            {
                s.SetWorkBuff(PasteBuff);
                PasteJob job;
                if (_parts.TryGetValue(s, out job))
                    job.MountType = s.WorkMount;
            }
            MultiClientManager.Save();
        }

        /// <summary>The strips being pasted now; null when nobody is pasting.</summary>
        public static PasteGroup Running => _group;

        /// <summary>The latest group started.</summary>
        public static PasteGroup Last { get; private set; }

        /// <summary>The set whose dummies are called, or null for yours alone.</summary>
        public static BotSet Set => !string.IsNullOrEmpty(SetId) ? BotSets.Sets.FirstOrDefault(s => s.Id == SetId) : null;

        /// <summary>Dummies that may take a strip: not your own session, and of the chosen set unless the bots here are used.</summary>
        public static bool IsCandidate(ClientSession s)
        {
            if (s == null || s.UserRemoved || s.IsMainSession) return false;
            BotSet set = Set;
            return UseBotsHere || set == null || s.SetId == set.Id;
        }

        /// <summary>In game, alive, connected, on your server and not busy with a script.</summary>
        public static bool IsReady(ClientSession s)
        {
            return IsCandidate(s) && s.State == ClientSessionState.InGame && s.Spawned && !s.Possessed && !s.Dead
                && s.IsConnected && s.MyIndex >= 0 && s.MyIndex < 255 && Possession.IsOnMyServer(s)
                && (s.Script == null || s.Script.Done);
        }

        /// <summary>The dummies that will take a strip when one is asked for.</summary>
        public static List<ClientSession> Helpers() => MultiClientManager.All.Where(IsReady).ToList();

        /// <summary>What a dummy is doing, as a short status text.</summary>
        public static string StatusOf(ClientSession s)
        {
            if (s.Pasting) return "Pasting";
            if (s.State != ClientSessionState.InGame || !s.Spawned) return "Joining";
            if (!Possession.IsOnMyServer(s)) return "On another server";
            if (s.Possessed) return "You play as it";
            if (s.Dead) return "Dead";
            if (s.Script != null && !s.Script.Done) return "Doing its steps";
            return s.TShockDisabled ? "Disabled by TShock" : "Ready";
        }

        /// <summary>Switch Multi Paste on or off; on, your building is divided among your dummies from the next paste on.</summary>
        public static void SetEnabled(bool on)
        {
            if (!on)
            {
                Enabled = false;
                _called.Clear();
                MultiClientManager.Announce("Multi Paste off: you paste alone.");
                return;
            }
            if (Main.netMode != 1 || Main.gameMenu || !MultiClientManager.TryGetCurrentServer(out string host, out int port))
            {
                MultiClientManager.AnnounceError("Multi Paste works on a server: join one first.");
                return;
            }
            Enabled = true;
            _called.Clear();
            BotSet set = Set;
            if (!UseBotsHere && set != null)
            {
                if (string.IsNullOrWhiteSpace(set.Host) || set.Port != port || !Possession.SameHost(host, set.Host))
                    MultiClientManager.AnnounceError("Multi Paste: the set \"" + set.Name + "\" goes to " + (string.IsNullOrWhiteSpace(set.Host) ? "no server" : set.Host + ":" + set.Port) + ", not here. Its bots weren't called; the bots here paste with you.");
                else BotSets.Start(set);
            }
            int n = Helpers().Count;
            MultiClientManager.Announce("Multi Paste on: your building is shared out (" + n + (n == 1 ? " bot" : " bots") + " ready now" + (YouPasteToo ? ", and you" : "") + ").");
        }

        /// <summary>A paste, shared out; false where it should go on as usual.</summary>
        public static bool TryStart(Point origin, List<TileCopy> tiles, int sizeX, int sizeY, bool blendAir)
        {
            return TryStartTiles("Paste", origin, tiles, sizeX, sizeY, blendAir);
        }

        /// <summary>An undo, cut into strips the same way; false where it should go on as usual.</summary>
        public static bool TryStartUndo(IxbeLia.Building.PasteUndo.PasteUndoEntry entry)
        {
            return entry != null && TryStartTiles("Undo", entry.Position, entry.Tiles, entry.SizeX, entry.SizeY, false);
        }

        private static bool TryStartTiles(string kind, Point origin, List<TileCopy> tiles, int sizeX, int sizeY, bool blendAir)
        {
            if (!Usable() || tiles == null || sizeX <= 0 || sizeY <= 0 || tiles.Count < sizeX * sizeY) return false;
            if (_group != null)
            { MultiClientManager.AnnounceError("Multi Paste: the last " + _group.Kind.ToLowerInvariant() + " is still going. Wait for it (or cancel it)."); return true; }
            List<ClientSession> bots = Helpers();
            int parts = Math.Min(bots.Count + (YouPasteToo ? 1 : 0), sizeX);   // one strip per worker
            if (bots.Count == 0 || parts < 1 || (YouPasteToo && parts < 2)) return false;

            List<int> cuts = Split(tiles, sizeX, sizeY, parts);
            Selection.CancelPaste = false;
            var jobs = new List<PasteJob>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                int x0 = cuts[i], x1 = cuts[i + 1];   // columns x0..x1-1
                jobs.Add(new PasteJob
                {
                    Tiles = tiles.GetRange(x0 * sizeY, (x1 - x0) * sizeY),
                    SizeX = x1 - x0,
                    SizeY = sizeY,
                    Origin = new Point(origin.X + x0, origin.Y),
                    BlendAir = blendAir,
                    LastPosition = new Vector2(((origin.X + (x0 + x1) / 2f) * 16f), origin.Y * 16f),
                });
            }
            Launch(kind, jobs, bots, PasteEngine.PastePart, false, sizeX + "x" + sizeY);
            return true;
        }

        /// <summary>One strip of the area for each worker, run by <paramref name="run"/>. False where it is not shared out.</summary>
        public static bool TryStartRegion(string kind, Rectangle area, Action<PasteJob> run)
        {
            if (!Usable() || _group != null || area.Width <= 0 || area.Height <= 0) return false;
            List<ClientSession> bots = Helpers();
            int parts = Math.Min(bots.Count + (YouPasteToo ? 1 : 0), area.Width);   // one strip per worker
            if (bots.Count == 0 || parts < 1 || (YouPasteToo && parts < 2)) return false;
            Selection.CancelAction = false;
            var jobs = new List<PasteJob>();
            for (int i = 0; i < parts; i++)
            {
                int x0 = area.Width * i / parts, x1 = area.Width * (i + 1) / parts;
                if (x1 <= x0) continue;
                jobs.Add(new PasteJob { SizeX = x1 - x0, SizeY = area.Height, Origin = new Point(area.X + x0, area.Y),
                    LastPosition = new Vector2((area.X + (x0 + x1) / 2f) * 16f, area.Y * 16f) });
            }
            Launch(kind, jobs, bots, run, false, area.Width + "x" + area.Height);
            return true;
        }

        /// <summary>The Brush's queue, shared out by column ranges; each part runs on its own thread. The strokes taken
        /// are removed from the queue once the group has finished.</summary>
        public static bool TryStartBrush()
        {
            if (!Usable() || _group != null) return false;
            List<BrushOperations.BrushData> tiles;
            lock (BrushOperations.TilesToBrush) tiles = new List<BrushOperations.BrushData>(BrushOperations.TilesToBrush);
            if (tiles.Count < 8) return false;   // too few to share
            List<ClientSession> bots = Helpers();
            int parts = Math.Min(bots.Count + (YouPasteToo ? 1 : 0), tiles.Count / 4);
            if (bots.Count == 0 || parts < 1 || (YouPasteToo && parts < 2)) return false;
            PacketPacing.HandlingPackets = true;
            int taken = tiles.Count;   // only these are removed; strokes added meanwhile stay for the next run
            List<BrushOperations.BrushData> order = tiles.OrderBy(d => d.X).ThenBy(d => d.Y).ToList();   // each part its own column range
            var jobs = new List<PasteJob>();
            var pieces = new Dictionary<PasteJob, List<BrushOperations.BrushData>>();
            for (int i = 0; i < parts; i++)
            {
                int a = order.Count * i / parts, b = order.Count * (i + 1) / parts;
                if (b <= a) continue;
                List<BrushOperations.BrushData> piece = order.GetRange(a, b - a);
                BrushOperations.BrushData centre = piece[piece.Count / 2];
                // the part's position is its middle stroke
                var job = new PasteJob { LastPosition = new Vector2(centre.X * 16f, centre.Y * 16f) };
                pieces[job] = piece;
                jobs.Add(job);
            }
            Launch("Brush", jobs, bots, job => { List<BrushOperations.BrushData> piece = pieces[job]; new Thread(() => BrushPart(job, piece)) { IsBackground = true, Name = "Multi Paste brush" }.Start(); }, true, null)
                .OnFinished = () => { lock (BrushOperations.TilesToBrush) { int removed = Math.Min(taken, BrushOperations.TilesToBrush.Count); BrushOperations.TilesToBrush.RemoveRange(0, removed); } PacketPacing.HandlingPackets = false; };
            return true;
        }

        /// <summary>One brush part: sends its strokes one by one, waiting while disabled and pacing by the kind of stroke.</summary>
        private static void BrushPart(PasteJob job, List<BrushOperations.BrushData> piece)
        {
            PasteJob.Enter(job);
            try
            {
                int[] tileCount = new int[4];
                int[] allTileCount = new int[4];
                int streak = 0;
                foreach (BrushOperations.BrushData data in piece)
                {
                    if (Main.gameMenu || job.Group.Cancelled) break;
                    while (PasteJob.DisabledNow && !Main.gameMenu && !job.Group.Cancelled) Thread.Sleep(TeleportTiles);  // wait while TShock has it disabled
                    BrushOperations.SendBrushPackets(data, tileCount);
                    for (int p = 0; p < 4; p++) { allTileCount[p] += tileCount[p]; tileCount[p] = 0; }
                    if (data.BrushType == 3 && ServerDetection.OnTshockServer && ++streak >= 150)
                    { streak = 0; Thread.Sleep(1050); }   // on TShock, pause after every 150 of these
                    int bucket; int want;
                    switch (data.BrushType)
                    {
                        case 1: bucket = 1; want = PasteJob.EraseRateNow; break;
                        case 3: bucket = 2; want = PasteJob.LiquidRateNow; break;
                        case 4: bucket = 3; want = PasteJob.PaintRateNow; break;
                        default: bucket = 0; want = PasteJob.TileRateNow; break;
                    }
                    want = Math.Max(1, want);
                    bool guard = PacketPacing.ServerSilentGuard || Performance.LowFpsGuard;
                    if (PasteJob.MaxModeNow)
                    { if (allTileCount[bucket] > want || guard) { allTileCount[bucket] = 0; Thread.Sleep(500); } }
                    else if (allTileCount[bucket] % want == 0 || guard) Thread.Sleep(100);
                }
            }
            catch (Exception ex) { PasteJob.Error("Brush error: " + ex.Message); ClientLog.LogException(ex); }
            finally
            {
                // your own part resyncs your player and the mouse item
                if (job.Send == null) NetMessage.SendData(13, -1, -1, null, Main.myPlayer);
                if (job.Send == null) NetMessage.SendData(5, -1, -1, null, Main.myPlayer, PlayerItemSlotID.InventoryMouseItem, Main.LocalPlayer.inventory[PlayerItemSlotID.InventoryMouseItem].prefix);
                PasteJob.Leave();
            }
        }

        /// <summary>On and on a server; a finished group is cleared first.</summary>
        private static bool Usable()
        {
            if (!Enabled || Main.netMode != 1 || Main.gameMenu) return false;
            PasteGroup running = _group;
            if (running != null && running.Finished) Finish(running);
            return true;
        }

        /// <summary>Hands the jobs out to you and the bots and dresses the bots that get one; <paramref name="run"/> does one strip.</summary>
        private static PasteGroup Launch(string kind, List<PasteJob> jobs, List<ClientSession> bots, Action<PasteJob> run, bool quiet, string size)
        {
            var group = new PasteGroup { Kind = kind, Quiet = quiet };
            _parts.Clear();
            int youPart = -1;
            if (YouPasteToo && jobs.Count > 0)
            {
                // yours is the strip nearest where you stand
                float me = Main.LocalPlayer.Center.X;
                youPart = jobs.Select((j, i) => (Distance: Math.Abs(j.LastPosition.X - me), i)).OrderBy(t => t.Distance).First().i;
            }
            var remaining = new List<ClientSession>(bots);
            for (int i = 0; i < jobs.Count; i++)
            {
                PasteJob job = jobs[i];
                job.Group = group;
                if (i == youPart) { group.Jobs.Add(job); continue; }
                if (remaining.Count == 0) continue;   // more strips than bots
                ClientSession s = remaining.OrderBy(b => Math.Abs(b.Position.X - job.LastPosition.X)).First();
                remaining.Remove(s);
                job.Name = s.Name;
                job.PlayerIndex = s.MyIndex;
                job.Send = s.SendRaw;
                job.Disabled = () => s.TShockDisabled;
                job.TileRate = RateOf(s);
                job.MaxMode = BotMaxMode;
                _parts[s] = job;
                s.Pasting = true;
                if (Plumbers && !s.InOutfit) s.WearOutfit(Outfit[0], Outfit[1], Outfit[2], DyeOf(s));
                s.SetWorkBuff(PasteBuff);
                job.MountType = s.WorkMount;
                group.Jobs.Add(job);
            }
            _group = group;
            Last = group;
            _undressAt = DateTime.MaxValue;
            foreach (PasteJob job in group.Jobs.ToList()) run(job);
            if (!quiet)
            {
                int nb = _parts.Count;
                MultiClientManager.Announce("Multi Paste: " + kind.ToLowerInvariant() + " " + size + " in " + group.Jobs.Count + " strips, " + (youPart >= 0 ? "you and " : "") + nb + (nb == 1 ? " bot." : " bots."));
            }
            return group;
        }

        /// <summary>The column bounds of the strips: even shares of the weighted columns, each cut moved within a small slack to a column that does not split a framed tile.</summary>
        private static List<int> Split(List<TileCopy> tiles, int width, int height, int parts)
        {
            // weight per column: one, plus one per tile and wall, and a half per liquid
            var weight = new double[width];
            double total = 0;
            for (int x = 0; x < width; x++)
            {
                double c = 1;
                for (int y = 0; y < height; y++)
                {
                    TileCopy t = tiles[x * height + y];
                    if (t == null) continue;
                    if (t.active()) c++;
                    if (t.wall > 0) c++;
                    if (t.liquid > 0) c += 0.5;
                }
                weight[x] = c;
                total += c;
            }
            var cuts = new List<int> { 0 };
            int slack = Math.Max(2, width / Math.Max(1, parts) / 2);
            double acc = 0;
            int col = 0;
            for (int k = 1; k < parts; k++)
            {
                while (col < width && acc + weight[col] <= total * k / parts) { acc += weight[col]; col++; }   // the column the share reaches
                int minCut = cuts[cuts.Count - 1] + 1, maxCut = width - (parts - k);   // at least a column each, now and in the parts still to come
                if (minCut > maxCut) break;
                int near = Math.Max(minCut, Math.Min(maxCut, col));
                int best = near;
                for (int delta = 0; delta <= slack; delta++)
                {
                    if (near - delta >= minCut && Cuttable(tiles, height, near - delta)) { best = near - delta; break; }
                    if (near + delta <= maxCut && Cuttable(tiles, height, near + delta)) { best = near + delta; break; }
                }
                cuts.Add(best);
                acc = 0;
                for (int x = 0; x < best; x++) acc += weight[x];
                col = best;
            }
            cuts.Add(width);
            return cuts;
        }

        /// <summary>False where one framed tile (furniture, doors, platforms) runs across the cut at <paramref name="column"/>.</summary>
        private static bool Cuttable(List<TileCopy> tiles, int height, int column)
        {
            for (int y = 0; y < height; y++)
            {
                TileCopy left = tiles[(column - 1) * height + y], right = tiles[column * height + y];
                if (left == null || right == null || !left.active() || !right.active() || left.type != right.type) continue;
                if (left.type < Main.tileFrameImportant.Length && Main.tileFrameImportant[left.type]) return false;
            }
            return true;
        }

        /// <summary>Called from the game loop: clears a finished group, undresses the helpers no longer wanted, keeps buffs and has the helpers follow you.</summary>
        internal static void Update()
        {
            PasteGroup group = _group;
            if (group != null && group.Finished) Finish(group);
            if (_group == null && DateTime.UtcNow >= _undressAt)
            {
                _undressAt = DateTime.MaxValue;
                foreach (ClientSession s in MultiClientManager.All.Where(s => s.InOutfit && !Wanted(s))) s.TakeOffOutfit();
            }
            if (Main.GameUpdateCount % 30 == 0) KeepBuffs();
            if (!Enabled) return;
            if (Main.netMode != 1 || Main.gameMenu) { Enabled = false; _called.Clear(); return; }
            if (Main.GameUpdateCount % 30 != 0) return;
            foreach (ClientSession s in Helpers()) if (_called.Add(s) && !s.IsPixie) s.Follow(Main.myPlayer);
        }

        /// <summary>Keeps the work buff and outfit on helpers that are not pasting, and brings helpers far away back to you.</summary>
        private static void KeepBuffs()
        {
            foreach (ClientSession s in MultiClientManager.All)
            {
                if (s.Pasting) continue;
                bool on = Wanted(s);
                s.InMultiPaste = on;
                int want = on ? PasteBuff : 0;
                if (s.WorkBuff != want) s.SetWorkBuff(want);
                s.KeepOwnBuffs();
                if (on && !s.IsPixie && !s.Dead && (s.Script == null || s.Script.Done) && !Main.LocalPlayer.dead && Vector2.Distance(s.Position, Main.LocalPlayer.Center) > 800)
                    s.TeleportTo(Main.LocalPlayer);
                if (on && want > 0 && !s.IsPixie && s.MyIndex >= 0 && s.MyIndex < 255)
                {
                    Player p = Main.player[s.MyIndex];
                    if (p != null && p.active && Array.IndexOf(p.buffType, want) < 0)
                    {
                        DateTime last;
                        if (!_buffsSentAt.TryGetValue(s, out last) || DateTime.UtcNow - last > TimeSpan.FromSeconds(1))
                        { _buffsSentAt[s] = DateTime.UtcNow; s.ResendBuffs(); }
                    }
                }
                if (on && Plumbers && !s.OutfitIntact && (!_dressedAt.TryGetValue(s, out DateTime at) || DateTime.UtcNow - at > TimeSpan.FromSeconds(3)))
                { _dressedAt[s] = DateTime.UtcNow; s.WearOutfit(Outfit[0], Outfit[1], Outfit[2], DyeOf(s)); }
                else if ((!on || !Plumbers) && s.InOutfit && _group == null && DateTime.UtcNow >= _undressAt) s.TakeOffOutfit();
            }
        }

        /// <summary>Helpers that get the buff and the outfit: Multi Paste on, on a server, a candidate in game, not possessed, on your server.</summary>
        private static bool Wanted(ClientSession s) =>
            Enabled && Main.netMode == 1 && !Main.gameMenu
            && IsCandidate(s) && s.State == ClientSessionState.InGame && s.Spawned && !s.Possessed
            && Possession.IsOnMyServer(s);

        /// <summary>A simple dye each dummy keeps from its first strip on.</summary>
        private static int DyeOf(ClientSession s)
        {
            int dye;
            if (!_dyes.TryGetValue(s, out dye)) { dye = SimpleDyes[_random.Next(SimpleDyes.Length)]; _dyes[s] = dye; }
            return dye;
        }

        /// <summary>Puts every dummy where its strip left it, and the group is spent.</summary>
        private static void Finish(PasteGroup group)
        {
            _group = null;
            foreach (var part in _parts)
            {
                ClientSession s = part.Key;
                s.Pasting = false;
                if (s.State == ClientSessionState.InGame) s.PlaceAt(part.Value.LastPosition);
            }
            _parts.Clear();
            _undressAt = DateTime.UtcNow.AddSeconds(10);   // they wear their outfit a little while longer
            try { group.OnFinished?.Invoke(); }
            catch (Exception ex) { ClientLog.LogException(ex); }
            if (!group.Quiet || group.Cancelled)
            {
                double seconds = (DateTime.UtcNow - group.Started).TotalSeconds;
                string kind = group.Kind.ToLowerInvariant();
                MultiClientManager.Announce(group.Cancelled
                    ? "Multi Paste: " + kind + " cancelled."
                    : "Multi Paste: " + kind + " done, " + group.Jobs.Count + " strips in " + seconds.ToString("0.#") + " s.");
            }
        }

        internal static void Load(Terraria.IO.Preferences config)
        {
            SetId = config.Get("MultiPasteSet", "") ?? "";
            config.Get("MultiPasteBotsHere", ref UseBotsHere);
            config.Get("MultiPasteYouToo", ref YouPasteToo);
            config.Get("MultiPastePlumbers", ref Plumbers);
            PasteBuff = config.Get("MultiPasteBuff", 230);
            config.Get("MultiPasteMaxMode", ref BotMaxMode);
            DefaultRate = Math.Max(1, Math.Min(1000, config.Get("MultiPasteRate", 3)));
            Rates = new Dictionary<string, int>(config.Get("MultiPasteRates", new Dictionary<string, int>()) ?? new Dictionary<string, int>(), StringComparer.OrdinalIgnoreCase);
        }

        internal static void Save(Terraria.IO.Preferences config)
        {
            config.Put("MultiPasteSet", SetId ?? "");
            config.Put("MultiPasteBotsHere", UseBotsHere);
            config.Put("MultiPasteYouToo", YouPasteToo);
            config.Put("MultiPastePlumbers", Plumbers);
            config.Put("MultiPasteBuff", PasteBuff);
            config.Put("MultiPasteMaxMode", BotMaxMode);
            config.Put("MultiPasteRate", DefaultRate);
            config.Put("MultiPasteRates", new Dictionary<string, int>(Rates));
        }
    }
}
