using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using IxbeLia.Core;
using IxbeLia.Movement;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.WorldTools
{
    /// <summary>
    /// Searches the client's copy of the world for one tile or liquid on a worker thread: every cell is
    /// read, touching cells found together make one place, and the places come back nearest first.
    /// </summary>
    public static class TileSearch
    {
        /// <summary>Something to search for: a tile type, or a liquid (Type -1 - its liquid type).</summary>
        public sealed class Kind
        {
            public string Id;
            public int Item;
            public string Name;
            public string Internal;
            public int Type;

            public bool IsLiquid => Type < 0;
        }

        /// <summary>Touching cells of what was searched for: the first one read, and how many.</summary>
        public sealed class Place
        {
            public Point Spot;
            public int Count;
        }

        public sealed class Result
        {
            public Kind Kind;
            /// <summary>The share of the world's sections the client had when it searched (1 alone).</summary>
            public float Loaded;
            public List<Place> Places;
            public double Seconds;
            public int Total;
        }

        /// <summary>The found tiles and the ring round a place, on the map.</summary>
        public static readonly Color TileColor = new Color(255, 90, 200);
        public static readonly Color RingColor = new Color(255, 215, 90);

        public static volatile bool Searching;
        public static Kind SearchingFor;
        public static volatile float Progress;
        public static Result Last;

        private static int _run;
        private static List<Kind> _kinds;

        private static List<Kind> Kinds => _kinds ?? (_kinds = Build());

        private static List<Kind> Build()
        {
            var kinds = new List<Kind>
            {
                new Kind { Id = "water", Item = 206, Name = "Water", Internal = "Water", Type = -1 - LiquidID.Water },
                new Kind { Id = "lava", Item = 207, Name = "Lava", Internal = "Lava", Type = -1 - LiquidID.Lava },
                new Kind { Id = "honey", Item = 1128, Name = "Honey", Internal = "Honey", Type = -1 - LiquidID.Honey },
            };
            for (int type = 0; type < TileID.Count; type++)
            {
                string name = TileID.Search.GetName(type);
                kinds.Add(new Kind { Id = type.ToString(), Name = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " "), Internal = name, Type = type });
            }
            return kinds;
        }

        /// <summary>The kinds whose name, internal name or id holds the text (all of them for none).</summary>
        public static List<Kind> Find(string query)
        {
            query = (query ?? "").Trim();
            if (query.Length == 0)
                return Kinds.ToList();
            return Kinds.Where(k => k.Id == query || k.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                                    || k.Internal.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>Searches the world for the kind; a search already running is left behind.</summary>
        public static void Start(Kind kind)
        {
            if (kind == null || Main.gameMenu || Main.tile == null)
                return;
            int run = Interlocked.Increment(ref _run);
            SearchingFor = kind;
            Progress = 0f;
            Searching = true;
            Point from = Main.LocalPlayer.Center.ToTileCoordinates();
            new Thread(() => Search(kind, run, from)) { IsBackground = true, Name = "Tile search" }.Start();
        }

        private static bool Has(Kind kind, int x, int y)
        {
            Tile tile = Main.tile[x, y];
            if (tile == null)
                return false;
            return kind.IsLiquid ? tile.liquid > 0 && tile.liquidType() == -1 - kind.Type : tile.active() && tile.type == kind.Type;
        }

        private static void Search(Kind kind, int run, Point from)
        {
            var clock = Stopwatch.StartNew();
            int w = Main.maxTilesX, h = Main.maxTilesY;
            var seen = new bool[w, h];
            var places = new List<Place>();
            int total = 0;
            var stack = new Stack<Point>();
            try
            {
                for (int x = 0; x < w; x++)
                {
                    if (run != _run || Main.gameMenu)
                        return;
                    Progress = (float)x / w;
                    for (int y = 0; y < h; y++)
                    {
                        if (seen[x, y] || !Has(kind, x, y))
                            continue;
                        var place = new Place { Spot = new Point(x, y) };
                        seen[x, y] = true;
                        stack.Push(new Point(x, y));
                        while (stack.Count > 0)
                        {
                            Point p = stack.Pop();
                            place.Count++;
                            for (int dx = -1; dx <= 1; dx++)
                                for (int dy = -1; dy <= 1; dy++)
                                {
                                    int nx = p.X + dx, ny = p.Y + dy;
                                    if (nx < 0 || ny < 0 || nx >= w || ny >= h || seen[nx, ny] || !Has(kind, nx, ny))
                                        continue;
                                    seen[nx, ny] = true;
                                    stack.Push(new Point(nx, ny));
                                }
                        }
                        total += place.Count;
                        places.Add(place);
                    }
                }
                int sections = Main.maxSectionsX * Main.maxSectionsY;
                Last = new Result
                {
                    Kind = kind,
                    Loaded = Main.netMode != NetmodeID.MultiplayerClient || sections == 0 ? 1f : 1f - (float)MapReveal.CountUnloadedSections() / sections,
                    Places = places.OrderBy(p => Distance(p.Spot, from)).ToList(),
                    Seconds = clock.Elapsed.TotalSeconds,
                    Total = total,
                };
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
            finally
            {
                if (run == _run)
                {
                    Searching = false;
                    Progress = 1f;
                }
            }
        }

        public static float Distance(Point a, Point b) => Vector2.Distance(a.ToVector2(), b.ToVector2());

        /// <summary>Forgets the search (and stops one running).</summary>
        public static void Clear()
        {
            Interlocked.Increment(ref _run);
            Searching = false;
            Last = null;
        }

        /// <summary>Opens the full map centred on the spot.</summary>
        public static void ShowOnMap(Point spot)
        {
            Main.mapFullscreen = true;
            Main.mapFullscreenPos = spot.ToVector2();
        }

        /// <summary>Puts you standing on top of the spot.</summary>
        public static void TeleportTo(Point spot) => TeleportTools.TeleportToTile(spot.X, spot.Y);
    }
}
