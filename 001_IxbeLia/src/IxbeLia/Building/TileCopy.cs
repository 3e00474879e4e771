/*
 * A detached copy of one tile: block type, wall, liquid amount, frames and four packed header
 * fields. The Tile constructor reads each flag through the world tile's accessors and stores it
 * through the matching setter here, so the bits land where the header field comments say. CopyFrom
 * copies the raw fields, and isTheSameAs compares them. Every setter masks its value to its
 * field's width and leaves the other bits alone.
 */
using Terraria;

namespace IxbeLia.Building
{
	/// <summary>
	/// A copy of one world tile, kept apart from the world: what the copy, paste, undo and schematic
	/// tools hold. The flags are packed into four header fields, so an empty cell has every header at 0.
	/// </summary>
	public sealed class TileCopy
	{
		public ushort type;
		public ushort wall;
		public byte liquid;
		public short frameX;
		public short frameY;

		/// <summary>Bits 0-4 paint, 5 active, 6 actuated, 7-9 red/blue/green wire, 10 half brick, 11 actuator, 12-14 slope.</summary>
		public ushort sTileHeader;
		/// <summary>Bits 0-4 wall paint, 7 yellow wire.</summary>
		public byte bTileHeader;
		/// <summary>Bits 0-3: invisible block, invisible wall, glowing block, glowing wall.</summary>
		public byte bTileHeader2;
		/// <summary>Bits 0-1 liquid type: 0 water, 1 lava, 2 honey, 3 shimmer.</summary>
		public byte bTileHeader3;

		public TileCopy()
		{
		}

		public TileCopy(Tile tile)
		{
			// A null tile leaves every field at 0, so the result equals one made with the empty
			// constructor.
			if (tile == null)
				return;
			type = tile.type;
			wall = tile.wall;
			liquid = tile.liquid;
			frameX = tile.frameX;
			frameY = tile.frameY;
			// Flags are copied one by one through the setters, not as whole headers, so this class
			// keeps its own bit layout.
			active(tile.active());
			inActive(tile.inActive());
			halfBrick(tile.halfBrick());
			slope(tile.slope());
			actuator(tile.actuator());
			wire(tile.wire());
			wire2(tile.wire2());
			wire3(tile.wire3());
			wire4(tile.wire4());
			color(tile.color());
			wallColor(tile.wallColor());
			liquidType(tile.liquidType());
			invisibleBlock(tile.invisibleBlock());
			invisibleWall(tile.invisibleWall());
			fullbrightBlock(tile.fullbrightBlock());
			fullbrightWall(tile.fullbrightWall());
		}

		/// <summary>
		/// Every field is copied, headers included, so isTheSameAs then holds between the two; a
		/// null source throws when its fields are read.
		/// </summary>
		public void CopyFrom(TileCopy from)
		{
			type = from.type;
			wall = from.wall;
			liquid = from.liquid;
			frameX = from.frameX;
			frameY = from.frameY;
			sTileHeader = from.sTileHeader;
			bTileHeader = from.bTileHeader;
			bTileHeader2 = from.bTileHeader2;
			bTileHeader3 = from.bTileHeader3;
		}

		/// <summary>Same block, wall, liquid and flags; frames count only for an active block.</summary>
		public bool isTheSameAs(TileCopy other)
		{
			if (other == null)
				return false;
			if (sTileHeader != other.sTileHeader || bTileHeader != other.bTileHeader || bTileHeader2 != other.bTileHeader2
			    || bTileHeader3 != other.bTileHeader3 || wall != other.wall || liquid != other.liquid)
				return false;
			// For an inactive block, type and frames are skipped, so two empty cells with
			// different leftover types still match.
			if (!active())
				return true;
			return type == other.type && frameX == other.frameX && frameY == other.frameY;
		}

		private bool S(int bit) => (sTileHeader & (1 << bit)) != 0;

