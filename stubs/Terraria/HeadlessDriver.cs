// Stand-in only: feeds the headless game from standard input, one step a frame. A line is typed
// into the chat and submitted as a player would (Enter, text, Enter); a line beginning with "@"
// is a device event: "@key NAME" (press and release; NAME may join keys with "+", e.g.
// LeftControl+V), "@click X Y" (left click at screen X,Y), "@rightclick X Y" (right click there),
// "@type TEXT" (TEXT typed into the text field that has focus, a character a frame through the
// window's text input), "@wait N" (N frames), "@world" (enter a small blank single-player world), "@quit".
// The game quits when standard input ends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace Terraria
{
	public static class HeadlessDriver
	{
		private static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
		private static readonly Queue<Action> steps = new Queue<Action>();
		private static int waitFrames;
		private static bool ended;

		public static void Start(TextReader input)
		{
			var reader = new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null)
					lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true, Name = "stdin" };
			reader.Start();
		}

		/// <summary>Runs one step of the script; called at the start of each update.</summary>
		public static void Tick(Main game)
		{
			if (waitFrames > 0)
			{
				waitFrames--;
				return;
			}
			if (steps.Count == 0)
			{
				if (lines.TryTake(out string line))
					Plan(game, line);
				else if (lines.IsCompleted && !ended)
				{
					ended = true;
					game.Exit();
				}
			}
			if (steps.Count > 0)
				steps.Dequeue()();
		}

		private static void Plan(Main game, string line)
		{
			if (!line.StartsWith("@"))
			{
				steps.Enqueue(() => Keyboard.Feed(new[] { Keys.Enter }));
				steps.Enqueue(() => { Keyboard.Feed(new Keys[0]); Main.chatText = line; });
				steps.Enqueue(() => Keyboard.Feed(new[] { Keys.Enter }));
				steps.Enqueue(() => Keyboard.Feed(new Keys[0]));
				return;
			}
			string[] parts = line.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
			switch (verb)
			{
			case "key":
				Keys[] keys = parts.Skip(1).SelectMany(p => p.Split('+'))
					.Select(k => (Keys)Enum.Parse(typeof(Keys), k, true)).ToArray();
				steps.Enqueue(() => Keyboard.Feed(keys));
				steps.Enqueue(() => Keyboard.Feed(new Keys[0]));
				break;
			case "click":
			case "rightclick":
				int x = int.Parse(parts[1]), y = int.Parse(parts[2]);
				ButtonState left = verb == "click" ? ButtonState.Pressed : ButtonState.Released, right = verb == "click" ? ButtonState.Released : ButtonState.Pressed;
				steps.Enqueue(() => Mouse.Feed(new MouseState(x, y, Mouse.GetState().ScrollWheelValue, left, ButtonState.Released, right, ButtonState.Released, ButtonState.Released)));
				steps.Enqueue(() => Mouse.Feed(new MouseState(x, y, Mouse.GetState().ScrollWheelValue, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released)));
				break;
			case "type":
				string text = line.Substring(line.IndexOf("type", StringComparison.OrdinalIgnoreCase) + 4).TrimStart();
				foreach (char character in text)
					steps.Enqueue(() => TextInputEXT.Feed(character));
				break;
			case "wait":
				waitFrames = parts.Length > 1 ? int.Parse(parts[1]) : 1;
				break;
			case "world":
				steps.Enqueue(Main.EnterBlankWorld);
				break;
			case "quit":
				steps.Enqueue(game.Exit);
				break;
			default:
				Console.Error.WriteLine("Unknown device event: " + line);
				break;
			}
		}
	}
}
