/*
 * Exception for a missing file; ErrorMessage is set only by the message-only constructor, and the
 * other two constructors leave it null.
 */
using System;

namespace ZenvaFen.Security.Errors
{
    public class FileMissingException : Exception
    {
        public string ErrorMessage { get; set; }

        public FileMissingException(string message)
            : base(message)
        {
            ErrorMessage = message;
        }

        public FileMissingException(string message, Exception innerException)
           : base(message, innerException)
        {
        }

        public FileMissingException()
        {
        }
    }
}
