/*
 * Exception for stale cached data; only the message-only constructor copies the message into
 * ErrorMessage, so the other two constructors leave it null.
 */
using System;

namespace ZenvaFen.Security.Errors
{
    public class CacheStaleException : Exception
    {
        public string ErrorMessage { get; set; }

        public CacheStaleException(string message)
            : base(message)
        {
            ErrorMessage = message;
        }

        public CacheStaleException(string message, Exception innerException)
           : base(message, innerException)
        {
        }

        public CacheStaleException()
        {
        }
    }
}
