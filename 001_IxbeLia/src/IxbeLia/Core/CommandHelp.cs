using System;
using System.Linq;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;

namespace IxbeLia.Core
{
	/// <summary>
	/// The "every command and what it does" reference. <c>.help</c> shows the section list, a number such
	/// as <c>.help 5</c> or a name such as <c>.help chat</c> shows a page of that section, and
	/// <c>.help .godmode</c> (or any command's other name) explains one command. The command name is read
	/// with or without its prefix, since it is a help query rather than a command.
	/// </summary>
	public static class CommandHelp
	{
		// Commands are short lines, so a page holds a screenful of chat without scrolling.
		const int PageSize = 8;

		static readonly Color Muted = new Color(175, 175, 175);

		internal static void HelpCommand(CommandContext command)
		{
			if (command.ArgumentCount == 0 || command.Parts[1].Length == 0)
			{
				PrintSections();
				return;
			}
			string topic = command.Parts[1];
			// A leading period or the command prefix marks the argument as a command name.
			bool asCommand = topic.Length > 1 && (topic[0] == '.' || topic[0] == ChatCommands.CommandSpecifier);
			if (!asCommand && CommandSection.Find(topic) is CommandSection section)
			{
				int page = 1;
				if (command.ArgumentCount > 1) int.TryParse(command.Parts[2], out page);
				PrintSection(section, page);
				return;
			}
			PrintCommand((asCommand ? topic.Substring(1) : topic).ToLowerInvariant());
		}

		static string Prefix => ChatCommands.CommandSpecifier.ToString();

		static void PrintSections()
		{
			ClientChat.Info(ClientChat.Tint(L10n.T("IxbeLia commands"), ClientChat.AccentColor)
				+ ClientChat.Tint(L10n.T("  -  " + Prefix + "help <number|section> lists them, " + Prefix + "help .<command> explains one"), Muted));
			foreach (var section in CommandSection.All)
			{
				int count = EntriesOf(section).Count;
				ClientChat.Info(ClientChat.Tint(section.Number + ". " + L10n.T(section.Title), section.Color)
					+ ClientChat.Tint(" (" + count + ")", Muted) + "  " + L10n.T(section.Summary));
			}
		}

		static void PrintSection(CommandSection section, int page)
		{
			var entries = EntriesOf(section);
			int pages = Math.Max(1, (entries.Count + PageSize - 1) / PageSize);
			page = Math.Max(1, Math.Min(page, pages));
			ClientChat.Info(ClientChat.Tint(section.Number + ". " + L10n.T(section.Title), section.Color)
				+ ClientChat.Tint(L10n.T("  page " + page + "/" + pages), Muted));
			foreach (var entry in entries.Skip((page - 1) * PageSize).Take(PageSize))
				ClientChat.Info(ClientChat.Tint(Prefix + entry.Name, section.Color) + Arguments(entry)
					+ ClientChat.Tint(" - ", Muted) + L10n.T(entry.Summary));
			ClientChat.Info(ClientChat.Tint(L10n.T(page < pages
				? Prefix + "help " + section.Key + " " + (page + 1) + " for the next page, " + Prefix + "help .<command> for details"
				: Prefix + "help .<command> for details and other names"), Muted));
		}

		static void PrintCommand(string name)
		{
			// An abbreviation is a second name for one command, so it answers with that command rather
			// than failing.
			if (ChatCommands.CommandAbbreviations.TryGetValue(name, out string meaning))
			{
				string target = meaning.TrimStart('.', ChatCommands.CommandSpecifier).Split(' ')[0].ToLowerInvariant();
				ClientChat.Info(ClientChat.Tint(Prefix + name, ClientChat.AccentColor) + " is your abbreviation for "
					+ Prefix + meaning.TrimStart('.', ChatCommands.CommandSpecifier) + ".");
				name = target;
			}
			var info = CommandRegistry.FindHelp(name);
			if (info == null)
			{
				if (CommandRegistry.IsRegistered(name))
					ClientChat.Notice(Prefix + name + " has no description yet.");
				else
					ClientChat.Error("There is no command or section called '" + name + "'. Type " + Prefix + "help to see the sections.");
				return;
			}
			var color = info.Section.Color;
			ClientChat.Info(ClientChat.Tint(Prefix + info.Name, color) + Arguments(info));
			ClientChat.Info(info.Summary);
			if (info.Names.Count > 1)
				ClientChat.Info(ClientChat.Tint(L10n.T("Other names: " + string.Join(", ", info.Names.Skip(1).Select(n => Prefix + n))), Muted));
			ClientChat.Info(ClientChat.Tint(L10n.T("Section: "), Muted) + ClientChat.Tint(L10n.T(info.Section.Title), color)
				+ ClientChat.Tint(" (" + Prefix + "help " + info.Section.Key + ")", Muted));
		}

		static string Arguments(CommandInfo info) => !string.IsNullOrEmpty(info.Usage) ? " " + info.Usage : "";

		static System.Collections.Generic.List<CommandInfo> EntriesOf(CommandSection section)
		{
			return CommandRegistry.HelpEntries.Where(e => e.Section == section).OrderBy(e => e.Name, StringComparer.Ordinal).ToList();
		}
	}
}
