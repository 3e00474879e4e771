// Stand-in for the game's PlayerVariantID: the count of player skin variants.
namespace Terraria.ID
{
	public partial class PlayerVariantID
	{
		public const int Count = 12;
	}
}
