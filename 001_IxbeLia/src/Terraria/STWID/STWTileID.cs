/*
 * Gives named short tile type numbers for 65 tile kinds, numbered without gaps from 463 through
 * 527, plus a Count of them. Because the values are const, the compiler copies them into every
 * assembly that reads them, so renumbering one means rebuilding that code. Subtracting 463 from
 * any of these numbers gives an offset from 0 to 64, which is one less than Count.
 */
namespace Terraria.STWID
{
    public class STWTileID
    {
        /// <summary>
        /// WoodenClosets at 463 is the lowest value, and each later entry is 463 plus its position
        /// in the list. For example, Chests at 465 is position 2.
        /// </summary>
        public const short WoodenClosets = 463;
        public const short WoodenLecterns = 464;
        public const short Chests = 465;
        public const short Trinkets = 466;
        public const short Scrolls = 467;
        public const short Bookcases = 468;
        public const short Altars = 469;
        public const short Signs = 470;
        /// <summary>
        /// Closed and opened large doors are two separate, adjacent type numbers, 471 and 472.
        /// </summary>
        public const short LargeClosedDoors = 471;
        public const short LargeOpenedDoors = 472;
        public const short Braziers = 473;
        public const short VikingShields = 474;
        public const short Tables = 475;
        public const short Chairs = 476;
        /// <summary>
        /// Candles here (477), and Candelabras, Chandeliers, Lamps and Lanterns (503 to 506), are a
        /// separate numbering from the 17 to 21 values with the same names in STWFlameTextureID.
        /// </summary>
        public const short Candles = 477;
        public const short Beds = 478;
        public const short SpinningBlade = 479;
        public const short WallSign6X4 = 480;
        public const short Sarcophagus = 481;
        public const short GroundTrinkets = 482;
        public const short Banners = 483;
        public const short Standards = 484;
        public const short WallDeco3x3 = 485;
        public const short GroundDeco3x3 = 486;
        public const short GroundDeco2x2 = 487;
        public const short GroundDeco2x3 = 488;
        public const short GroundDeco3x4 = 489;
        public const short GroundDeco3x2 = 490;
        public const short LargeForges = 491;
        public const short WallDeco2x2 = 492;
        public const short WallDeco3x2 = 493;
        public const short Stoves = 494;
        public const short TableDeco2x1 = 495;
        public const short DeadSoldiers = 496;
        public const short OccupiedBeds = 497;
        public const short Anvils = 498;
        public const short DeadHuman = 499;
        public const short Tools2x2 = 500;
        public const short TableDeco2x2 = 501;
        public const short PoWPortals = 502;
        public const short Candelabras = 503;
        public const short Chandeliers = 504;
        public const short Lamps = 505;
        public const short Lanterns = 506;
        public const short WallDeco2x4 = 507;
        public const short Obelisks = 508;
        public const short BearSkinsVertical = 509;
        public const short StackableDeco2x4 = 510;
        public const short StackableDeco4x2 = 511;
        public const short Windows2x2 = 512;
        public const short Windows2x3 = 513;
        public const short Windows3x2 = 514;
        public const short Windows3x3 = 515;
        public const short Chimneys = 516;
        public const short TanningRack = 517;
        public const short IceSlab = 518;
        public const short FrozenSlab = 519;
        public const short HangingCloths = 520;
        public const short TableDeco3x2 = 521;
        public const short HangingFish = 522;
        public const short StuffedWinterSabertooth = 523;
        public const short StackableDeco2x2 = 524;
        public const short BearSkinsHorizontal = 525;
        public const short SummoningPillars = 526;
        /// <summary>
        /// HallowedOre at 527 is the highest value: 527 minus 463, plus one, gives the 65 in Count.
        /// </summary>
        public const short HallowedOre = 527;

        /// <summary>
        /// Count has to equal the number of entries above. Adding a tile after 527 would mean
        /// raising it to 66.
        /// </summary>
        public const short Count = 65;
    }
}
