/*
 * Exception type with only a parameterless and a message constructor, both passing straight to
 * Exception.
 */
using System;

namespace ZenvaFen.Security
{
    public class IncorrectAccessException : Exception
    {
        public IncorrectAccessException()
            : base()
        {
        }

        public IncorrectAccessException(string message) : base(message)
        {  
        }
    }
}
