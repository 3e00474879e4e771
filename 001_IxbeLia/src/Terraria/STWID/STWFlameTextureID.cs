/*
 * Names five flame texture indices, 17 through 21, as short constants, with Count holding how many
 * there are.
 */
namespace Terraria.STWID
{
    public class STWFlameTextureID
    {
        public const short Candles = 17;
        public const short Candelabras = 18;
        public const short Chandeliers = 19;
        public const short Lamps = 20;
        public const short Lanterns = 21;

        public const short Count = 5;
    }
}
