/*
 * Handles the report chat commands. A command with text is sent at once through Quick, which
 * submits it through FeedbackReports and answers in chat. A command without text goes through Open
 * to the hub's feedback section, with the matching kind picked where one applies. Open does
 * nothing but print a hint while the title menu is up.
 */
using IxbeLia.Core;
using IxbeLia.Hub;
using IxbeLia.Menu;
using Terraria;

namespace IxbeLia.Feedback;

/// <summary>
/// The chat commands for reports: a report sent straight from chat when it has text, the panel
/// opened at the right kind when it has none, and the switch for automatic crash reports.
/// </summary>
public static class FeedbackCommands
{
    internal static void ReportCommand(CommandContext command)
    {
        var sub = command.ArgumentCount > 0 ? command.Parts[1].ToLower() : "";
        // Takes the length of the first word off the front of Rest and trims what remains, so Rest
        // "bug game froze" gives "game froze". The length check keeps Substring from being called
        // when nothing follows the word.
        var text = command.ArgumentCount > 0 && command.Rest.Length > command.Parts[1].Length
            ? command.Rest.Substring(command.Parts[1].Length).Trim()
            : "";
        switch (sub)
        {
            case "":
                Open(0);
                return;
            case "bug":
                Quick(ReportKind.Bug, text);
                return;
            case "idea":
            case "suggest":
            case "suggestion":
                Quick(ReportKind.Suggestion, text);
                return;
            case "feedback":
            case "other":
                Quick(ReportKind.Feedback, text);
                return;
            case "list":
            case "history":
                Open(2);
                return;
            case "crashes":
            case "crash":
                // Any word other than on turns crash reports off. With no word the setting is only
                // shown and nothing is saved.
                if (command.ArgumentCount > 1)
                {
                    FeedbackReports.AutoCrashReports = command.Parts[2].ToLower() == "on";
                    ClientSettings.Save();
                }
                ClientChat.Info("Automatic crash reports: " + (FeedbackReports.AutoCrashReports ? "on" : "off") + ".");
                return;
            default:
                // An unknown first word starts a bug report, and the full argument text is sent,
                // that word included.
                Quick(ReportKind.Bug, command.Rest);
                return;
        }
    }

    internal static void BugCommand(CommandContext command)
    {
        if (command.Rest.Trim().Length == 0)
        {
            Open(0, ReportKind.Bug);
            return;
        }
        Quick(ReportKind.Bug, command.Rest);
    }

    internal static void SuggestCommand(CommandContext command)
    {
        if (command.Rest.Trim().Length == 0)
        {
            Open(0, ReportKind.Suggestion);
            return;
        }
        Quick(ReportKind.Suggestion, command.Rest);
    }

    private static void Quick(ReportKind kind, string text)
    {
        // A bare subcommand such as bug opens the panel with that kind picked instead of sending
        // an empty report.
        if (string.IsNullOrWhiteSpace(text))
        {
            Open(0, kind);
            return;
        }
        var error = FeedbackReports.Submit(kind, null, text, null, true, kind == ReportKind.Bug);
        // Submit returns an error message, or null on success.
        if (error != null)
        {
            ClientChat.Error(error);
            return;
        }
        ClientChat.Info((kind == ReportKind.Suggestion ? "Suggestion" : kind == 0 ? "Bug report" : "Feedback") + " sent. Thanks for helping make IxbeLia better!");
    }

    private static void Open(int page, ReportKind? kind = null)
    {
        // While the title menu is up no panel opens, so the player is pointed to the chat
        // commands.
        if (Main.gameMenu)
        {
            ClientChat.Notice("Join a world to open the panel, or send it right here: .bug <what happened> or .suggest <your idea>.");
            return;
        }
        // The kind is picked before the section opens.
        if (kind.HasValue)
            HubFeedback.Pick(kind.Value);
        ClientHub.OpenSection("feedback", page);
        InputState.TildeTerminal = true;
        if (HubPrefs.UseClassic)
            ClientChat.Notice("Reports are in the new panel: .menu new");
    }
}
