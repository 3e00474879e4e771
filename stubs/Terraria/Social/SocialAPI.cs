// Stand-in for the game's SocialAPI: the platform services (friends, invites, lobbies). No
// platform is rebuilt, so there is none: Mode is None and Network is null.
using Terraria.Social.Base;

namespace Terraria.Social
{
	public enum SocialMode { None, Steam, WeGame }

	public static class SocialAPI
	{
		public static SocialMode Mode = SocialMode.None;
		public static NetSocialModule Network;

		public static void Shutdown() => Network = null;
	}
}
