/*
 * Holds per-weapon-class constants: WeaponSpeed as integer speed values and WeaponKB as float
 * knockback values. Focus has a speed entry but no knockback entry, and Pistol and Wand knockback
 * is zero.
 */
namespace Terraria.STWID
{
    public class WeaponSpeed
    {
        public const int Shortsword = 15;
        public const int Broadsword = 24;
        public const int Spear = 40;
        public const int Boomerang = 30;
        public const int Bow = 25;
        public const int Pistol = 15;
        public const int Wand = 18;
        public const int Staff = 30;
        public const int Focus = 30;
    }

    public class WeaponKB
    {
        public const float Shortsword = 1.5f;
        public const float Broadsword = 2.0f;
        public const float Spear = 3.0f;
        public const float Boomerang = 2.0f;
        public const float Bow = 2.0f;
        public const float Pistol = 0.0f; //these can not do knockback
        public const float Wand = 0.0f; //these can not do knockback
        public const float Staff = 3.0f;
    }
}
