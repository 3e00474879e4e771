// Stand-in for the game's Mount: which mount the player rides. No mount table: a mount gives no buff.
namespace Terraria
{
	public partial class Mount
	{
		private int _type = -1;

		public bool Active => _type >= 0;
		public int Type => _type;
		public int BuffType => 0;

		public void SetMount(int m, Player mountedPlayer, bool faceLeft = false) => _type = m;

		public void Dismount(Player mountedPlayer, bool noEffects = false) => _type = -1;
	}
}
