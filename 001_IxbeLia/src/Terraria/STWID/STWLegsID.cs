/*
 * Two consecutive leg armor IDs; Count spans 144 to 145 and gives 2.
 */
namespace Terraria.STWID
{
    public class STWLegsID
    {
        public const short ObsidianLegs = 144;
        public const short FerrousanguisLegs = 145;
        public const short Count = FerrousanguisLegs - ObsidianLegs + 1;
    }
}
