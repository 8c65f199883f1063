/*
 * Exception signalling failed authentication; the MVC exception filter in this namespace reacts to
 * it by signing the user out.
 */
using System;

namespace ZenvaFen.Security.Errors
{
    public class AuthenticationFailure : Exception
    {
        public AuthenticationFailure(string message) :
            base(message)
        {

        }

        public AuthenticationFailure() : base()
        {
        }

        public AuthenticationFailure(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
