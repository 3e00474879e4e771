using System;

namespace IxbeLia.Core
{
    /// <summary>
    /// Optional help text for an entry.
    /// </summary>
    public sealed class InfoAttribute : Attribute
    {
        /// <summary>
        /// The parameterless constructor stores an empty string; the other stores its argument as
        /// given, null included.
        /// </summary>
        private string _message;

        /// <summary>The help text.</summary>
        public string Message { get { return _message; } }

        /// <summary>Creates an empty help text.</summary>
        public InfoAttribute() { _message = ""; }

        /// <summary>
        /// Creates an attribute with a help text.
        /// </summary>
        /// <param name="message">The help text.</param>
        public InfoAttribute(string message) { _message = message; }
    }
}
