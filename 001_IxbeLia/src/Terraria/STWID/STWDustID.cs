namespace Terraria.STWID
{
	public static class STWDustID
	{
		/// <summary>
		/// Corrupt Bounds: 270
		/// </summary>
		public const short
		CorruptBounds				= 270;
		public const short Count = 1;
	}
}
