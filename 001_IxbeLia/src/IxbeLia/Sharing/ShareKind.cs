namespace IxbeLia.Sharing
{
	/// <summary>What a chat share carries. The number travels in transfer headers and share pictures.</summary>
	public enum ShareKind : byte
	{
		Character,
		Style,
		Schematic,
	}
}
