using System;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Languages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Songs
{
    /// <summary>One song for the list: some are built in, some are files in the songs folder.</summary>
    public sealed class SongEntry
    {
        public Song Song;
        public string Path;             // null for the built-in examples
        public bool BuiltIn;
        public DateTime Added;
        public int Order;
        public DateTime Edited;

        /// <summary>
        /// Built-in entries are keyed by title and files by file name, so built-ins with the same
        /// title share an Id.
        /// </summary>
        public string Id => BuiltIn ? "builtin:" + Song.Title : System.IO.Path.GetFileName(Path ?? "");
        public bool Favorite
        {
            // The favorite flag is kept by SongLibrary, not in the entry.
            get => SongLibrary.IsFavorite(this);
            set => SongLibrary.SetFavorite(this, value);
        }
    }

}
