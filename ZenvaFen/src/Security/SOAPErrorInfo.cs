/*
 * Defines a serializable error payload with an HTTP status code, message, stack trace and
 * WWW-Authenticate text. It also defines an exception type whose constructors only pass an
 * optional message to Exception.
 */
using System.Net;
using System;
namespace ZenvaFen.Security
{
    /// <summary>
    /// Only properties marked DataMember are serialized, so a new property needs that attribute as
    /// well.
    /// </summary>
    [System.Runtime.Serialization.DataContract()]
    public class SOAPErrorInfo
    {
        [System.Runtime.Serialization.DataMember()]
        public HttpStatusCode Code { get; set; }

        [System.Runtime.Serialization.DataMember()]
        public string Message { get; set; }

        [System.Runtime.Serialization.DataMember()]
        public string StackTrace { get; set; }

        [System.Runtime.Serialization.DataMember()]
        public string WWWAuthentication { get; set; }
    }
    public class UnathenticatedException : Exception
    {
        public UnathenticatedException()
        {
        }

        public UnathenticatedException(string message)
            : base(message)
        {
        }
    }
}
