/*
 * Exception for an expired session; ErrorMessage is filled only by the message-only constructor,
 * and the other two constructors leave it null.
 */
using System;

namespace ZenvaFen.Security.Errors
{
    public class SessionExpiredException : Exception
    {
        public string ErrorMessage { get; set; }

        public SessionExpiredException(string message)
            : base(message)
        {
            ErrorMessage = message;
        }

        public SessionExpiredException()
        {
        }

        public SessionExpiredException(string message, Exception innerException)
           : base(message, innerException)
        {
        }
    }
}
