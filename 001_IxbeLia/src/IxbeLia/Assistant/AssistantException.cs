using System;

namespace IxbeLia.Assistant;

/// <summary>
/// An error a player can act on: a missing key, a rejected request, a page that couldn't be read. The message is shown as it is.
/// </summary>
public sealed class AssistantException : Exception
{
    /// <summary>
    /// Carries only the message, without any inner exception.
    /// </summary>
    public AssistantException(string message) : base(message)
    {
    }
}
