using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;

namespace IxbeLia.Menu
{
    public static partial class LobbySections
    {
        /// <summary>The sections' order: the last drop, else the saved one, else the default.</summary>
        private static List<string> Order => _order ?? ClientSettings.Store.Get<List<string>>(StoreKey, null) ?? Default.ToList();
    }
}
