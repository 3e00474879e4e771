using Terraria;
using Terraria.ID;
using IxbeLia.Gameplay;

namespace IxbeLia.Items
{
    /// <summary>
    /// The id an item goes out on: the mark's chosen id when it has a valid
    /// one, otherwise the item's own.
    /// </summary>
    public static class ItemNet
    {
        public static int Id(Item item)
        {
            // A null item goes out as 0.
            if(item == null)
                return 0;

            // The mark's NetId is used only when it is a real game item id and the item is not
            // air.
            if(item.bellatroMark != null && item.bellatroMark.NetId > ItemID.None && item.bellatroMark.NetId < ItemID.Count && !item.IsAir)
                return LegacyItems.NetId(item.bellatroMark.NetId);

            return LegacyItems.NetId(item.type);
        }
    }
}
