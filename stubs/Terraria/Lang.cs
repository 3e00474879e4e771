// Stand-in for the game's Lang: the legacy text tables and the names of items, NPCs, projectiles
// and buffs. No language files are read: a table entry is the LocalizedText of its key, and a name
// is the id's constant name split into words ("IronPickaxe" gives "Iron Pickaxe").
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Terraria.ID;
using Terraria.Localization;

namespace Terraria
{
	public static class Lang
	{
		public static LocalizedText[] menu = Table("menu", 256);
		public static LocalizedText[] misc = Table("misc", 256);
		public static LocalizedText[] inter = Table("inter", 256);
		public static LocalizedText[] gen = Table("gen", 256);
		public static LocalizedText[] prefix = Table("prefix", PrefixID.Count);

		private static LocalizedText[] Table(string name, int count) =>
			Enumerable.Range(0, count).Select(i => Language.GetText("Lang." + name + "." + i)).ToArray();

		private static string Words(bool found, string name) => found ? Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ") : "";

		public static string GetItemNameValue(int id) => Words(ItemID.Search.TryGetName(id, out string name), name);

		public static string GetNPCNameValue(int netID) => Words(NPCID.Search.TryGetName(netID, out string name), name);

		public static LocalizedText GetProjectileName(int type) => Language.GetText("ProjectileName." + (ProjectileID.Search.TryGetName(type, out string name) ? name : type.ToString()));

		public static string GetBuffName(int id) => Words(BuffID.Search.TryGetName(id, out string name), name);

		public static string LocalizedDuration(TimeSpan time, bool abbreviated, bool showAllAvailableUnits)
		{
			string text = "";
			if (time.Days > 0) text += time.Days + (abbreviated ? "d " : " days ");
			if (time.Hours > 0 && (showAllAvailableUnits || text.Length == 0)) text += time.Hours + (abbreviated ? "h " : " hours ");
			if (time.Minutes > 0 && (showAllAvailableUnits || text.Length == 0)) text += time.Minutes + (abbreviated ? "m " : " minutes ");
			if (showAllAvailableUnits || text.Length == 0) text += time.Seconds + (abbreviated ? "s" : " seconds");
			return text.Trim();
		}
	}
}
