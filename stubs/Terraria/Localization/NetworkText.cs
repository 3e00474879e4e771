// Stand-in for the game's NetworkText, the text a packet carries (NetMessage.SendData). The client
// only ever passes none.
namespace Terraria.Localization
{
	public partial class NetworkText { }
}
