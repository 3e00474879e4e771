using IxbeLia.Core;

namespace IxbeLia.Building
{
	/// <summary>Which world-edit brush is on (a <see cref="BrushId"/>, or none), and its shape and pattern.</summary>
	public static class BrushState
	{
		/// <summary>The brush that is on, or -1.</summary>
		public static int ActiveBrush = -1;

		/// <summary>Which cells of a stroke the brush fills (0 every cell; the others dither or draw lines).</summary>
		[Setting("BrushPattern", Remembered = true, Min = 0, Max = 40)]
		public static int BrushPattern;

		/// <summary>Round brush; off it is square.</summary>
		[Setting("BrushCircle", Remembered = true)]
		public static bool BrushCircle;

		public static void DisableBrushes() => ActiveBrush = -1;

		/// <summary>A brush, the selection or a paste takes the world clicks.</summary>
		public static bool IsInAnyWorldEdit => ActiveBrush >= 0 || Selection.SelectionMode || Selection.PasteMode;
	}
}
