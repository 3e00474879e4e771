// Stand-in for the game's MapTile: one cell of the world map (which lookup entry, how lit, which paint).
namespace Terraria.Map
{
	public struct MapTile
	{
		public ushort Type;
		public byte Light;
		public byte Color;

		public static MapTile Create(ushort type, byte light, byte color) => new MapTile { Type = type, Light = light, Color = color };
	}
}
