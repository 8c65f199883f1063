/*
 * Serializable summary of a LISS validation resolution: its ID, name and affected field names.
 */
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.LISSValidation;

namespace SelteRia.Model;

[DataContract]
public class LISSResolutionAction
{
	[DataMember]
	public int ID { get; set; }

	[DataMember]
	public string Name { get; set; }

	[DataMember]
	public string[] FieldNames { get; set; }

	public LISSResolutionAction() {}

	internal LISSResolutionAction(LISSResolution<object> resolution)
	{
		ID = resolution.ID;
		Name = resolution.Name;
		// The field names are turned into an array for serialization.
		FieldNames = resolution.FieldNames.ToArray();
	}
}
