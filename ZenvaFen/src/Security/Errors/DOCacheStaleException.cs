/*
 * Exception for stale cached data whose single constructor copies the message into ErrorMessage.
 */
using System;

namespace ZenvaFen.Security.Errors
{
    public class DOCacheStaleException : Exception
    {
        public string ErrorMessage { get; set; }

        public DOCacheStaleException(string message) : base(message)
        {
            ErrorMessage = message;
        }
    }
}
