namespace IxbeLia.Menu
{
    /// <summary>What <c>Player.IxbeLiaKind</c> holds: which client a player runs (3 is TerraAngel).</summary>
    public static class IxbeLiaUser
    {
        public const int KindUnknown = 0;
        public const int KindIxbeLia = 1;
        public const int KindZMod = 2;
    }
}
