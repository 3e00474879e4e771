/*
 * Exposes a single shared integer value, 200, through an internal static class.
 */
using Terraria.GameContent.UI;
using Terraria.Graphics;
using Terraria.Graphics.Shaders;
using Terraria.ID;
using Terraria.IO;
using Terraria.Net;
using Terraria.Net.Sockets;
using Terraria.Social;
using Terraria.Utilities;

namespace Terraria
{
    internal static class InitData
    {
        /// <summary>
        /// Set once during type initialization; readonly stops any later reassignment.
        /// </summary>
        public static readonly int MaxNPCs = 200;
    }
}
