/*
 * A DataContract type with a single serialised member, the Message passed to the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace ZenvaFen.Security.Errors
{
	[DataContract]
	public class UnauthorisedDigestFault
	{
		[DataMember]
		public string Message { get; set; }

		public UnauthorisedDigestFault(string message)
		{
			Message = message;
		}
	}
}
