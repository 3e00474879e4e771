namespace IxbeLia.Feedback;

/// <summary>Where a report stands: kept on disk, on its way, delivered, or failed (and kept to try again).</summary>
public enum ReportStatus
{
    Saved,
    Sending,
    Sent,
    Failed,
}
