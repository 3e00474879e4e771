// Stand-in for Steamworks.NET: the Steam types the client names. There is no Steam client to talk
// to, so the overlay never opens.
namespace Steamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;
	}

	public static class SteamFriends
	{
		public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }
	}
}
