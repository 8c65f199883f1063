/*
 * Both enums serialize to JSON by member name, so renaming a member breaks any JSON already stored
 * or exchanged.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SO_PrerequisiteMode
	{
		And, Or
	}

	[JsonConverter(typeof(StringEnumConverter))]
	public enum SO_ConstraintType
	{
		Resource,
		Join,
		Exclusive_Join,
		Corresponding_Lines,
		More_Than,
		Less_Than,
		Equal_To,
		Nominated,
        Not_Nominated
    }
}
