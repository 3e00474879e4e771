using IxbeLia.Networking;
using Terraria.GameContent.UI.States;

namespace Terraria
{
	// The client's side of the multiplayer menu's hook points: the lobby pages are the client's copies.
	public partial class Main
	{
		static partial void OnOpenMenuPage(string page, object entry)
		{
			switch (page)
			{
			case "Lobby":
				MenuUI.SetState(new UIMultiplayerLobby());
				break;
			case "LobbyJoin":
				var lobby = new UIMultiplayerLobby();
				MenuUI.SetState(lobby);
				lobby.SetCategory(UIMultiplayerLobby.CatergorySelection.Join);
				break;
			case "Connect":
				MenuUI.SetState(new UIMultiplayerConnectOptions());
				break;
			case "Edit":
				var options = new UIMultiplayerConnectOptions();
				MenuUI.SetState(options);
				options.SetEditEntry(entry as UIMultiplayerLobby.ServerInformation);
				break;
			case "WorldSelect":
				MenuUI.SetState(new UIWorldSelect());
				break;
			case "HostOptions":
				MenuUI.SetState(new UIMultiplayerHostOptions());
				break;
			case "Invite":
				IngameFancyUI.OpenUIState(new UIInviteMenu());
				break;
			}
		}

		static partial void OnChatSent(string text)
		{
			SscSync.OnChatSent(text);
			IxbeLia.Sharing.ShareChat.OnSend(text);
			IxbeLia.Items.ItemShare.OnSend(text);
		}
	}
}
