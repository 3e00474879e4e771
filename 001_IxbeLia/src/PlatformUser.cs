/// <summary>
/// Value type holding a player's id, platform, platform name and host flag, all set by the one
/// constructor.
/// </summary>
public struct PlatformUser
{
	public enum Platform
	{
		None = 0,
		Stadia = 1,
		XBOX = 2,
		PSN = 3,
		Editor = 4,
		Nintendo = 5,
		Steam = 6,
		GameCenter = 7,
		Google = 8,
		Unknown_PC = 9,
		Unknown_Mobile = 10,
		Unknown_Console = 11,
		/// <summary>
		/// Count follows the last platform, so it equals the number of entries above it, None
		/// included.
		/// </summary>
		Count = 12
	}

	public string PlayerId;

	public string PlatformName;

	public Platform PlatformId;

	public bool IsHost;

	public PlatformUser(string id, Platform platform, string platformName, bool host)
	{
		PlayerId = id;
		PlatformName = platformName;
		PlatformId = platform;
		IsHost = host;
	}
}
