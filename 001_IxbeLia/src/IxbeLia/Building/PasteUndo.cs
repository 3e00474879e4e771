/*
 * Keeps a bounded stack of tile snapshots and restores the newest one on request. CaptureRegion
 * copies a rectangle cell by cell, PushUndo appends it and trims the oldest entries, and
 * UndoLastPaste pops the newest entry. Before restoring it, UndoLastPaste stops any running paste
 * and waits for it to end, then writes the snapshot back on the main thread. Pushes and pops lock
 * the list itself, so they can run from worker threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;

namespace IxbeLia.Building
{
    public static class PasteUndo
    {
        public sealed class PasteUndoEntry
        {
            public Microsoft.Xna.Framework.Point Position;
            public int SizeX;
            public int SizeY;
            public List<TileCopy> Tiles;
        }

        private static readonly List<PasteUndoEntry> _undoStack = new List<PasteUndoEntry>();
        private const int MaxUndoEntries = 10;
        private const long MaxUndoTiles = 4000000L;

        public static int UndoCount => _undoStack.Count;

        internal static PasteUndoEntry CaptureRegion(Microsoft.Xna.Framework.Point origin, int sizeX, int sizeY)
        {
            // Cells are stored with x in the outer loop and y in the inner loop, so a 2x3 region
            // is kept as (0,0), (0,1), (0,2), (1,0) and so on.
            var entry = new PasteUndoEntry { Position = origin, SizeX = sizeX, SizeY = sizeY, Tiles = new List<TileCopy>(sizeX * sizeY) };
            for (int x = origin.X; x < origin.X + sizeX; x++)
            {
                for (int y = origin.Y; y < origin.Y + sizeY; y++)
                {
                    // A cell outside the world still gets an empty TileCopy, so the list always
                    // holds exactly sizeX*sizeY entries and every index keeps its position.
                    Terraria.Tile t = Terraria.WorldGen.InWorld(x, y, 0) ? Terraria.Main.tile[x, y] : null;
                    entry.Tiles.Add(t != null ? new TileCopy(t) : new TileCopy());
                }
            }
            return entry;
        }

        internal static void PushUndo(PasteUndoEntry entry)
        {
            lock (_undoStack)
            {
                _undoStack.Add(entry);
                // The oldest entries go first. The Count > 1 test keeps the newest entry even when
                // it alone passes the tile limit. Example: three entries of 1,500,000 tiles total
                // 4,500,000, so the first is dropped and 3,000,000 remain.
                while (_undoStack.Count > MaxUndoEntries
                       || (_undoStack.Count > 1 && _undoStack.Sum(e => (long)e.Tiles.Count) > MaxUndoTiles))
                {
                    _undoStack.RemoveAt(0);
                }
            }
        }

        public static void UndoLastPaste()
        {
            PasteUndoEntry entry;
            lock (_undoStack)
            {
                if (_undoStack.Count == 0) { ClientChat.Error("Nothing to undo."); return; }
                entry = _undoStack[_undoStack.Count - 1];
                _undoStack.RemoveAt(_undoStack.Count - 1);
            }
            bool wasPasting = Selection.ConcurrentPastes > 0;
            if (wasPasting) Selection.CancelPaste = true;
            ClientChat.Info("Undoing paste at X: " + entry.Position.X + ", Y: " + entry.Position.Y + " (" + entry.SizeX + "x" + entry.SizeY + ")"
                            + (wasPasting ? ", stopping the current paste first..." : "..."));
            System.Threading.Tasks.Task.Run(delegate
            {
                // Waits at most 300 x 50 ms = 15 s for pastes to notice the cancel, then forces
                // the counter to zero.
                for (int i = 0; i < 300 && Selection.ConcurrentPastes > 0; i++) System.Threading.Thread.Sleep(50);
                if (Selection.ConcurrentPastes > 0) Selection.ConcurrentPastes = 0;
                System.Threading.Thread.Sleep(150);
                Terraria.Main.QueueMainThreadAction(() =>
                {
                    // The multi-client path gets the first try; when it declines, the snapshot
                    // itself is the tile source for a normal paste at the captured position.
                    if (!MultiClient.MultiPaste.TryStartUndo(entry)) PasteEngine.PasteTilesInternal(entry.Position, entry, null);
                });
            });
        }
    }
}
