/*
 * Defines three background ID constants with consecutive values 207 through 209.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;
using Terraria.STWID;

namespace Terraria.STWID
{
    public class STWBackgroundID
    {
        public const short FrozenOcean = 207;
        public const short DesertRiver = 208;
        public const short ForestTunnel = 209;
        
        /// <summary>
        /// Equals the number of constants above, 207 to 209.
        /// </summary>
        public const short Count =  3;
    }
}
