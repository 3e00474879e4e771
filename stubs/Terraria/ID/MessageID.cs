// Stand-in for the game's MessageID: the packet ids the client sends, with the game's numbers.
namespace Terraria.ID
{
	public partial class MessageID
	{
		public const byte SyncEquipment = 5;
		public const byte PlayerControls = 13;
		public const byte PlayerLifeMana = 16;
		public const byte SyncItem = 21;
		public const byte ItemAnimation = 41;
		public const byte PlayerMana = 42;
		public const byte LucyAxeMessage = 141;
	}
}
