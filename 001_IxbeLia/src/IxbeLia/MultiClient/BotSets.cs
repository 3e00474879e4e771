using System;
using System.Collections.Generic;
using System.Linq;
using Terraria;
using Terraria.ID;
using Terraria.IO;

namespace IxbeLia.MultiClient
{
    // Bot sets: named recipes. Each one has its own server, its own members, its own joining
    // rhythm, and its own commands. Join and leave whenever you want.
    public static class BotSets
    {
        public static List<BotSet> Sets = new List<BotSet>();

        // Commands everyone does together, one at a time. When one finishes, the next one goes out.
        public static List<string> AnySteps = new List<string>();
        public static float AnyStepGap = 1.5f;
        public static bool AnyStepsOnReconnect = true;

        // The Pixies hitting things for you: a buff and who to hit.
        public static int PixieBuff = 384;
        public static bool PixiesAttack = true;
        public static float ChaseSeconds = 6f;

        // The common "Attack this" pick: the last NPC someone of yours struck, and when.
        private static int _target = -1;
        private static byte _targetGeneration;
        private static uint _targetAt;

        // The Pixies attacking other players, and who they go after. It has to be you doing the
        // asking, else anyone could swing your Pixies around.
        public static bool PixiesPvp = true;
        public static int PixiePvpDamage = 100;
        private static int _pvpTarget = -1;
        private static uint _pvpAt;

        // Your own strike announces the player as well as the NPC.
        public static void NotePlayerStrike(int player)
        {
            if (player < 0 || player >= Main.maxPlayers || !Main.player[player].active || IsOwn(player)) return;
            _pvpTarget = player;
            _pvpAt = Main.GameUpdateCount;
        }

        // Who the Pixies should be killing. Nothing unless you struck them recently.
        public static Player YourPlayerTarget
        {
            get
            {
                // ChaseSeconds counts in updates at 60 per second, so 6 s is 360 updates. The
                // subtraction is unsigned, so a count that went backwards reads as a huge age and
                // drops the target.
                if (!PixiesPvp || _pvpTarget < 0 || Main.GameUpdateCount - _pvpAt > (uint)(ChaseSeconds * 60f))
                    return null;
                Player p = Main.player[_pvpTarget];
                // IsOwn is checked again because one of your own bots may have taken that slot
                // since the strike.
                return p != null && p.active && !p.dead && p.hostile && !IsOwn(_pvpTarget) ? p : null;
            }
        }

        private static bool IsOwn(int player)
        {
            // Any slot held by one of the sessions counts as yours, as well as your own player.
            return player == Main.myPlayer || MultiClientManager.All.Any(s => s.MyIndex == player);
        }

        // Turns PvP on for the Pixies on your server while your own player has it on, and off
        // again when you turn yours off.
        private static void SyncPvp(List<ClientSession> sessions)
        {
            // Only while connected to a server as a client and out of the menu; otherwise every
            // Pixie is turned back off.
            bool want = Main.netMode == 1 && !Main.gameMenu && Main.LocalPlayer.hostile;
            foreach (ClientSession s in sessions)
            {
                // A possessed bot is under your own control, so its PvP is left as you set it.
                if (s.State != ClientSessionState.InGame || s.Possessed) continue;
                bool hostile = PixiesPvp && s.IsPixie && want && Possession.IsOnMyServer(s);
                // Only changes go out, so a bot already in the wanted state costs no packet. Bots
                // that are not Pixies are only ever switched off here.
                if (s.Hostile == hostile) continue;
                if (hostile || s.IsPixie || s.Hostile) s.SetHostile(hostile);
            }
        }

        // The NPC you just hit, remembered a moment.
        public static void NoteStrike(int npc)
        {
            if (npc < 0 || npc >= Main.maxNPCs || Main.npc[npc] == null || !Main.npc[npc].active ||
                Main.npc[npc].friendly) return;
            _target = npc;
            // The generation is kept so that, if the slot is refilled by a different NPC, the old
            // pick lapses.
            _targetGeneration = Main.npc[npc].generation;
            _targetAt = Main.GameUpdateCount;
        }

        // That NPC, while it is still alive and while you are still hitting things.
        public static NPC YourTarget
        {
            get
            {
                if (!PixiesAttack || _target < 0 || Main.GameUpdateCount - _targetAt > (uint)(ChaseSeconds * 60f))
                    return null;
                NPC n = Main.npc[_target];
                if (n == null || !n.active || n.friendly || n.life <= 0 || n.generation != _targetGeneration)
                    return null;
                return n;
            }
        }

