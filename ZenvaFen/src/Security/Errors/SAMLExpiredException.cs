/*
 * Carries the message plus a Requestor string supplied by the thrower, readable afterwards but
 * settable only through the constructor.
 */
using System;

namespace ZenvaFen.Security.Errors
{/// <summary>
 /// Exception thrown when a SAML Request is invalid
 /// </summary>
    public class SAMLExpiredException : System.Exception
    {
        public string Requestor { get; private set; }

        public SAMLExpiredException(string message, string requestor)
            : base(message)
        {
            this.Requestor = requestor;
        }
    }
}
