using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;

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

		/// <summary>How many cells the brush reaches from the one under the mouse.</summary>
		[Setting("BrushSize", Remembered = true, Min = 0, Max = 50)]
		public static int BrushSize = 2;

		public static void DisableBrushes() => ActiveBrush = -1;

		/// <summary>A brush, the selection or a paste takes the world clicks.</summary>
		public static bool IsInAnyWorldEdit => ActiveBrush >= 0 || Selection.SelectionMode || Selection.PasteMode;

		/// <summary>.brush [name | off] [size]: turns on the brush of that <see cref="BrushId"/> name ("Brush" may be left out), or turns it off.</summary>
		public static void BrushCommand(CommandContext command)
		{
			string name = command.ArgumentCount > 0 ? command.Parts[1] : "";
			if (name.Equals("off", StringComparison.OrdinalIgnoreCase))
			{
				DisableBrushes();
				ClientChat.Info("Brush off.");
				return;
			}
			List<string> names = Enumerable.Range(0, BrushId.Count).Select(id => BrushId.Search.GetName(id)).ToList();
			int brush = names.FindIndex(n => n.Equals(name, StringComparison.OrdinalIgnoreCase) || n.Equals(name + "Brush", StringComparison.OrdinalIgnoreCase));
			if (brush < 0)
			{
				ClientChat.Error("Brushes: " + string.Join(", ", names) + "; or off.");
				return;
			}
			if (Main.gameMenu)
			{
				ClientChat.Error("Join a world first.");
				return;
			}
			if (command.ArgumentCount > 1 && int.TryParse(command.Parts[2], out int size))
				BrushSize = Utils.Clamp(size, 0, 50);
			Selection.SelectionMode = Selection.PasteMode = false;
			PixelArt.DrawPhotoMode = false;
			ActiveBrush = brush;
			ClientChat.Info($"{names[brush]} on ({(BrushCircle ? "circle" : "square")}, size {BrushSize}): hold the left button in the world. .brush off turns it off.");
		}

		/// <summary>The cells a stroke at <paramref name="at"/> covers: the brush's shape, then its pattern.</summary>
		public static IEnumerable<Point> Cells(Point at)
		{
			for (int dx = -BrushSize; dx <= BrushSize; dx++)
				for (int dy = -BrushSize; dy <= BrushSize; dy++)
					if ((!BrushCircle || dx * dx + dy * dy <= BrushSize * BrushSize) && InPattern(at.X + dx, at.Y + dy))
						yield return new Point(at.X + dx, at.Y + dy);
		}

		/// <summary>
		/// Whether the pattern fills a world cell, so strokes side by side line up. Up to 28 and from 31 on,
		/// each even number is the odd one before it inverted; 29 and 30 stand alone.
		/// </summary>
		private static bool InPattern(int x, int y)
		{
			int p = BrushPattern;
			if (p <= 0 || p > 40)
				return true;
			bool inverted = p % 2 == 0 && p != 30;
			int M(int value, int n) => (value % n + n) % n;
			bool on = (inverted ? p - 1 : p) switch
			{
				1 => M(x + y, 2) == 0,                                  // alternating dither
				3 => M(x + y % 2, 3) == 0,                              // horizontal dither, two cells apart
				5 => M(x + y % 2 * 2, 4) == 0,                          // horizontal dither, three apart
				7 => M(y + x % 2, 3) == 0,                              // vertical dither, two apart
				9 => M(y + x % 2 * 2, 4) == 0,                          // vertical dither, three apart
				11 => M(x + y, 3) == 0,                                 // right diagonal
				13 => M(x - y, 3) == 0,                                 // left diagonal
				15 => M(x + y / 2, 2) == 0,                             // alternating up-down dither
				17 => M(x + y, 4) == 0,                                 // right diagonal, three apart
				19 => M(x - y, 4) == 0,                                 // left diagonal, three apart
				21 => M(x + y / 2, 3) == 0,                             // up-down dither stepping right
				23 => M(x - y / 2, 3) == 0,                             // up-down dither stepping left
				25 => M(y, 2) == 0,                                     // horizontal lines
				27 => M(x, 2) == 0,                                     // vertical lines
				29 => M(x + y, 4) == 0 || M(x - y, 4) == 0,             // cross-stitch
				30 => M(x, 2) == 0 && M(y, 2) == 0,                     // every other
				31 => Math.Abs(M(x, 4) - 2) + Math.Abs(M(y, 4) - 2) == 2, // empty diamonds
				33 => M(x - Math.Abs(M(y, 4) - 2), 4) == 0,             // snakes bending right
				35 => M(x + Math.Abs(M(y, 4) - 2), 4) == 0,             // snakes bending left
				37 => M(x, 4) % 3 != 0 && M(y, 4) % 3 != 0,             // coins
				_ => M(x, 5) < 4 && M(y, 5) < 4 && (M(x, 5) % 3 == 0 || M(y, 5) % 3 == 0), // 39, empty squares
			};
			return on != inverted;
		}
	}
}
