/*
 * Tick-count constants for timers, built on 60 ticks per second, so SECOND is 60 and MINUTE is
 * 3600. The ore-named values step up by one minute per tier, from CopperTin at 3600 ticks to
 * Luminite at 15 × 3600 = 54000. Each is const, so every value is fixed and shared.
 */
namespace Terraria.STW
{
    public class Timers
    {
        //constants for timers
        public const short tps = 60; //ticks per second
        public const int SECOND = tps;
        public const int MINUTE = SECOND * 60;

        // Pre-Hardmode
        public const int CopperTin = MINUTE;
        public const int IronLead = MINUTE*2;
        public const int SilverTungsten = MINUTE*3;
        public const int GoldPlatinum = MINUTE*4;

        // Hardmode Pre-Moonlord
        public const int DemoniteCrimtane = MINUTE*5;
        public const int Meteorite = MINUTE*6;
        public const int Obsidian = MINUTE*7;
        public const int Hellstone = MINUTE*8;
        public const int CobaltPalladium = MINUTE*9;
        public const int MythrilOrichalcum = MINUTE*10;
        public const int AdamantiteTitanium = MINUTE*11;
        public const int Hallowed = MINUTE*12;
        public const int Chlorophyte = MINUTE*13;
        public const int ImprovedChlorophyte = MINUTE*14;

        // Post moonlord
        public const int Luminite = MINUTE*15;
    }
}
