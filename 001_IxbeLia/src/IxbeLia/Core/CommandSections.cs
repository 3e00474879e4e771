/*
 * Groups commands into a fixed, numbered list of sections and holds each command's help text.
 * Sections exist only as the static fields here, and All fixes their order, so a section's number
 * is its position there plus one. A CommandInfo starts with only its names, from
 * CommandRegistry.Register or Describe; calling Help attaches a section, usage and summary and,
 * the first time only, adds it to the registry's help list that the .help pages read.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace IxbeLia.Core
{
	/// <summary>
	/// One place where every command is grouped, so <c>.help</c> can answer in numbers.
	/// </summary>
	public sealed class CommandSection
	{
		/// <summary>
		/// Private, so these static fields are the only sections, and the help listing matches
		/// entries to a section by reference.
		/// </summary>
		CommandSection(string key, string title, Color color, string summary)
			{ Key = key; Title = title; Color = color; Summary = summary; }

		public string Key { get; }
		public string Title { get; }
		public Color Color { get; }
		public string Summary { get; }

		/// <summary>1 based, which is what people type after <c>.help</c>.</summary>
		public int Number => ((IList<CommandSection>)All).IndexOf(this) + 1;

		/// <summary>
		/// Title and Summary are passed through L10n.T when .help prints the section list.
		/// </summary>
		public static readonly CommandSection General = new CommandSection("general", "General", Color.White,
			"help, panel, settings, text color, command prefix, abbreviations");

		public static readonly CommandSection Player = new CommandSection("player", "Player", new Color(110, 230, 120),
			"god mode, infinite mana/ammo, dodge, ghost, difficulty, character");

		public static readonly CommandSection Items = new CommandSection("items", "Items", new Color(255, 170, 70),
			"spawn items and buffs, held item stats, item tweaks");

		public static readonly CommandSection Movement = new CommandSection("movement", "Movement", new Color(90, 210, 255),
			"noclip, teleports, free camera, reach");

		public static readonly CommandSection Combat = new CommandSection("combat", "Combat & NPCs", new Color(255, 95, 95),
			"kill aura, butcher, projectiles, spawn and control NPCs");

		public static readonly CommandSection World = new CommandSection("world", "World", new Color(215, 175, 120),
			"map reveal, world download, chests, seed, world tools");

		public static readonly CommandSection Building = new CommandSection("building", "World Edit", new Color(255, 225, 90),
			"brushes, copy/paste, schematics, pictures, paint, packet rates");

		public static readonly CommandSection Render = new CommandSection("render", "Render & Cosmetic", new Color(225, 140, 255),
			"fullbright, zoom, shaders, rainbow effects, anti-lag");

		public static readonly CommandSection Info = new CommandSection("info", "Info & Server", new Color(120, 160, 255),
			"player list, IDs and data overlays, server detection, rejoin, proxy");

		public static readonly CommandSection Chat = new CommandSection("chat", "Chat", new Color(180, 235, 235),
			"chat color, translation, chat spam, anti-spam, chat box");

		public static readonly CommandSection Music = new CommandSection("music", "Music", new Color(255, 120, 190),
			"play songs and links, queue, volume, music window");

		public static readonly CommandSection Bots = new CommandSection("bots", "Bots & AI", new Color(80, 225, 190),
			"extra clients, possession, AFK AI assistant");

		public static readonly CommandSection Menus = new CommandSection("menus", "Menus Anywhere", new Color(240, 200, 150),
			"piggy bank, safe, forges, stylist, reforge, Journey menu");

		public static readonly CommandSection Plugins = new CommandSection("plugins", "Plugins", new Color(170, 200, 255),
			"plugin overlay, plugin console, commands added by plugins");

		/// <summary>
		/// The order here sets each section's number, so General is 1 and Plugins is 14. Reordering
		/// renumbers what people type after .help.
		/// </summary>
		public static readonly IReadOnlyList<CommandSection> All = new[]
		{
			General, Player, Items, Movement, Combat, World, Building, Render, Info, Chat, Music, Bots, Menus, Plugins,
		};

		/// <summary>
		/// A section by its number, or by its key or title ignoring case; null when there is none.
		/// </summary>
		public static CommandSection Find(string text)
		{
			// Any integer text picks by position only: "5" gives Combat, while "0" or "15" give
			// null with no fallback to key matching.
			if (int.TryParse(text, out int number))
				return number >= 1 && number <= All.Count ? All[number - 1] : null;
			// Key and title both match, ignoring case. .help passes one space-separated word, so a
			// title with spaces such as "Combat & NPCs" is found only through its key.
			return All.FirstOrDefault(s => string.Equals(s.Key, text, System.StringComparison.OrdinalIgnoreCase)
				|| string.Equals(s.Title, text, System.StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>A command in <c>.help</c>: its names, what it looks like with arguments, and what it does.</summary>
	public sealed class CommandInfo
	{
		public System.Collections.Generic.IReadOnlyList<string> Names { get; }
		/// <summary>
		/// The first name is the one listed and sorted in .help, and the rest show as other names,
		/// so names needs at least one entry.
		/// </summary>
		public string Name => Names[0];
		public CommandSection Section { get; private set; }
		public string Usage { get; private set; } = "";
		public string Summary { get; private set; } = "";

		/// <summary>
		/// Keeps every name passed, including any that Register skipped because another command
		/// already held it, so FindHelp can still match them.
		/// </summary>
		internal CommandInfo(System.Collections.Generic.IReadOnlyList<string> names) { Names = names; }

		/// <summary>Describes a command registered before. <paramref name="section"/> says where it belongs.</summary>
		public CommandInfo Help(CommandSection section, string usage, string summary)
		{
			// Read before Section is set, so a second Help call on the same info replaces its
			// section and text without adding a second help entry.
			bool described = Section != null;
			Section = section;
			Usage = usage;
			Summary = summary;
			if (!described) CommandRegistry.AddHelp(this);
			return this;
		}
	}
}
