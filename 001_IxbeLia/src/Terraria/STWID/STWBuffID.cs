/*
 * Defines eight buff ID constants with consecutive values 195 through 202, plus a count of them.
 */
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;
using Terraria.STWID;

namespace Terraria.STWID
{
    public class STWBuffID
    {
        public const int DemoniteArmorSet = 195;
        public const int ShadowDamage = 196;
        public const int desertResist = 197;
        public const int jungleResist = 198;
        public const int SugarRush = 199;
        public const int Shackled = 200;
        public const int SummonedMinion = 201;
        public const int SummonCooldown = 202;
        
        /// <summary>
        /// Matches the eight constants above, from 195 through 202 inclusive.
        /// </summary>
        public const int Count = 8;
    }
}
