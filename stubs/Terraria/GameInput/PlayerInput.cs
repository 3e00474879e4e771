// Stand-in for the game's PlayerInput: the frame's mouse, wheel and triggers, read once an update
// from the keyboard and mouse (UpdateInput). A named trigger is down while every key bound to it
// in the current profile's keyboard mode is down. Profiles are kept in "input profiles.json" under
// the save path.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Terraria.IO;

namespace Terraria.GameInput
{
	public enum InputMode { Keyboard, KeyboardUI, Mouse, XBoxGamepad, XBoxGamepadUI }

	public class KeyConfiguration
	{
		public Dictionary<string, List<string>> KeyStatus = new Dictionary<string, List<string>>();
	}

	public class PlayerInputProfile
	{
		public string Name;
		public Dictionary<InputMode, KeyConfiguration> InputModes = new Dictionary<InputMode, KeyConfiguration>
		{
			{ InputMode.Keyboard, new KeyConfiguration() },
			{ InputMode.KeyboardUI, new KeyConfiguration() },
			{ InputMode.Mouse, new KeyConfiguration() },
			{ InputMode.XBoxGamepad, new KeyConfiguration() },
			{ InputMode.XBoxGamepadUI, new KeyConfiguration() },
		};

		public PlayerInputProfile(string name) { Name = name; }
	}

	public class TriggersSet
	{
		public Dictionary<string, bool> KeyStatus = new Dictionary<string, bool>();
		public bool MouseLeft;
		public bool MouseRight;

		public bool KeyStatusHandler(string trigger) => KeyStatus.TryGetValue(trigger, out bool down) && down;
	}

	public class TriggersPack
	{
		public TriggersSet Current = new TriggersSet();
		public TriggersSet Old = new TriggersSet();
		public TriggersSet JustPressed = new TriggersSet();
		public TriggersSet JustReleased = new TriggersSet();
	}

	public static class PlayerInput
	{
		public static TriggersPack Triggers = new TriggersPack();
		public static Dictionary<string, PlayerInputProfile> Profiles = new Dictionary<string, PlayerInputProfile> { { "Custom", new PlayerInputProfile("Custom") } };
		public static PlayerInputProfile CurrentProfile = Profiles["Custom"];
		/// <summary>The names of the triggers the game knows (its controls list).</summary>
		public static readonly List<string> KnownTriggers = new List<string>();

		/// <summary>The keyboard bindings a new profile starts with (the triggers something here reads).</summary>
		public static readonly Dictionary<string, List<string>> DefaultKeyboard = new Dictionary<string, List<string>>
		{
			{ "Inventory", new List<string> { "Escape" } },
			{ "Wiki Lookup", new List<string> { "LeftShift" } },
		};

		static PlayerInput()
		{
			foreach (var bind in DefaultKeyboard)
				CurrentProfile.InputModes[InputMode.Keyboard].KeyStatus[bind.Key] = new List<string>(bind.Value);
		}
		public static bool WritingText;
		public static bool IgnoreMouseInterface;
		public static int MouseX;
		public static int MouseY;
		public static int ScrollWheelDelta;
		public static int ScrollWheelDeltaForUI;
		public static bool UsingGamepad;
		public static bool UsingGamepadUI;
		public static string ListeningTrigger = "";
		public static bool CurrentlyRebinding => ListeningTrigger != "";
		private static int _scrollWheelValue;

		private static string ProfilesPath => Path.Combine(Main.SavePath, "input profiles.json");

		/// <summary>Reads the frame's input; the game's update calls it before anything else looks.</summary>
		public static void UpdateInput()
		{
			MouseState mouse = Mouse.GetState();
			KeyboardState keys = Keyboard.GetState();
			WritingText = false;
			MouseX = mouse.X;
			MouseY = mouse.Y;
			ScrollWheelDelta = ScrollWheelDeltaForUI = mouse.ScrollWheelValue - _scrollWheelValue;
			_scrollWheelValue = mouse.ScrollWheelValue;
			var now = new TriggersSet { MouseLeft = mouse.LeftButton == ButtonState.Pressed, MouseRight = mouse.RightButton == ButtonState.Pressed };
			foreach (var bind in CurrentProfile.InputModes[InputMode.Keyboard].KeyStatus)
				now.KeyStatus[bind.Key] = bind.Value.Count > 0 && bind.Value.All(k => System.Enum.TryParse(k, out Keys key) && keys.IsKeyDown(key));
			TriggersSet old = Triggers.Current;
			Triggers.Old = old;
			Triggers.Current = now;
			Triggers.JustPressed = Compare(now, old);
			Triggers.JustReleased = Compare(old, now);
		}

		/// <summary>What is down in a and not in b.</summary>
		private static TriggersSet Compare(TriggersSet a, TriggersSet b)
		{
			var set = new TriggersSet { MouseLeft = a.MouseLeft && !b.MouseLeft, MouseRight = a.MouseRight && !b.MouseRight };
			foreach (var status in a.KeyStatus)
				set.KeyStatus[status.Key] = status.Value && !b.KeyStatusHandler(status.Key);
			return set;
		}

		public static string GenerateInputTag_ForCurrentGamemode(bool tagForGameplay, string triggerName)
		{
			var mode = CurrentProfile.InputModes[tagForGameplay ? InputMode.Keyboard : InputMode.KeyboardUI];
			return mode.KeyStatus.TryGetValue(triggerName, out List<string> keys) && keys.Count > 0 ? "[" + string.Join("+", keys) + "]" : "";
		}

		/// <summary>
		/// These are empty here; the game's SetZoom methods switch the mouse position and screen
		/// values between world zoom, UI scale and no scale.
		/// </summary>
		public static void SetZoom_World() { }

		public static void SetZoom_UI() { }

		public static void SetZoom_Unscaled() { }

		public static void Save()
		{
			var file = new Preferences(ProfilesPath);
			foreach (var profile in Profiles)
				file.Put(profile.Key, profile.Value.InputModes);
			file.Save();
		}

		public static void Load()
		{
			var file = new Preferences(ProfilesPath);
			if (!file.Load())
				return;
			foreach (var profile in Profiles)
				profile.Value.InputModes = file.Get(profile.Key, profile.Value.InputModes);
		}
	}
}
