/*
 * Data-contract shape for an error reply; the constructor fills ID and ExceptionMessage, and
 * Reason stays null until a caller assigns it.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ZenvaFen.Security.Errors
{
    [DataContract]
    public class ErrorResponse
    {
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string Reason { get; set; }
        [DataMember]
        public string ExceptionMessage { get; set; }

        public ErrorResponse(string id, string message){
            ID = id;
            ExceptionMessage = message;
        }
    }
}
