/*
 * Wraps an operation's outcome as a success flag, a message and any returned records of type T.
 */
using System.Collections.Generic;

namespace ZenvaFen.Salesforce
{
    //Salesforce common operation class
    public class OperationResult<T>
    {
        public bool Success { get; set; }

        public string Message { get; set; }
        public ICollection<T> ReturnedData { get; set; }
    }
}
