/*
 * Exception that carries only a message and no extra data.
 */
using System;

namespace IxbeLia.Community
{
    public sealed class TranslatorException : Exception
    {
        public TranslatorException(string message) : base(message)
        {
        }
    }
}
