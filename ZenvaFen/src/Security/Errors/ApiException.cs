/*
 * Defines the exception raised for a failed HTTP API call, carrying the status code, the full
 * response body and the response headers. The message adds the status and at most the first 512
 * characters of the body: a 2000-character body shows characters 0 to 511, and a null body shows
 * "(null)". ToString puts the whole untruncated Response before the base text. The generic
 * subclass also carries a parsed Result of the caller's chosen type.
 */
#pragma warning disable

using System;
using System.Collections.Generic;

namespace ZenvaFen.Security.Errors
{
    public class ApiException : Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; private set; }

        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + ((response == null) ? "(null)" : response.Substring(0, response.Length >= 512 ? 512 : response.Length)), innerException)
        {
            StatusCode = statusCode;
            Response = response;
            Headers = headers;
        }

        public override string ToString()
        {
            return string.Format("HTTP Response: \n\n{0}\n\n{1}", Response, base.ToString());
        }
    }

    public class ApiException<TResult> : ApiException
    {
        public TResult Result { get; private set; }

        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result, Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
            Result = result;
        }
    }

}
#pragma warning restore
