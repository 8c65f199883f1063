/*
 * Exception with an optional TDSMessage beside the normal message. Only the two constructors
 * taking tdsMessage set it, the other three leave it null, and it stays publicly settable after
 * construction.
 */
using System;

namespace ZenvaFen.Security.Errors
{
    public class TDSFailureException : Exception
    {
        public string TDSMessage { set; get; }
        public TDSFailureException(string message, string tdsMessage) :
            base(message)
        {
            this.TDSMessage = tdsMessage;
        }

        public TDSFailureException(string message, string tdsMessage, Exception innerException) :
            base(message, innerException)
        {
            this.TDSMessage = tdsMessage;
        }

        public TDSFailureException() : base()
        {
        }

        public TDSFailureException(string message) : base(message)
        {
        }

        public TDSFailureException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
