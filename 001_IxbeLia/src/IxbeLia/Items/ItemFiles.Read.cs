using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Terraria.ID;

namespace IxbeLia.Items
{
    public static partial class ItemFiles
    {
        /// <summary>
        /// The designs in an .isaitem pack, or in a .json holding one design or a list of them;
        /// entries that are not items (no item type) are left out.
        /// </summary>
        public static List<ItemDesign> Read(string text)
        {
            JToken token = JToken.Parse(text);
            JToken items = token is JObject pack && pack["Items"] is JArray list ? list : token;
            List<ItemDesign> designs = items is JArray array
                ? array.OfType<JObject>().Select(o => o.ToObject<ItemDesign>()).ToList()
                : new List<ItemDesign> { items.ToObject<ItemDesign>() };
            return designs.Where(d => d != null && d.Type > 0 && d.Type < ItemID.Count).ToList();
        }
    }
}
