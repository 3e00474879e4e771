/*
 * Holds the single custom shoe accessory ID and a Count of 1.
 */
namespace Terraria.STWID
{
    public class STWAccShoesID
    {
        public const sbyte MikisBoots = 18;
        public const sbyte Count = 1;
    }
}
