using System;
using IxbeLia.Identity;

namespace IxbeLia.Items
{
    /// <summary>
    /// A maker's stamp on an item: its id, title, tag, creator and tooltip text.
    /// </summary>
    public sealed class ItemMark
    {
        public string Id;
        public string Title;
        public string Description;
        public byte Tag;

        /// <summary>Shown when no better name is known for the creator.</summary>
        public string Creator;

        /// <summary>The account id behind the maker, so a rename carries through.</summary>
        public ulong CreatorId;

        public int NetId;

        /// <summary>
        /// What the tooltip shows, one line per entry: {damage} {crit}
        /// {defense} {mana} and so on are filled from the live item, and
        /// "{info}" keeps the game's own lines. Left empty, the game's
        /// tooltip stays as it is.
        /// </summary>
        public string Info;

        /// <summary>
        /// When set, shown as the creator's name in place of the looked-up one.
        /// </summary>
        public string CreatorShown;

        public const int MaxInfo = 900;
        public const int MaxDescription = 220;
        public const int MaxTitle = 40;

        public ItemMark Copy()
        {
            // A shallow copy. Every field is a string or a value type, so the copy can be changed
            // without touching the original.
            return (ItemMark)MemberwiseClone();
        }

        static readonly Random _random = new Random();

        public static ItemMark New()
        {
            return new ItemMark
            {
                Id = NewId(),
                Tag = 0,
                Creator = Terraria.Main.LocalPlayer != null && !string.IsNullOrEmpty(Terraria.Main.LocalPlayer.name) ? Terraria.Main.LocalPlayer.name : "Terrarian",
                CreatorId = ClientIdentity.Id
            };
        }

        public static string NewId()
        {
            var bytes = new byte[6];
            // Locked because a shared Random is not safe to call from several threads at once.
            lock(_random)
                _random.NextBytes(bytes);
            // Six bytes give twelve lowercase hex characters, for example 0A-1B-... becomes
            // "0a1b...". The id also names the library file.
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public string CreatorName
        {
            get
            {
                return !string.IsNullOrWhiteSpace(CreatorShown) ? CreatorShown : CreatorNames.Of(CreatorId, Creator);
            }
        }

        public bool MadeByMe
        {
            // An id of 0 is never "mine", even when the local id is also 0.
            get { return CreatorId != 0 && CreatorId == ClientIdentity.Id; }
        }
    }
}
