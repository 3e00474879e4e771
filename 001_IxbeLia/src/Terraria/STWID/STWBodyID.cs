/*
 * Two consecutive body armor IDs; Count spans 200 to 201 and gives 2.
 */
namespace Terraria.STWID
{
    public class STWBodyID
    {
        public const short ObsidianChest = 200;
        public const short FerrousanguisChest = 201;
        public const short Count = FerrousanguisChest - ObsidianChest + 1;
    }
}
