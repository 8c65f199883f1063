/*
 * Plain exception for rejected input, offered with or without a message.
 */
using System;

namespace ZenvaFen.Security.Errors
{
    public class InvalidInputException : Exception
    {
        public InvalidInputException() : base()
        { }

        public InvalidInputException(string message) : base(message)
        { }
    }
}
