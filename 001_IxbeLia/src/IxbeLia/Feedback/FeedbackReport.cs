using System;
using Microsoft.Xna.Framework;

namespace IxbeLia.Feedback;

/// <summary>One report: what kind it is, what it said, when it was sent and what came with it.</summary>
public sealed class FeedbackReport
{
    public string Id;
    public ReportKind Kind;
    public string Title;
    public string Text;
    public DateTime Time;
    public ReportStatus Status;
    public string Error;
    public string Payload;
    public string Attachment;
    public string AttachmentName;
    public string Signature;

    /// <summary>
    /// Any kind without its own case, Feedback included, gets the Feedback name, colour and icon.
    /// </summary>
    public static string KindName(ReportKind kind) => kind switch
    {
        ReportKind.Bug => "Bug",
        ReportKind.Suggestion => "Suggestion",
        ReportKind.Crash => "Crash",
        _ => "Feedback",
    };

    /// <summary>
    /// Opaque colours, with each channel in the range 0 to 255.
    /// </summary>
    public static Color KindColor(ReportKind kind) => kind switch
    {
        ReportKind.Bug => new Color(240, 90, 110),
        ReportKind.Suggestion => new Color(95, 212, 140),
        ReportKind.Crash => new Color(205, 60, 50),
        _ => new Color(90, 170, 255),
    };

    /// <summary>The item whose icon stands for the kind.</summary>
    public static int KindIcon(ReportKind kind) => kind switch
    {
        ReportKind.Bug => 3194,
        ReportKind.Suggestion => 1859,
        ReportKind.Crash => 167,
        _ => 890,
    };
}
