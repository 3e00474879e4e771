using Terraria;
using Terraria.ID;
using Terraria.Localization;

namespace IxbeLia.Networking
{
    /// <summary>Sends a game packet with values of its own, leaving the local game as it was.</summary>
    public static class RawPackets
    {
        /// <summary>
        /// As NetMessage.SendData; for an item slot packet (5) the item sent is the one of type
        /// <paramref name="number4"/> instead of what the slot holds, and the slot keeps its own.
        /// </summary>
        public static void SendModifiedData(int msgType, int remoteClient, int ignoreClient, NetworkText text, int number, float number2, float number3, float number4)
        {
            if (msgType != MessageID.SyncEquipment || number < 0 || number >= Main.maxPlayers || number2 < 0 || number2 >= PlayerItemSlotID.Count)
            {
                NetMessage.SendData(msgType, remoteClient, ignoreClient, text, number, number2, number3, number4);
                return;
            }
            var slot = new PlayerItemSlotID.SlotReference(Main.player[number], (int)number2);
            Item kept = slot.Item;
            var sent = new Item();
            sent.SetDefaults((int)number4);
            slot.Item = sent;
            try
            {
                NetMessage.SendData(msgType, remoteClient, ignoreClient, text, number, number2, number3);
            }
            finally
            {
                slot.Item = kept;
            }
        }
    }
}
