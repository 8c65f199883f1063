/*
 * Exception for SAML certificate problems, with the usual empty, message and inner-exception
 * constructors.
 */
using System;

namespace ZenvaFen.Security.Errors
{
    public class SAMLCertException : Exception
    {
        public SAMLCertException()
        {
        }

        public SAMLCertException(String message) : base(message)
        {
        }

        public SAMLCertException(String message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
