/*
 * Presses the local player's use-item and use-tile controls on a schedule, treating 60 ticks as
 * one second. SetEnabled resets the shared tick counter, click counter and start time. Apply
 * checks the time limit and pause conditions, then uses Mode to decide whether the current tick
 * counts as pressed, and sets the controls chosen by Button. AutoClickerCommand turns chat tokens
 * into the setting fields, then enables the clicker and saves settings.
 */
using System;
using IxbeLia.Core;
using IxbeLia.Menu;
using Microsoft.Xna.Framework;
using Terraria;

namespace IxbeLia.Gameplay
{
	/// <summary>
	/// Clicks (or holds) the mouse button for you, independent of movement.
	/// This works through controlUseItem / controlUseTile.
	/// </summary>
	public static class AutoClicker
	{
		public enum AutoClickMode
		{
			Hold,
			Click,
			HoldAndRelease
		}

		public enum AutoClickButton
		{
			Left,
			Right,
			Both
		}

		[Setting("AutoClickMode")]
		public static AutoClickMode Mode = AutoClickMode.Click;

		[Setting("AutoClickButton")]
		public static AutoClickButton Button = AutoClickButton.Left;

		[Setting("AutoClickCps", Min = 0.05f, Max = 30f)]
		public static float ClicksPerSecond = 10f;

		[Setting("AutoClickHoldSeconds", Min = 0.05f, Max = 3600f)]
		public static float HoldSeconds = 2f;

		[Setting("AutoClickReleaseSeconds", Min = 0.05f, Max = 3600f)]
		public static float ReleaseSeconds = 0.5f;

		/// <summary>Stop after this many minutes. 0 = never.</summary>
		[Setting("AutoClickMinutes", Min = 0f, Max = 100000f)]
		public static int TimeLimitMinutes;

		/// <summary>Do not click while the inventory is open (so it can be reorganised safely).</summary>
		[Setting("AutoClickPauseInInventory")]
		public static bool PauseInInventory;

		public static bool Enabled;

		/// <summary>
		/// Counts the ticks that got past Apply's pause checks since the last SetEnabled; every
		/// mode schedule is taken modulo this value.
		/// </summary>
		private static int _tick;
		private static long _clickCount;
		private static DateTime _startedAt;

		/// <summary>Switch the auto clicker on or off and tell the player.</summary>
		public static void SetEnabled(bool enabled)
		{
			Enabled = enabled;
			// Starting from zero makes Click mode press on the first counted tick and
			// HoldAndRelease begin in its hold phase.
			_tick = 0;
			_clickCount = 0;
			_startedAt = DateTime.UtcNow;
			ClientChat.Info("Auto Clicker " + (enabled ? "Enabled  (" + Describe() + ")" : "Disabled"));
		}

		/// <summary>One-line description of the current configuration.</summary>
		public static string Describe()
		{
			// For example, Click mode at 10 with the Left button reads "10 clicks/s with the left
			// button".
			string button = Button.ToString().ToLower() + " button";
			string limit = TimeLimitMinutes > 0 ? ", stops after " + TimeLimitMinutes + " min" : "";
			switch (Mode)
			{
				case AutoClickMode.Hold:
					return "holding the " + button + limit;
				case AutoClickMode.Click:
					return ClicksPerSecond.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " clicks/s with the " + button + limit;
				default:
					return "hold " + HoldSeconds.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " s, release "
						+ ReleaseSeconds.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " s, " + button + limit;
			}
		}

		public static void Apply(Player player)
		{
			// Only the local player is ever driven, so other players passed in are ignored.
			if (!Enabled || Main.gameMenu || player.whoAmI != Main.myPlayer)
				return;

			// The limit runs on wall-clock time from _startedAt, so ticks spent paused still use
			// up the limit.
			if (TimeLimitMinutes > 0 && (DateTime.UtcNow - _startedAt).TotalMinutes >= TimeLimitMinutes)
			{
				// Enabled is set directly instead of through SetEnabled, so _clickCount keeps its
				// value for the message below.
				Enabled = false;
				ClientChat.Info("Auto Clicker stopped after " + TimeLimitMinutes + " minute" + (TimeLimitMinutes == 1 ? "" : "s") + " (" + _clickCount + " clicks).");
				return;
			}

			// Returning here skips the _tick increment, so the schedule freezes and picks up where
			// it stopped.
			if (player.dead || player.ghost || Main.mapFullscreen || !Main.mouseItem.IsAir
				|| InputState.TildeTerminal || (PauseInInventory && Main.playerInventory)
				|| Building.BrushState.IsInAnyWorldEdit)
				return;

			// Is the button pressed on this tick?
			bool pressed;
			switch (Mode)
			{
				case AutoClickMode.Hold:
					pressed = true;
					break;
				case AutoClickMode.Click:
					{
						// Example: 10 cps gives 60/10 = 6, a press every 6th tick. The floor of 2
						// keeps one unpressed tick between presses, so 30 cps gives a period of 2.
						int period = Math.Max(2, (int)Math.Round(60f / ClicksPerSecond));
						pressed = _tick % period == 0;
						break;
					}
				default: // HoldAndRelease (cycle: hold so long, pause so long, repeat)
					{
						int holdTicks = Math.Max(1, (int)Math.Round(HoldSeconds * 60f));
						int releaseTicks = Math.Max(1, (int)Math.Round(ReleaseSeconds * 60f));
						// Example: hold 2 s and release 0.5 s give 120 and 30 ticks. Ticks 0–119
						// of each 150-tick cycle press and ticks 120–149 release.
						pressed = _tick % (holdTicks + releaseTicks) < holdTicks;
						break;
					}
			}

			// Count one click per press (not per tick) in the held modes.
			if (Mode == AutoClickMode.Click ? pressed
				: Mode == AutoClickMode.HoldAndRelease ? _tick % (Math.Max(1, (int)Math.Round(HoldSeconds * 60f)) + Math.Max(1, (int)Math.Round(ReleaseSeconds * 60f))) == 0
				: _tick == 0)
				_clickCount++;

			// _tick advances on unpressed ticks too, so the modulo schedules keep moving.
			_tick++;
			if (!pressed)
				return;

			// Left sets only controlUseItem, Right only controlUseTile, and Both sets the two; the
			// flags are only set to true here, never cleared.
			if (Button != AutoClickButton.Right)
				player.controlUseItem = true;
			if (Button != AutoClickButton.Left)
				player.controlUseTile = true;
		}

