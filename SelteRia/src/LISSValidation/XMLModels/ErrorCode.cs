/*
 * Binds an errorCode element's code and message attributes to an integer and text.
 */
namespace SelteRia.LISSValidation.XMLModels;

using System.Xml.Serialization;

public class ErrorCode
{
	[XmlAttribute(AttributeName = "code")]
	public int Code { get; set; }

	[XmlAttribute(AttributeName = "message")]
	public string Message { get; set; }
}
