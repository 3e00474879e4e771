namespace IxbeLia.Sharing
{
	/// <summary>What a shared file is, from its name (and for .xml its content): it picks the card's icon and what opening it does.</summary>
	public enum FileType
	{
		Picture,
		Character,
		Schematic,
		Item,
		RainbowLetters,
		TileMap,
		World,
		Text,
		Archive,
		Audio,
		Song,
		Other,
	}
}
