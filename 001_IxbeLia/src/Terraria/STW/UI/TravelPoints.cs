/*
 * Builds the list of travel destinations offered to the player and maps each destination's map to
 * a region index. GetDestinations returns the Viking boat list only when the player's
 * TravelZoneVikingBoat flag is set, and null otherwise, so callers must handle a null list. Each
 * TravelPoint holds its map, target point, icon index and a lock flag that is computed once, when
 * the list is built, from the local player's quest progress.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Terraria.STW.UI
{
    public class TravelPoint
    {
        public string _name;
        public STWMap _map;
        public Point _destination;
        public int _icon;
        public bool _locked;

        public TravelPoint(string name, STWMap map, Point destination, int iconOffset, bool locked = false)
        {
            _name = name;
            _map = map;
            _destination = destination;
            _icon = iconOffset;
            _locked = locked;
        }

        /// <summary>
        /// Region index used as the column of the category icon sheet. The tutorial island and any
        /// map not listed here both give 0.
        /// </summary>
        public int GetRegion()
        {
            if (_map == Main.Sivania) {
                return 1;
            }

            if (_map == Main.OdinsFjord) {
                return 3;
            }

            if (_map == Main.Ferrousanguis) {
                return 4;
            }

            if (_map == Main.TutorialIsland)
                return 0;

            if (_map == Main.GreatForest) {
                return 2;
            }
            return 0;
        }
    }

    public class TravelPoints
    {
        public static List<TravelPoint> GetDestinations(STWPlayer player)
        {
            if (player.TravelZoneVikingBoat)
                return VikingBoat(player);

            return null;
        }

        public static List<TravelPoint> VikingBoat(STWPlayer player)
        {
            // Desert Outpost stays locked while the local player's MikisDeliveryService status is
            // below 7. Kriki stays locked until FrozenMirror reaches Quest.CompletedStage.
            List<TravelPoint> TravelList = new List<TravelPoint>()
            {
                new TravelPoint("Eastern Island", Main.Sivania, new Point(8185, 625), 0),
                new TravelPoint("Desert Outpost", Main.Sivania, new Point(3370, 635), 1, (Main.player[Main.myPlayer].questStatusMap[STWID.STWQuestID.MikisDeliveryService] < 7)),
                new TravelPoint("Lost Caverns", Main.OdinsFjord, new Point(615, 455), 2),
                new TravelPoint("Kriki", Main.OdinsFjord, new Point(3735, 462), 3, (Main.player[Main.myPlayer].questStatusMap[STWID.STWQuestID.FrozenMirror]) != Quest.CompletedStage),
            };

            return TravelList;
        }
    }
}
