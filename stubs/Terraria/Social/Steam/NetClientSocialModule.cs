// Stand-in for the game's client-side platform network module: joining a friend's lobby. The
// platform is not rebuilt, so there is no lobby to join.
using Terraria.Social.Base;

namespace Terraria.Social.Steam
{
	public class NetClientSocialModule : NetSocialModule
	{
		public override bool CanInvite() => false;

		public override void OpenInviteInterface() { }

		public void ConnectToLobby(ulong lobbyId, bool isFriendsJoin) { }
	}
}