		internal static void AutoClickerCommand(CommandContext command)
		{
			string[] parts = command.Parts;
			// parts[0] is the command word, so a bare command toggles the clicker.
			if (parts.Length == 1)
			{
				SetEnabled(!Enabled);
				return;
			}

			// The value stays null unless on, off or stop appears, and in that case the final
			// SetEnabled turns the clicker on.
			bool? on = null;
			for (int i = 1; i < parts.Length; i++)
			{
				string token = parts[i].ToLowerInvariant();
				if (token.Length == 0)
					continue;
				switch (token)
				{
					case "on": on = true; break;
					case "off":
					case "stop": on = false; break;
					case "hold": Mode = AutoClickMode.Hold; break;
					case "click":
					case "clicks": Mode = AutoClickMode.Click; break;
					case "cycle":
					case "holdrelease": Mode = AutoClickMode.HoldAndRelease; break;
					case "left": Button = AutoClickButton.Left; break;
					case "right": Button = AutoClickButton.Right; break;
					case "both": Button = AutoClickButton.Both; break;
					case "inv":
						PauseInInventory = !PauseInInventory;
						ClientChat.Info("Auto Clicker pauses with the inventory open: " + (PauseInInventory ? "yes" : "no"));
						break;
					default:
						{
							float number;
							// Substring(5) drops the "hold=" prefix; a value that fails to parse
							// falls through to the later branches.
							if (token.StartsWith("hold=") && TryParseNumber(token.Substring(5), out number))
							{
								HoldSeconds = MathHelper.Clamp(number, 0.05f, 3600f);
								Mode = AutoClickMode.HoldAndRelease;
							}
							else if (token.StartsWith("release=") && TryParseNumber(token.Substring(8), out number))
							{
								ReleaseSeconds = MathHelper.Clamp(number, 0.05f, 3600f);
								Mode = AutoClickMode.HoldAndRelease;
							}
							else if ((token.StartsWith("min=") || token.StartsWith("time=")) && TryParseNumber(token.Substring(token.IndexOf('=') + 1), out number))
								TimeLimitMinutes = Math.Max(0, (int)number);
							else if (TryParseNumber(token.Replace("cps", "").TrimEnd('s'), out number))
							{
								// Reached by a bare number with an optional "cps" or trailing "s",
								// such as "8", "8cps" or "8s".
								ClicksPerSecond = MathHelper.Clamp(number, 0.05f, 30f);
								Mode = AutoClickMode.Click;
							}
							else
							{
								// An unrecognised token ends parsing. Settings changed by earlier
								// tokens keep their values, but the clicker is not re-enabled and
								// nothing is saved.
								ClientChat.Error("Usage: .autoclick [on|off] [hold|click|cycle] [cps] [left|right|both] [hold=seconds] [release=seconds] [min=minutes] [inv]");
								ClientChat.Notice("Examples: .ac 8   .ac hold right   .ac cycle hold=3 release=0.5   .ac 20 min=60");
								return;
							}

							break;
						}
				}
			}

			// Every fully parsed command goes through SetEnabled, which resets the counters and
			// start time even when the clicker is already running.
			SetEnabled(on ?? true);
			ClientSettings.Save();
		}

		private static bool TryParseNumber(string text, out float value)
		{
			// Commas become dots and the invariant culture is used, so "0,5" and "0.5" both parse
			// as one half.
			return float.TryParse(text.Replace(',', '.'), System.Globalization.NumberStyles.Float,
				System.Globalization.CultureInfo.InvariantCulture, out value);
		}
	}
}
