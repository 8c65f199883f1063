/*
 * Staffing file modes, written to JSON as names; Simple is the default value (0).
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SelteRia.Model.Staffing
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ST_FileMode
	{
		Simple, AdvancedUnlocked, AdvancedLocked
	}
}
