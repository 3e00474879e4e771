// Stand-in for the game's PrefixID: the count of item prefixes.
namespace Terraria.ID
{
	public partial class PrefixID
	{
		public const int Count = 85; // the last count known here (1.4.4.9)
	}
}
