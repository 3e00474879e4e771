/*
 * Gives each brush kind a byte number, from 0 to 5, and builds a name lookup over those constants.
 */
using ReLogic.Reflection;

namespace IxbeLia.Building
{
    public class BrushId
    {
        public static readonly IdDictionary Search = IdDictionary.Create<BrushId, byte>();
        /// <summary>
        /// Count is one past the highest brush number, so it only stays right if it is raised with
        /// each new constant.
        /// </summary>
        public static readonly byte Count = 6;
        public const byte TileBrush = 0;
        public const byte EraseBrush = 1;
        public const byte WallBrush = 2;
        public const byte LiquidAndDryBrush = 3;
        public const byte TilePaintBrush = 4;
        public const byte TileExploitBrush = 5;
    }
}
