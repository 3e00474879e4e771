// Stand-in for the game's Recipe: no recipe table, so the craftable list stays empty.
namespace Terraria
{
	public partial class Recipe
	{
		public static void UpdateRecipeList() { }
	}
}