		/// <summary>
		/// Example: S(5, true) on a header of 0 gives 32 (bit 5 set); S(5, false) clears only that
		/// bit.
		/// </summary>
		private void S(int bit, bool on) => sTileHeader = (ushort)(on ? sTileHeader | (1 << bit) : sTileHeader & ~(1 << bit));

		public bool active() => S(5);
		public void active(bool active) => S(5, active);
		public bool inActive() => S(6);
		public void inActive(bool inActive) => S(6, inActive);
		public bool wire() => S(7);
		public void wire(bool wire) => S(7, wire);
		public bool wire2() => S(8);
		public void wire2(bool wire2) => S(8, wire2);
		public bool wire3() => S(9);
		public void wire3(bool wire3) => S(9, wire3);
		public bool halfBrick() => S(10);
		public void halfBrick(bool halfBrick) => S(10, halfBrick);
		public bool actuator() => S(11);
		public void actuator(bool actuator) => S(11, actuator);

		public byte slope() => (byte)((sTileHeader >> 12) & 7);
		/// <summary>
		/// The value is masked to three bits before shifting to bit 12, so slope 9 is stored as 1
		/// (9 &amp; 7).
		/// </summary>
		public void slope(byte slope) => sTileHeader = (ushort)((sTileHeader & ~(7 << 12)) | ((slope & 7) << 12));

		public byte color() => (byte)(sTileHeader & 31);
		/// <summary>
		/// Paint takes the low five bits, so paint 33 is stored as 1 (33 &amp; 31); bits 5 and up
		/// keep their flags.
		/// </summary>
		public void color(byte color) => sTileHeader = (ushort)((sTileHeader & ~31) | (color & 31));

		public byte wallColor() => (byte)(bTileHeader & 31);
		public void wallColor(byte wallColor) => bTileHeader = (byte)((bTileHeader & ~31) | (wallColor & 31));

		public bool wire4() => (bTileHeader & 128) != 0;
		public void wire4(bool wire4) => bTileHeader = (byte)(wire4 ? bTileHeader | 128 : bTileHeader & ~128);

		public byte liquidType() => (byte)(bTileHeader3 & 3);
		/// <summary>
		/// Only two bits are kept, so liquid type 5 is stored as 1 (5 &amp; 3), which reads as
		/// lava.
		/// </summary>
		public void liquidType(int liquidType) => bTileHeader3 = (byte)((bTileHeader3 & ~3) | (liquidType & 3));

		public bool lava() => liquidType() == 1;
		public void lava(bool lava) => SetLiquid(1, lava);
		public bool honey() => liquidType() == 2;
		public void honey(bool honey) => SetLiquid(2, honey);
		public bool shimmer() => liquidType() == 3;
		public void shimmer(bool shimmer) => SetLiquid(3, shimmer);

		/// <summary>
		/// Switching a kind off resets to water (0) only when that kind is the current one;
		/// lava(false) on a honey cell leaves honey.
		/// </summary>
		private void SetLiquid(int kind, bool on)
		{
			if (on)
				liquidType(kind);
			else if (liquidType() == kind)
				liquidType(0);
		}

		private bool B2(int bit) => (bTileHeader2 & (1 << bit)) != 0;

		/// <summary>
		/// Works like S, but on bTileHeader2, whose low four bits hold the invisible and glowing
		/// flags.
		/// </summary>
		private void B2(int bit, bool on) => bTileHeader2 = (byte)(on ? bTileHeader2 | (1 << bit) : bTileHeader2 & ~(1 << bit));

		public bool invisibleBlock() => B2(0);
		public void invisibleBlock(bool invisibleBlock) => B2(0, invisibleBlock);
		public bool invisibleWall() => B2(1);
		public void invisibleWall(bool invisibleWall) => B2(1, invisibleWall);
		public bool fullbrightBlock() => B2(2);
		public void fullbrightBlock(bool fullbrightBlock) => B2(2, fullbrightBlock);
		public bool fullbrightWall() => B2(3);
		public void fullbrightWall(bool fullbrightWall) => B2(3, fullbrightWall);
	}
}
