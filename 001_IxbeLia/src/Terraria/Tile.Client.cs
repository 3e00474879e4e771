using IxbeLia.Building;

namespace Terraria
{
	// The client's addition to the game's Tile: taking every field of a copied tile.
	public partial class Tile
	{
		/// <summary>Makes this tile the same as the copy: block, wall, liquid, paint, coatings, wires and shape.</summary>
		public void LoadFrom(TileCopy copy)
		{
			type = copy.type;
			wall = copy.wall;
			liquid = copy.liquid;
			frameX = copy.frameX;
			frameY = copy.frameY;
			active(copy.active());
			inActive(copy.inActive());
			halfBrick(copy.halfBrick());
			slope(copy.slope());
			actuator(copy.actuator());
			wire(copy.wire());
			wire2(copy.wire2());
			wire3(copy.wire3());
			wire4(copy.wire4());
			color(copy.color());
			wallColor(copy.wallColor());
			liquidType(copy.liquidType());
			invisibleBlock(copy.invisibleBlock());
			invisibleWall(copy.invisibleWall());
			fullbrightBlock(copy.fullbrightBlock());
			fullbrightWall(copy.fullbrightWall());
		}
	}
}
