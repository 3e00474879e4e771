// Stand-in: the places where the shipped game was patched to call the client. Each is a partial
// method that the client implements in its own file (001_IxbeLia/src/Terraria/Main.Hooks.cs);
// built without the client they do nothing.
namespace Terraria
{
	public partial class Main
	{
		/// <summary>Once, when the game starts (the save path is known).</summary>
		static partial void OnClientStart();

		/// <summary>Every update, after input and chat are read.</summary>
		static partial void OnClientUpdate();

		/// <summary>Every draw on the menu, after the game's menu.</summary>
		static partial void OnClientDrawMenu();

		/// <summary>Every draw in a world, after the game's interface.</summary>
		static partial void OnClientDrawInGame();

		/// <summary>Every draw, before the game draws anything.</summary>
		static partial void OnBeforeGameDraw();

		/// <summary>A chat line submitted with Enter; set handled to keep the game from sending it.</summary>
		static partial void OnChatSubmit(string text, ref bool handled);

		/// <summary>The player has entered a world.</summary>
		static partial void OnEnterWorld();

		/// <summary>Every draw, last: the cursor (cursorOverride says which one).</summary>
		static partial void OnDrawCursor();

		/// <summary>Every draw in a world, before and after the inventory: whose inventory the HUD shows.</summary>
		static partial void OnBeginDrawInventory();
		static partial void OnEndDrawInventory();
	}

	public partial class WorldGen
	{
		/// <summary>The player is leaving the world for the menu.</summary>
		static partial void OnLeaveWorld();
	}
}
