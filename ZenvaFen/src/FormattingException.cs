/*
 * An exception type that carries only a message, passed to the base Exception.
 */
using System;

namespace ZenvaFen
{
    public class FormattingException : Exception
    {
        public FormattingException(string message) : base(message) { }
    }
}
