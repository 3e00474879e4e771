// Stand-in for the game's platform network module: invites and lobbies through a platform.
namespace Terraria.Social.Base
{
	public abstract class NetSocialModule
	{
		public abstract bool CanInvite();

		public abstract void OpenInviteInterface();
	}
}
