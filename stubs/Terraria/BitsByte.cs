// Stand-in for the game's BitsByte: eight flags in one byte.
namespace Terraria
{
	public struct BitsByte
	{
		private byte value;

		public bool this[int key]
		{
			get => (value & 1 << key) != 0;
			set
			{
				if (value)
					this.value |= (byte)(1 << key);
				else
					this.value &= (byte)~(1 << key);
			}
		}

		public static implicit operator byte(BitsByte bb) => bb.value;
		public static implicit operator BitsByte(byte b) => new BitsByte { value = b };
	}
}
