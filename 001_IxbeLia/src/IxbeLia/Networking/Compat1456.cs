using System;
using System.IO;
using Terraria;
using Terraria.DataStructures;
using Terraria.Net.Sockets;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Adapts outgoing and incoming data for servers that speak the 1.4.5.6 protocol.
    /// </summary>
    public static class Compat1456
    {
        /// <summary>
        /// Ids on the legacy side; any id at or above its count is treated as unknown to the
        /// server.
        /// </summary>
        public const int LegacyItemCount = 6148;
        public const int LegacyProjectileCount = 1111;
        public const int LegacyTileCount = 753;
        public const int LegacyWallCount = 367;
        public const int LegacyBuffCount = 389;
        public const int LegacyMountCount = 64;
        public const int LegacyMessageCount = 162;
        public const int LegacyParticleCount = 69;

        /// <summary>
        /// Compared with the module id before it is remapped, so this is in the current numbering.
        /// </summary>
        public const int ParticlesModuleId = 9;

        /// <summary>True only while this process is a client on a server using the 1456 protocol.</summary>
        public static bool Active => NetworkVersion.Current == NetworkVersion.Protocol.V1456 && Main.netMode == 1;

        /// <summary>
        /// An unknown item type is sent as 0: with the client active, 6148 becomes 0 while 6147
        /// passes.
        /// </summary>
        public static int ItemNetId(int type) => Active && type >= LegacyItemCount ? 0 : type;

        public static bool KnownBuff(int type) => !Active || type < LegacyBuffCount;
        public static bool KnownMount(int type) => !Active || type < LegacyMountCount;

        /// <summary>False for packets that a 1.4.5.6 server cannot read.</summary>
        public static bool AllowSend(int msgType, int number, float number2, float number3, float number4)
        {
            if (!Active) return true;
            if (msgType >= LegacyMessageCount) return false;

            switch (msgType)
            {
                case 17:
                    int sub = number;
                    // For sub-actions 1 and 21, number4 is checked against the tile count; for 3
                    // and 22, against the wall count. Other sub-actions are sent.
                    if ((sub == 1 || sub == 21) && (int)number4 >= LegacyTileCount) return false;
                    if ((sub == 3 || sub == 22) && (int)number4 >= LegacyWallCount) return false;
                    break;

                case 79:
                    return (int)number3 < LegacyTileCount;

                case 27:
                    // number must be a valid index into Main.projectile.
                    return Main.projectile[number].type < LegacyProjectileCount;

                case 53:
                case 55:
                    return (int)number2 < LegacyBuffCount;
            }

            return true;
        }

        /// <summary>The ai slot of a projectile type that holds a projectile reference, or -1.</summary>
        public static int ProjectileRefAi(int type) => type switch
        {
            536 or 625 or 626 or 627 or 628 => 0,

            460 or 461 or 618 or 632 or 642 or 644 => 1,

            _ => -1,
        };

        public static bool NeedsUUID(int type) => type is >= 625 and <= 628;

        public static float AiToLegacy(float value)
        {
            var key = (ProjectileKey)value;
            // A key that converts to zero stays 0, so an empty reference stays empty; any other
            // key is reduced to its index.
            return (int)key == 0 ? 0 : key.Index;
        }

        #region Projectile packet

        /// <summary>
        /// Writes packet 27 in the byte layout a 1.4.5.6 reader expects, without changing the projectile itself.
        /// </summary>
        public static void WriteProjectile(BinaryWriter writer, Projectile projectile)
        {
            var key = projectile.key;
            float ai0 = projectile.ai[0];
            float ai1 = projectile.ai[1];
            float ai2 = projectile.ai[2];

            // The ai values are copied into locals, so the conversion changes only what is
            // written.
            switch (ProjectileRefAi(projectile.type))
            {
                case 0: ai0 = AiToLegacy(ai0); break;
                case 1: ai1 = AiToLegacy(ai1); break;
            }

            var bb1 = (Terraria.BitsByte)(byte)0;
            var bb2 = (Terraria.BitsByte)(byte)0;

            bb1[0] = ai0 != 0;
            bb1[1] = ai1 != 0;
            bb2[0] = ai2 != 0;
            bb1[3] = projectile.bannerIdToRespondTo != 0;
            bb1[4] = projectile.damage != 0;
            bb1[5] = projectile.knockBack != 0;
            bb1[6] = projectile.originalDamage != 0;
            bb1[7] = NeedsUUID(projectile.type);
            // Set last because it depends on bb2. Only bit 0 of bb2 is used, so this bit is set
            // exactly when ai2 is nonzero.
            bb1[2] = (byte)bb2 != 0;

            // The write order must match the legacy reader: header first, then each optional field
            // in the order of its flag, with ai2 last.
            writer.Write((short)key.Index);
            Utils.WriteVector2(writer, projectile.position);
            Utils.WriteVector2(writer, projectile.velocity);
            writer.Write((byte)projectile.owner);
            writer.Write((short)projectile.type);
            writer.Write((byte)bb1);

            if (bb1[2]) writer.Write((byte)bb2);
            if (bb1[0]) writer.Write(ai0);
            if (bb1[1]) writer.Write(ai1);
            if (bb1[3]) writer.Write((ushort)projectile.bannerIdToRespondTo);
            if (bb1[4]) writer.Write((short)projectile.damage);
            if (bb1[5]) writer.Write(projectile.knockBack);
            if (bb1[6]) writer.Write((short)projectile.originalDamage);
            // For the types NeedsUUID picks, the key index is written a second time.
            if (bb1[7]) writer.Write((short)key.Index);
            if (bb2[0]) writer.Write(ai2);
        }

        /// <summary>The incoming side of <see cref="AiToLegacy"/>.</summary>
        public static float AiFromLegacy(int owner, float value)
        {
            int clean = (int)value;
            // A value outside 0..1000 or an owner outside 0..255 gives 0, meaning no reference.
            return clean < 0 || clean > 1000 || owner < 0 || owner > byte.MaxValue ? 0f : (float)Projectile.LegacyNetKey(owner, clean, false);
        }

        /// <summary>Converts legacy projectile references held in an NPC's ai.</summary>
        public static void NpcAiFromLegacy(int type, float[] ai)
        {
            switch (type)
            {
                case 401: ai[1] = AiFromLegacy(255, ai[1]); break;
                case 439: ai[2] = AiFromLegacy(255, ai[2]); break;
            }
        }

        public static int ModuleToLegacy(int id)
        {
            // Ids below 5 and from 13 up are shared. Id 5 has no legacy match, and 6..12 shift
            // down by one, so 9 becomes 8.
            if (id is < 5 or >= 13) return id;
            return id == 5 ? -1 : id - 1;
        }

        /// <summary>
        /// Legacy 5..11 become 6..12, and legacy 12 gives -1.
        /// </summary>
        public static int ModuleFromLegacy(int id) => id is < 5 or >= 13 ? id : (id == 12 ? -1 : id + 1);

        /// <summary>
        /// With the client active, 0 and 1 stay, 2 and 3 become 3 and 4, and 4 or more gain two, so
        /// 4 becomes 6.
        /// </summary>
        public static int LeashedTypeFromLegacy(int type) =>
            !Active || type < 2 ? type :
            type < 4 ? type + 1 : type + 2;

        /// <summary>
        /// Rewrites a net module packet's id for a 1.4.5.6 server. False when the packet must be dropped.
        /// </summary>
        public static bool PrepareModulePacket(byte[] data)
        {
            if (!Active || data == null || data.Length < 6) return true;

            // Bytes 3 and 4 hold the module id, low byte first. Byte 5 is the first payload byte,
            // so shorter packets pass untouched.
            int id = data[3] | (data[4] << 8);
            if (id == ParticlesModuleId && data[5] >= LegacyParticleCount) return false;

            int legacy = ModuleToLegacy(id);
            if (legacy < 0) return false;

            // Rewritten in the caller's buffer, so id 10 becomes bytes 9 and 0.
            data[3] = (byte)legacy;
            data[4] = (byte)(legacy >> 8);
            return true;
        }
        #endregion
    }
}
