// Stand-in for the game's FlexibleTileWand: a placing tool whose item picks a tile and one of
// several styles.
using System.Collections.Generic;

namespace Terraria.GameContent
{
	public partial class FlexibleTileWand
	{
		public struct PlacementOption
		{
			public int ItemTypeToConsume;
			public ushort TileIdToPlace;
			public int TileStyleToPlace;
		}

		private readonly Dictionary<int, List<PlacementOption>> _options = new Dictionary<int, List<PlacementOption>>();

		public void AddVariations_ByRow(int itemType, ushort tileIdToPlace, int tileStyleMultiplier, params int[] stylesInRow)
		{
			if (!_options.TryGetValue(itemType, out List<PlacementOption> options))
				_options[itemType] = options = new List<PlacementOption>();
			foreach (int style in stylesInRow)
				options.Add(new PlacementOption { ItemTypeToConsume = itemType, TileIdToPlace = tileIdToPlace, TileStyleToPlace = style * tileStyleMultiplier });
		}
	}
}
