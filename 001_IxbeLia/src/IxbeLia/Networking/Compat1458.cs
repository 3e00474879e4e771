using System.IO;
using Terraria;
using Terraria.GameContent.UI;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Adapts outgoing and incoming data for servers that are not on the latest protocol.
    /// </summary>
    public static class Compat1458
    {
        public const int MessageCount = 163;
        public const int ProjectileCount = 1136;

        /// <summary>True only while this process is a client on a server that is not on the latest protocol.</summary>
        public static bool Active => !NetworkVersion.IsLatest && Main.netMode == 1;

        public static bool AllowSend(int msgType, int number)
        {
            if (!Active) return true;

            // A projectile packet for a type the server lacks is held back, as is any message id
            // from MessageCount on.
            if (msgType == 27) return Main.projectile[number].type < ProjectileCount;

            return msgType < MessageCount;
        }

        /// <summary>
        /// On servers that are not on the latest protocol, the result is always true.
        /// </summary>
        public static bool Dodgeable(bool flag) => flag || Active;

        /// <summary>
        /// Reads past the optional 16-bit fields so that later reads stay aligned.
        /// </summary>
        public static void SkipItemSize(BinaryReader reader, Terraria.BitsByte flags)
        {
            if (!Active) return;
            if (flags[0]) reader.ReadInt16();
            if (flags[1]) reader.ReadInt16();
        }

        /// <summary>Reads an emote bubble's anchor from its kind and slot index.</summary>
        public static WorldUIAnchor ReadEmoteAnchor(BinaryReader reader, int kind)
        {
            // Unknown kinds and out-of-range ids give an empty anchor.
            int id = reader.ReadUInt16();
            switch (kind)
            {
                case 0 when id < Main.maxNPCs:
                    return new WorldUIAnchor(Main.npc[id]);

                case 1 when id < Main.maxPlayers:
                    // The player's emote timer is set as well.
                    Main.player[id].emoteTime = 360;
                    return new WorldUIAnchor(Main.player[id]);

                case 2 when id < Main.maxProjectiles:
                    return new WorldUIAnchor(Main.projectile[id]);
            }
            return new WorldUIAnchor();
        }
    }
}
