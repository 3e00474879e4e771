using IxbeLia.Core;

namespace Terraria
{
	// The client's side of the game's hook points: each leads to the client's one per-frame entry.
	public partial class Main
	{
		static partial void OnClientStart() => ClientLifecycle.Start();

		static partial void OnClientUpdate() => ClientLifecycle.Update();

		static partial void OnClientDrawMenu() => ClientLifecycle.DrawMenu();

		static partial void OnClientDrawInGame() => ClientLifecycle.DrawInGame();

		static partial void OnChatSubmit(string text, ref bool handled) => handled = ClientLifecycle.SubmitChat(text);

		static partial void OnEnterWorld() => ClientLifecycle.EnterWorld();
	}

	public partial class WorldGen
	{
		static partial void OnLeaveWorld() => ClientLifecycle.LeaveWorld();
	}
}