        // The buff is one ID used everywhere. Applying it to whoever is here right now is what
        // makes a new one show in the list at once.
        public static void SetPixieBuff(int buff)
        {
            // An out-of-range ID falls back to 0 rather than being stored.
            PixieBuff = buff >= 0 && buff < BuffID.Count ? buff : 0;
            foreach (ClientSession s in MultiClientManager.All.Where(s => s.IsPixie))
                s.ResendBuffs();
            MultiClientManager.Save();
        }

        // Icons offered in the picker.
        public static readonly int[] Icons = {
            263, 498, 264, 715, 425,
            3507, 4956, 757, 238, 876,
            256, 588, 873, 58,
            75, 560, 43, 267,
            29, 182,
        };

        internal static void Load(Preferences config)
        {
            // A stored null becomes an empty list, so the loops below always have a list to walk.
            Sets = config.Get("Sets", new List<BotSet>()) ?? new List<BotSet>();
            // What the set clipboard currently holds must survive a restart.
            MultiPaste.Load(config);
            // Old saves can lack pieces.
            foreach (BotSet s in Sets)
            {
                s.Members ??= new List<BotMember>();
                s.Steps ??= new List<string>();
                foreach (BotMember m in s.Members) m.Steps ??= new List<string>();
            }
            AnySteps = config.Get("AnySteps", new List<string>()) ?? new List<string>();
            AnyStepGap = config.Get("AnyStepGap", 1.5f);
            config.Get("AnyStepsOnReconnect", ref AnyStepsOnReconnect);
            PixieBuff = config.Get("PixieBuff", 384);
            config.Get("PixiesAttack", ref PixiesAttack);
            ChaseSeconds = config.Get("PixieChaseSeconds", 6f);
            config.Get("PixiesPvp", ref PixiesPvp);
            // Damage is held at 1 or more whatever the saved value says.
            PixiePvpDamage = Math.Max(1, config.Get("PixiePvpDamage", 100));
        }

        internal static void Save(Preferences config)
        {
            config.Put("Sets", Sets);
            MultiPaste.Save(config);
            config.Put("AnySteps", AnySteps);
            config.Put("AnyStepGap", AnyStepGap);
            config.Put("AnyStepsOnReconnect", AnyStepsOnReconnect);
            config.Put("PixieBuff", PixieBuff);
            config.Put("PixiesAttack", PixiesAttack);
            config.Put("PixieChaseSeconds", ChaseSeconds);
            config.Put("PixiesPvp", PixiesPvp);
            config.Put("PixiePvpDamage", PixiePvpDamage);
        }

        public static BotSet Create()
        {
            BotSet s = new BotSet { Name = "Set " + (Sets.Count + 1) };
            // On the server you are already on, so the common case is one click to add.
            if (MultiClientManager.TryGetCurrentServer(out string h, out int p)) { s.Host = h; s.Port = p; }
            Sets.Add(s);
            MultiClientManager.Save();
            return s;
        }

        // A copy of a set, members and settings and all, a step below the original.
        public static BotSet Duplicate(BotSet set)
        {
            BotSet s = new BotSet
            {
                Name = set.Name + " (copy)",
                Icon = set.Icon,
                Host = set.Host,
                Port = set.Port,
                ServerPassword = set.ServerPassword,
                Steps = new List<string>(set.Steps),
                JoinGap = set.JoinGap,
                StepGap = set.StepGap,
                StepsOnReconnect = set.StepsOnReconnect,
                FollowMe = set.FollowMe,
                Fight = set.Fight,
                Ai = set.Ai,
                Members = set.Members.Select(m => new BotMember
                {
                    Name = m.Name, PlayerFile = m.PlayerFile, Uuid = m.Uuid, Login = m.Login,
                    Enabled = m.Enabled, Steps = new List<string>(m.Steps),
                }).ToList(),
            };
            // A set that is not in the list gives IndexOf -1, so the copy is inserted at 0.
            Sets.Insert(Sets.IndexOf(set) + 1, s);
            MultiClientManager.Save();
            return s;
        }

        // Removing a set removes its bots: an orphan bot with no set would never be in any list.
        public static void Delete(BotSet set)
        {
            // Stopping first drops its queued joins while they can still be matched to the set.
            Stop(set, quiet: true);
            Sets.Remove(set);
            MultiClientManager.Save();
        }

