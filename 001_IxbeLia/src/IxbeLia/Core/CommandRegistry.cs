using System;
using System.Collections.Generic;

namespace IxbeLia.Core
{
	public delegate void CommandHandler(CommandContext command);

	/// <summary>
	/// Every command the client runs. Named commands are grouped into stages between parsers, and a
	/// command is tried against each stage in the order it was registered.
	/// </summary>
	public static class CommandRegistry
	{
		static readonly List<Stage> _stages = new List<Stage>();
		static readonly HashSet<string> _names = new HashSet<string>(StringComparer.Ordinal);
		static readonly List<CommandInfo> _help = new List<CommandInfo>();

		sealed class Stage
		{
			public Func<CommandContext, bool> Parser;
			public readonly Dictionary<string, CommandHandler> Handlers = new Dictionary<string, CommandHandler>(StringComparer.Ordinal);
		}

		public static IReadOnlyList<CommandInfo> HelpEntries => _help;

		public static CommandInfo Register(CommandHandler handler, params string[] names)
		{
			if (_stages.Count == 0 || _stages[_stages.Count - 1].Parser != null) _stages.Add(new Stage());
			var handlers = _stages[_stages.Count - 1].Handlers;
			foreach (string name in names)
				if (_names.Add(name)) handlers[name] = handler;
			return new CommandInfo(names);
		}

		/// <summary>A command with no behaviour of its own, described on its own.</summary>
		public static CommandInfo Describe(CommandSection section, string usage, string summary, params string[] names)
			=> new CommandInfo(names).Help(section, usage, summary);

		internal static void AddHelp(CommandInfo info) => _help.Add(info);

		/// <summary>Any one of a command's names, without the period <c>.help</c> takes.</summary>
		public static CommandInfo FindHelp(string name)
		{
			foreach (var info in _help)
				foreach (string known in info.Names)
					if (string.Equals(known, name, StringComparison.OrdinalIgnoreCase)) return info;
			return null;
		}

		public static void RegisterParser(Func<CommandContext, bool> parser) => _stages.Add(new Stage { Parser = parser });

		public static bool IsRegistered(string name) => _names.Contains(name);

		public static bool TryExecute(CommandContext command)
		{
			foreach (var stage in _stages)
			{
				if (stage.Parser != null)
				{
					if (stage.Parser(command)) return true;
				}
				else if (stage.Handlers.TryGetValue(command.Name, out var handler))
				{
					handler(command);
					return true;
				}
			}
			return false;
		}
	}
}
