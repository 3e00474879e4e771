// Stand-in for the game's Main: the text arrays over the world (the entity arrays are in Main.State.cs).
namespace Terraria
{
	public partial class Main
	{
		public static CombatText[] combatText = new CombatText[100];
		public static PopupText[] popupText = new PopupText[20];
	}
}
