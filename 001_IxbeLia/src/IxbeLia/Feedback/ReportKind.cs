namespace IxbeLia.Feedback;

/// <summary>What a report is about; Bug is 0.</summary>
public enum ReportKind
{
    Bug,
    Suggestion,
    Feedback,
    Crash,
}
