using System;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Menu
{
    /// <summary>
    /// Tracks which of a remote player's storages (Piggy Bank, Safe, Defender's Forge, Void Vault)
    /// the server has sent slots for.
    /// </summary>
    public static class StorageSync
    {
        private const int StorageSlots = 40;
        /// <summary>
        /// Indexed by player id and storage number. OnSlot never sets column 0 to true because
        /// StorageOf returns 1 to 4 for bank slots, and Received answers true for 0 without reading
        /// it.
        /// </summary>
        private static readonly bool[,] _received = new bool[256, 5];
        private static readonly string[] _names = new string[256];

        /// <summary>
        /// Records that a storage slot of a remote player was sent. A new character name on the
        /// same player slot clears the earlier records first.
        /// </summary>
        public static void OnSlot(int player, int slotId)
        {
            // Only remote players on a multiplayer client are recorded; Received treats the local
            // player as always received.
            if (player < 0 || player >= Main.maxPlayers || Main.netMode != NetmodeID.MultiplayerClient || player == Main.myPlayer)
            {
                return;
            }

            int id = StorageOf(slotId);
            // A slot id outside the four bank ranges maps to 0 and is ignored.
            if (id <= 0)
            {
                return;
            }

            // Remote players have no save file name, so the client cannot know which character
            // these slots belong to: a new character on the same player slot gets them erased.
            string name = Main.player[player]?.name ?? "";
            if (_names[player] != name)
            {
                _names[player] = name;
                for (int storage = 0; storage < 5; storage++)
                {
                    _received[player, storage] = false;
                }
            }

            _received[player, id] = true;
        }

        /// <summary>
        /// True for the local player and for storage 0, otherwise true only once a slot of that
        /// storage arrived for the player's current character.
        /// </summary>
        public static bool Received(int player, int storage)
        {
            if (player == Main.myPlayer || storage == 0)
            {
                return true;
            }

            if (player < 0 || player >= Main.maxPlayers || storage < 0 || storage > 4)
            {
                return false;
            }

            // A storage recorded for a previous character of this player slot is missing for the
            // current one - the same staleness test OnSlot uses to reset the records.
            return _received[player, storage] && _names[player] == (Main.player[player]?.name ?? "");
        }

        private static int StorageOf(int slotId)
        {
            // Each range is StorageSlots wide: Bank1_0 + 39 is the last slot of storage 1, and
            // Bank1_0 + 40 falls through to the next test.
            if (slotId >= PlayerItemSlotID.Bank1_0 && slotId < PlayerItemSlotID.Bank1_0 + StorageSlots)
            {
                return 1;
            }

            if (slotId >= PlayerItemSlotID.Bank2_0 && slotId < PlayerItemSlotID.Bank2_0 + StorageSlots)
            {
                return 2;
            }

            if (slotId >= PlayerItemSlotID.Bank3_0 && slotId < PlayerItemSlotID.Bank3_0 + StorageSlots)
            {
                return 3;
            }

            if (slotId >= PlayerItemSlotID.Bank4_0 && slotId < PlayerItemSlotID.Bank4_0 + StorageSlots)
            {
                return 4;
            }

            return 0;
        }
    }
}
