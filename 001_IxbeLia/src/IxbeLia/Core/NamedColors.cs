/*
 * A fixed palette of 16 named colours supports lookup by name, reverse lookup by RGB, hex
 * formatting, and a chat list where each name is tinted in its own colour.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxbeLia.Core;

public static class NamedColors
{
	public static readonly IReadOnlyList<(string Name, Color Color)> All = new(string, Color)[16]
	{
		("Red", new Color(255, 70, 70)),
		("Orange", new Color(255, 150, 50)),
		("Yellow", new Color(255, 230, 80)),
		("Gold", new Color(255, 200, 40)),
		("Lime", new Color(160, 255, 90)),
		("Green", new Color(60, 200, 90)),
		("Teal", new Color(45, 200, 180)),
		("Cyan", new Color(80, 230, 255)),
		("Sky", new Color(140, 200, 255)),
		("Blue", new Color(80, 120, 255)),
		("Purple", new Color(160, 95, 255)),
		("Lavender", new Color(200, 170, 255)),
		("Pink", new Color(255, 150, 210)),
		("Magenta", new Color(255, 102, 255)),
		("White", Color.White),
		("Gray", new Color(150, 150, 150))
	};

	/// <summary>
	/// Trims the name and treats null as empty, then matches ignoring case; "grey" also matches
	/// Gray, and an unknown name gives the default colour and false.
	/// </summary>
	public static bool TryGet(string name, out Color color)
	{
		string text = (name ?? "").Trim();
		foreach (var (name2, color2) in All)
		{
			if (string.Equals(name2, text, System.StringComparison.OrdinalIgnoreCase) || (text.Equals("grey", System.StringComparison.OrdinalIgnoreCase) && name2 == "Gray"))
			{
				color = color2;
				return true;
			}
		}
		color = default(Color);
		return false;
	}

	/// <summary>
	/// Compares only R, G and B, ignoring alpha, and returns the first match in All's order, or
	/// null; for example, (255, 70, 70) gives "Red".
	/// </summary>
	public static string NameOf(Color color)
	{
		foreach (var (name, color2) in All)
		{
			if (color2.R == color.R && color2.G == color.G && color2.B == color.B)
			{
				return name;
			}
		}
		return null;
	}

	/// <summary>
	/// Six uppercase hex digits in RRGGBB order with no alpha; Gray (150, 150, 150) gives "969696".
	/// </summary>
	public static string Hex(Color color)
	{
		return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
	}

	public static string ColoredList()
	{
		List<string> names = new List<string>();
		foreach (var (name, color) in All)
		{
			names.Add(ClientChat.Tint(name.ToLowerInvariant(), color));
		}
		return string.Join(", ", names);
	}
}
