// Stand-in for the game's Tile: plain state, each flag its own field, read and written through the
// game's accessor methods and properties.
namespace Terraria
{
	public partial class Tile
	{
		public ushort type;
		public ushort wall;
		public byte liquid;
		public short frameX;
		public short frameY;
		private bool _active, _inActive, _halfBrick, _actuator, _wire, _wire2, _wire3, _wire4;
		private bool _invisibleBlock, _invisibleWall, _fullbrightBlock, _fullbrightWall;
		/// <summary>
		/// Slope, both paint colours and the liquid type are stored as whole bytes here, so any
		/// value set reads back unchanged. The game packs each of them into a few bits of a shared
		/// header, so higher bits are lost there.
		/// </summary>
		private byte _slope, _color, _wallColor, _liquidType;

		public bool active() => _active;
		public void active(bool active) => _active = active;
		public bool nactive() => _active && !_inActive;
		public bool inActive() => _inActive;
		public void inActive(bool inActive) => _inActive = inActive;
		public bool halfBrick() => _halfBrick;
		public void halfBrick(bool halfBrick) => _halfBrick = halfBrick;
		public byte slope() => _slope;
		public void slope(byte slope) => _slope = slope;
		public bool bottomSlope() => _slope == 3 || _slope == 4;
		public bool actuator() => _actuator;
		public void actuator(bool actuator) => _actuator = actuator;
		public bool wire() => _wire;
		public void wire(bool wire) => _wire = wire;
		public bool wire2() => _wire2;
		public void wire2(bool wire2) => _wire2 = wire2;
		public bool wire3() => _wire3;
		public void wire3(bool wire3) => _wire3 = wire3;
		public bool wire4() => _wire4;
		public void wire4(bool wire4) => _wire4 = wire4;
		public byte color() => _color;
		public void color(byte color) => _color = color;
		public byte wallColor() => _wallColor;
		public void wallColor(byte wallColor) => _wallColor = wallColor;
		public byte liquidType() => _liquidType;
		public void liquidType(int liquidType) => _liquidType = (byte)liquidType;
		public bool invisibleBlock() => _invisibleBlock;
		public void invisibleBlock(bool invisibleBlock) => _invisibleBlock = invisibleBlock;
		public bool invisibleWall() => _invisibleWall;
		public void invisibleWall(bool invisibleWall) => _invisibleWall = invisibleWall;
		public bool fullbrightBlock() => _fullbrightBlock;
		public void fullbrightBlock(bool fullbrightBlock) => _fullbrightBlock = fullbrightBlock;
		public bool fullbrightWall() => _fullbrightWall;
		public void fullbrightWall(bool fullbrightWall) => _fullbrightWall = fullbrightWall;

		public bool HasTile => _active;
		public bool HasUnactuatedTile => _active && !_inActive;
		public bool HasActuator => _actuator;
		public ushort TileType => type;
		public ushort WallType => wall;
		public short TileFrameX => frameX;
		public short TileFrameY => frameY;
		public byte TileColor => _color;
		public byte WallColor => _wallColor;
		public byte LiquidAmount => liquid;
		public int LiquidType => _liquidType;
		public bool RedWire => _wire;
		public bool BlueWire => _wire2;
		public bool GreenWire => _wire3;
		public bool YellowWire => _wire4;
		public bool IsTileInvisible => _invisibleBlock;
		public bool IsWallInvisible => _invisibleWall;
		public bool IsTileFullbright => _fullbrightBlock;
		public bool IsWallFullbright => _fullbrightWall;

		/// <summary>Takes the block off the tile; the wall and the liquid stay.</summary>
		public void ClearTile()
		{
			_active = _inActive = _halfBrick = _invisibleBlock = _fullbrightBlock = false;
			_slope = _color = 0;
		}
	}
}
