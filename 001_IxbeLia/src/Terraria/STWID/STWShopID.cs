/*
 * Shop identifiers start at 21, so Viking is 21, Merchant is 22 and so on up to Demolitionist at
 * 25.
 */
namespace Terraria.STWID
{
	public enum STWShopID
	{
		Viking = 21,
		Merchant,
		Osono,
		Angler,
		Demolitionist
	}
}
