namespace IxbeLia.Items
{
    /// <summary>
    /// The shot patterns an item can borrow (Item.itemShootBehavior, 0 to 93): each is the shooting of
    /// one weapon with its own shot code, and is named by its number. 0 is the item's own shooting.
    /// </summary>
    public static class ShootBehaviors
    {
        public const int Count = 94;

        // The weapon of each pattern (item ids). The last pattern is the Zenith's.
        private static readonly int[] Sources = BuildSources();

        private static int[] BuildSources()
        {
            var sources = new int[Count];
            int[] known = { 534, 964, 1229, 1553, 1569, 2624, 3475, 3540, 3541, 3788 };
            for (int i = 0; i < known.Length; i++)
                sources[i + 1] = known[i];
            sources[Count - 1] = 4956;
            return sources;
        }

        /// <summary>The weapon whose shooting the pattern copies; 0 for none.</summary>
        public static int Source(int behavior) => behavior > 0 && behavior < Count ? Sources[behavior] : 0;

        public static string Name(int behavior) =>
            behavior <= 0 ? Languages.L10n.T("Its own") : Languages.L10n.F("Pattern {0}", behavior);
    }
}
