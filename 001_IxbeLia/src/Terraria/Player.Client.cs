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

		/// <summary>Seen to run TerraAngel; setting it makes that the kind shown (3).</summary>
		public bool terraAngelDetected { get => IxbeLiaKind == 3; set { if (value) IxbeLiaKind = 3; } }

		/// <summary>Seen to run zMod; setting it makes that the kind shown (2).</summary>
		public bool zModDetected { get => IxbeLiaKind == 2; set { if (value) IxbeLiaKind = 2; } }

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
