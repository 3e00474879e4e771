using System.Collections.Generic;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Games
{
    /// <summary>
    /// The block edits a game built in the world makes (tiles placed and removed), queued in order
    /// and made by <see cref="Send"/> once a frame. Alone in a world every queued edit is made at
    /// once. On a server each edit is made here and sent as the game's own tile packet, at most
    /// <see cref="PerSecond"/> in a second so a server's flood limit is never crossed; while that
    /// second's share is spent and edits wait, the queue is <see cref="Frozen"/> and the games hold
    /// their play, so the world never falls behind them.
    /// </summary>
    internal sealed class WorldBlocks
    {
        public const int PerSecond = 40;

        /// <summary>The game's tile packet (MessageID 17): action, x, y, tile type.</summary>
        private const int TileManipulation = 17;
        private const int PlaceTile = 1, KillTileNoItem = 4;

        /// <summary>A tile of -1 removes.</summary>
        private struct Edit { public int X, Y, Tile; }

        private readonly Queue<Edit> _queue = new Queue<Edit>();
        private double _secondAt = double.MinValue;
        private int _sentThisSecond;

        /// <summary>Edits still waiting.</summary>
        public int Count => _queue.Count;

        /// <summary>Edits wait because this second's share went out already.</summary>
        public bool Frozen => _queue.Count > 0 && _sentThisSecond >= PerSecond && GameArt.Now - _secondAt < 1;

        /// <summary>Puts a block of <paramref name="tile"/> at a tile position. <paramref name="item"/> is the item that places it; the tile packet names only the tile.</summary>
        public void Place(int x, int y, int tile, short item) => _queue.Enqueue(new Edit { X = x, Y = y, Tile = tile });

        /// <summary>Takes the block at a tile position away, dropping nothing.</summary>
        public void Remove(int x, int y) => _queue.Enqueue(new Edit { X = x, Y = y, Tile = -1 });

        /// <summary>Forgets every edit not made yet.</summary>
        public void Clear() => _queue.Clear();

        /// <summary>Makes the waiting edits, as many as this second still allows on a server.</summary>
        public void Send()
        {
            bool online = Main.netMode == NetmodeID.MultiplayerClient;
            if (GameArt.Now - _secondAt >= 1)
            {
                _secondAt = GameArt.Now;
                _sentThisSecond = 0;
            }
            while (_queue.Count > 0 && (!online || _sentThisSecond < PerSecond))
            {
                Edit edit = _queue.Dequeue();
                if (!WorldGen.InWorld(edit.X, edit.Y) || Main.tile[edit.X, edit.Y] == null)
                    continue;
                if (online)
                    _sentThisSecond++;
                if (edit.Tile < 0)
                {
                    WorldGen.KillTile(edit.X, edit.Y, noItem: true);
                    if (online)
                        NetMessage.SendData(TileManipulation, -1, -1, null, KillTileNoItem, edit.X, edit.Y);
                    continue;
                }
                Tile tile = Main.tile[edit.X, edit.Y];
                tile.active(true);
                tile.type = (ushort)edit.Tile;
                tile.halfBrick(false);
                tile.slope(0);
                WorldGen.SquareTileFrame(edit.X, edit.Y);
                if (online)
                    NetMessage.SendData(TileManipulation, -1, -1, null, PlaceTile, edit.X, edit.Y, edit.Tile);
            }
        }
    }
}