        // Adds members named BaseName + number, counting on until the name is free.
        public static void AddNumbered(BotSet set, string baseName, int count)
        {
            baseName = string.IsNullOrWhiteSpace(baseName) ? "Bot" : baseName.Trim();
            // n carries over between members, so with Bot1 and Bot2 taken and a count of 2 this
            // adds Bot3 and Bot4.
            int n = 1;
            for (int made = 0; made < count; made++)
            {
                while (set.Members.Any(m => string.Equals(m.Name, Numbered(baseName, n), StringComparison.OrdinalIgnoreCase)))
                    n++;
                string name = Numbered(baseName, n);
                // Names are capped at 20 characters.
                if (name.Length > 20) name = name.Substring(0, 20);
                set.Members.Add(new BotMember { Name = name });
            }
            MultiClientManager.Save();
        }

        // BaseName + number within 20 characters, shortening the base so the number stays whole.
        private static string Numbered(string baseName, int n)
        {
            string num = n.ToString();
            return baseName.Length + num.Length > 20 ? baseName.Substring(0, Math.Max(0, 20 - num.Length)) + num : baseName + num;
        }

        // Turns an imported list of player names into set members. A list with no set to put it
        // in would just sit there.
        public static void AddNames(BotSet set, IEnumerable<string> names)
        {
            foreach (string raw in names)
            {
                string name = raw.Trim();
                if (name.Length > 20) name = name.Substring(0, 20);
                // Duplicates are skipped ignoring case, including repeats inside the same imported
                // list, since each added name is checked against the ones that follow.
                if (name.Length == 0 || set.Members.Any(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                set.Members.Add(new BotMember { Name = name.Length > 20 ? name.Substring(0, 20) : name });
            }
            MultiClientManager.Save();
        }

        // Brings every bot already running into a set, with the server it is on. Their files and
        // ids are kept, so a restart rejoins the exact same people.
        public static int ImportRunning(BotSet set)
        {
            int added = 0;
            foreach (ClientSession s in MultiClientManager.All.Where(s => !s.UserRemoved))
            {
                if (set.Members.Any(m => string.Equals(m.Name, s.Name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                set.Members.Add(new BotMember { Name = s.Name, PlayerFile = s.TemplatePath ?? "", Uuid = s.Uuid ?? "" });
                // Only the first bot with a known server fills an empty Host. The rest join the
                // set whatever server they are on.
                if (set.Host == null || set.Host.Length == 0)
                {
                    if (!string.IsNullOrEmpty(s.Host)) { set.Host = s.Host; set.Port = s.Port; }
                }
                s.SetId = set.Id;
                // The member just added is the last in the list.
                s.Member = set.Members[set.Members.Count - 1];
                added++;
            }
            MultiClientManager.Save();
            return added;
        }

        // Sessions this set has that are still here. A set member can be removed on its own.
        public static List<ClientSession> Members(BotSet set)
        {
            return MultiClientManager.All.Where(s => s.SetId == set.Id && !s.UserRemoved).ToList();
        }

        public static int Online(BotSet set)
        {
            // A possessed bot counts as online whatever its state.
            return Members(set).Count(s => s.State == ClientSessionState.InGame || s.Possessed);
        }

        public static int Waiting(BotSet set)
        {
            lock (_pending) return _pending.Count(p => p.Set == set);
        }

        public static bool IsRunning(BotSet set)
        {
            return Waiting(set) > 0 || Members(set).Count > 0;
        }

        public static BotSet SetOf(ClientSession s)
        {
            return s.SetId == null ? null : Sets.FirstOrDefault(x => x.Id == s.SetId);
        }

        private sealed class PendingJoin
        {
            public BotSet Set;
            public BotMember Member;
            public DateTime Due;
        }
        private static readonly List<PendingJoin> _pending = new List<PendingJoin>();

        // Sends every member not already in. One every JoinGap second, so they walk down the
        // road instead of appearing in a line.
        public static void Start(BotSet set)
        {
            if (string.IsNullOrWhiteSpace(set.Host) || set.Port <= 0)
            {
                MultiClientManager.AnnounceError(set.Name + ": choose its server first.");
                return;
            }
            List<ClientSession> have = Members(set);
            // Disabled, unnamed and already running members, matched by name ignoring case, are
            // left out.
            List<BotMember> todo = set.Members.Where(m => m.Enabled &&
                    !string.IsNullOrWhiteSpace(m.Name) &&
                    !have.Any(s => string.Equals(s.Name, m.Name, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            lock (_pending)
            {
                // Members already queued are dropped, so pressing Start twice queues nobody twice.
                todo.RemoveAll(m => _pending.Any(p => p.Member == m));
                // The cap of 300 covers running bots and queued joins of every set: 250 running
                // and 30 queued leave 20, so 25 members queue 20 and 5 are left out.
                int space = 300 - MultiClientManager.Count - _pending.Count;
                if (todo.Count == 0) { MultiClientManager.Announce(set.Name + ": every member is already in."); return; }
                if (space <= 0) { MultiClientManager.AnnounceError("Bot limit reached (" + 300 + ")."); return; }
                int over = Math.Max(0, todo.Count - space);
                todo = todo.Take(space).ToList();

                // The first join is due at once, then each one follows after the JoinGap, never
                // less than 0.2 s. A gap of 1.5 with 4 members gives 0, 1.5, 3 and 4.5 s.
                DateTime when = DateTime.UtcNow;
                foreach (BotMember m in todo)
                {
                    _pending.Add(new PendingJoin { Set = set, Member = m, Due = when });
                    when = when.AddSeconds(Math.Max(0.2f, set.JoinGap));
                }
                MultiClientManager.Announce(set.Name + ": " + todo.Count + " joining " + set.Host + ":" + set.Port +
                    (todo.Count > 1 ? ", one every " + set.JoinGap.ToString("0.#") + " s" : "") + "." +
                    (over > 0 ? " " + over + " left out: bot limit " + 300 + "." : ""));
            }
        }

        public static void Stop(BotSet set, bool quiet = false)
        {
            // Queued joins are cleared before the bots are removed, so none of them join after the
            // Stop.
            lock (_pending) _pending.RemoveAll(p => p.Set == set);
            List<ClientSession> bots = Members(set);
            foreach (ClientSession s in bots) MultiClientManager.Remove(s);
            if (!quiet && bots.Count > 0) MultiClientManager.Announce(set.Name + ": " + bots.Count + " bots left.");
        }

        public static void ReconnectAll(BotSet set)
        {
            foreach (ClientSession s in Members(set).Where(s => !s.Possessed))
                MultiClientManager.Reconnect(s);
        }

        // Sends a command line to some bots, out of their own sync.
        public static int RunNow(IEnumerable<ClientSession> bots, string line)
        {
            int n = 0;
            foreach (ClientSession s in bots)
            {
                if (s.State != ClientSessionState.InGame || s.Possessed) continue;
                BotScript.RunLine(s, line);
                n++;
            }
            return n;
        }

        internal static void Update(List<ClientSession> sessions)
        {
            DateTime now = DateTime.UtcNow;

            // The next member of a joining bot set, and the commands everyone shares.
            PendingJoin due = null;
            lock (_pending)
            {
                // Only the head of the queue is checked and at most one join happens per update,
                // so one set's entries run before those of a set queued later.
                if (_pending.Count > 0 && now >= _pending[0].Due)
                {
                    due = _pending[0];
                    _pending.RemoveAt(0);
                }
            }
            // A set deleted while its members waited is not joined.
            if (due != null && Sets.Contains(due.Set))
                Join(due.Set, due.Member);

            foreach (ClientSession s in sessions) BotScript.Tick(s, now);

            // Your player's PvP decides whether your Pixies are out fighting for you.
            if (Main.GameUpdateCount % 10 == 0) SyncPvp(sessions);

            MultiPaste.Update();
        }

        private static void Join(BotSet set, BotMember m)
        {
            // The cap is checked again because bots may have been added after this join was
            // queued.
            if (MultiClientManager.Count >= 300) return;
            ClientSession s = MultiClientManager.CreateFor(m.Name, m.PlayerFile,
                string.IsNullOrEmpty(m.Uuid) ? null : m.Uuid);
            s.SetId = set.Id;
            s.Member = m;
            s.AiEnabled = set.Ai;
            s.FightOverride = set.Fight;
            s.Connect(set.Host, set.Port, string.IsNullOrEmpty(set.ServerPassword) ? null : set.ServerPassword);

            // Writes the UUID it used back into the set, so a restart joins as the same people.
            if (string.IsNullOrEmpty(m.Uuid)) m.Uuid = s.Uuid ?? "";
            MultiClientManager.Save();
        }
    }
}
