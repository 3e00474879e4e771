// Stand-in for the game's item drop rules: the client's files import the namespace, but no
// creature drops anything in the stand-in, so no rule is written.
namespace Terraria.GameContent.ItemDropRules
{
	public interface IItemDropRule
	{
	}
}
