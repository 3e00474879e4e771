namespace Terraria
{
	// The client's additions to the game's Player: per-player flags the client keeps beside the game's own.
	public partial class Player
	{
		/// <summary>Drawn at full brightness whatever the light at its position (previews, portraits).</summary>
		public bool bellatroAlwaysLit;

		/// <summary>Which client this player runs: 0 unknown, 1 IxbeLia, 2 zMod, 3 TerraAngel.</summary>
		public int IxbeLiaKind;

		/// <summary>Seen to vanish while still on the server.</summary>
		public bool wasDetectedInVanish;

		/// <summary>Joined the server and not spawned yet.</summary>
		public bool joining;

		public bool terraAngelDetected;

		public bool zModDetected;

		// Anti-lag: how much of each kind a player sent lately, whether it counts as spam, and for how
		// many more frames the kind is blocked from them.
		public int spammedProjectileCount;

		public int spammedSoundCount;

		public int spammedParticleCount;

		public int spammedNebulaCount;

		public bool isProjectileSpammer;

		public bool isSoundSpammer;

		public bool isParticleSpammer;

		public bool isNebulaSpammer;

		public int blockProjectileRecieveTime;

		public int blockSoundRecieveTime;

		public int blockParticleRecieveTime;

		public int blockNebulaRecieveTime;
	}
}
