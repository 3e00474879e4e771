/*
 * Gathers diagnostic fields about the running client and turns a feedback report into a JSON
 * webhook payload with a single embed. Every value is read through Safe, so a failing getter shows
 * "?" instead of breaking the report, and Payload clips each text to length limits with Cut.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Identity;
using IxbeLia.Plugins;
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Feedback
{
	internal static class ReportBuilder
	{
		/// <summary>What travels with a report when the tester includes it, one field each.</summary>
		public static List<(string Name, string Value)> Info()
		{
			List<(string Name, string Value)> fields = new List<(string, string)>
			{
				("Version", Safe(() =>
					ClientInfo.DisplayName + " · Terraria " + Main.versionNumber + (GameFolder.IsGog ? " (GOG)" : ""))),
				("IxbeLia ID", Safe(() => ClientIdentity.Text)),
				("Where", Safe(Where)),
				("System", Safe(SystemLine)),
				("Graphics", Safe(() => GraphicsBackend.Summary)),
				("Memory", Safe(() => (Process.GetCurrentProcess().WorkingSet64 >> 20).ToString() + " MB used")),
				("Plugins", Safe(Plugins))
			};

			return fields;
		}

		public static string PlayerName()
		{
			// Blank when there is no local player or its name is blank, and "?" if reading throws.
			return Safe(() => Main.LocalPlayer != null && !string.IsNullOrWhiteSpace(Main.LocalPlayer.name) ? Main.LocalPlayer.name : "");
		}

		private static string Where()
		{
			if (Main.gameMenu)
			{
				return "Main menu";
			}
			// The world name is given only for singleplayer.
			return Main.netMode == NetmodeID.MultiplayerClient ? "Multiplayer" : "Singleplayer (" + Main.worldName + ")";
		}

		private static string SystemLine()
		{
			//Microsoft's redundant first word goes: the rest already says which one it is.
			string os = Environment.OSVersion.VersionString.Replace("Microsoft ", "");
			return os + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit") + " · " + Main.screenWidth + "x" + Main.screenHeight;
		}

		private static string Plugins()
		{
			if (PluginHost.SystemOff)
			{
				return "Off";
			}
			// Lists only the entries that actually loaded.
			List<string> loaded = PluginLoader.Entries.Where(e => e.Loaded).Select(e => e.Name).ToList();
			return loaded.Count > 0 ? string.Join(", ", loaded) : "None loaded";
		}

		/// <summary>
		/// Null becomes "", and an exception becomes "?".
		/// </summary>
		private static string Safe(Func<string> read)
		{
			try
			{
				return read() ?? "";
			}
			catch
			{
				return "?";
			}
		}

		/// <summary>
		/// Fields go in this order: extra (inline), then client info when withInfo is set, then
		/// recent errors in a code block. Field skips blank values and stops adding at 25.
		/// </summary>
		public static string Payload(FeedbackReport report, string details, IEnumerable<(string Name, string Value)> extra, bool withInfo, string errors)
		{
			string emoji = report.Kind == ReportKind.Bug ? "🐞" : report.Kind == ReportKind.Suggestion ? "💡" : report.Kind == ReportKind.Crash ? "💥" : "💬";
			Color color = FeedbackReport.KindColor(report.Kind);

			JArray fields = new JArray();
			foreach ((string name, string value) in extra)
			{
				Field(fields, name, value, true);
			}
			if (withInfo)
			{
				foreach ((string name, string value) in Info())
				{
					//One long line of .dlls is the noisiest way to start a report: keep it at the bottom, full width.
					Field(fields, name, value, name != "Plugins");
				}
			}
			if (!string.IsNullOrWhiteSpace(errors))
			{
				// 980 characters plus the 8 fence characters stays under the 1020 that Field
				// allows.
				Field(fields, "Recent errors", "```\n" + Cut(errors, 980) + "\n```", false);
			}

			JObject embed = new JObject
			{
				["title"] = Cut(emoji + " " + FeedbackReport.KindName(report.Kind) + ": " + report.Title, 250),
				["description"] = Cut(details, 4000),
				["color"] = color.R << 16 | color.G << 8 | color.B,
				["fields"] = fields,
				["footer"] = new JObject { ["text"] = ClientInfo.DisplayName + " · report " + report.Id + " · user " + FeedbackReports.InstallTag + " · id " + Safe(() => ClientIdentity.Text) },
				["timestamp"] = report.Time.ToUniversalTime().ToString("o")
			};

			string player = PlayerName();
			if (player.Length > 0)
			{
				embed["author"] = new JObject { ["name"] = Cut(player, 200) };
			}

			JObject payload = new JObject
			{
				["username"] = "IxbeLia Reports",
				["embeds"] = new JArray { embed },
				//Nobody gets pinged from inside a game.
				["allowed_mentions"] = new JObject { ["parse"] = new JArray() }
			};

			return payload.ToString(Newtonsoft.Json.Formatting.None);
		}

		private static void Field(JArray fields, string name, string value, bool inline)
		{
			if (string.IsNullOrWhiteSpace(value) || fields.Count >= 25)
			{
				return;
			}
			fields.Add(new JObject
			{
				["name"] = Cut(name, 250),
				["value"] = Cut(value, 1020),
				["inline"] = inline
			});
		}

		/// <summary>Discord refuses an embed with an empty or oversized field instead of cutting it for us.</summary>
		public static string Cut(string text, int max)
		{
			if (text == null)
			{
				text = "";
			}
			// Null becomes "". A longer text keeps max − 1 characters plus "…", so the result is
			// exactly max long; 300 characters with max 250 become 249 plus the ellipsis.
			return text.Length <= max ? text : text.Substring(0, max - 1) + "…";
		}
	}
}
