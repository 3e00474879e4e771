// Stand-in for the game's Program: LaunchGame runs the headless game loop (see Main and
// HeadlessDriver). The game itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;

namespace Terraria
{
	public static class Program
	{
		public static bool IsXna;
		public static bool IsFna = true;
		public static bool IsMono = Type.GetType("Mono.Runtime") != null;
		public static Dictionary<string, string> LaunchParameters = new Dictionary<string, string>();
		public static string SavePath;

		public static void LaunchGame(string[] args, bool monoArgs = false)
		{
			LaunchParameters = ParseArguments(args);
			SavePath = LaunchParameters.TryGetValue("-savedirectory", out string dir)
				? dir
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "Terraria");
			Main.SavePath = SavePath;
			Directory.CreateDirectory(SavePath);
			using (Main game = new Main())
			{
				HeadlessDriver.Start(Console.In);
				game.Run();
			}
		}

		/// <summary>"-key value" pairs; a key without a value maps to "".</summary>
		public static Dictionary<string, string> ParseArguments(string[] args)
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string key = null;
			foreach (string arg in args)
			{
				if (arg.StartsWith("-") || arg.StartsWith("+"))
				{
					key = arg;
					result[key] = "";
				}
				else if (key != null)
				{
					result[key] = arg;
					key = null;
				}
			}
			return result;
		}
	}
}
