/*
 * Two-way mapping between a serializable LISS config and its database row, reusing the row it was
 * built from when the Data getter writes ID, CallName and Name back.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

[DataContract]
public class LISSConfig
{
	private SelteRia.DBData.Primary.Model.LISSConfig _lissConfig;

	[JsonIgnore]
	internal SelteRia.DBData.Primary.Model.LISSConfig Data
	{
		get
		{
			if (_lissConfig == null)
			{
				_lissConfig = new SelteRia.DBData.Primary.Model.LISSConfig();
			}

			_lissConfig.ID           = ID;
			_lissConfig.CallName     = CallName;
			_lissConfig.Name         = Name;

			return _lissConfig;
		}
	}
	
	[DataMember]
	public int ID { get; set; }

	[DataMember]
	public string CallName { get; set; }

	[DataMember]
	public string Name { get; set; }

	internal LISSConfig(SelteRia.DBData.Primary.Model.LISSConfig data)
	{
		// A null row leaves every property at its default and nothing cached, so Data later
		// creates a new row.
		if (data != null)
		{
			ID = data.ID;
			CallName = data.CallName;
			Name = data.Name;
			_lissConfig = data;
		}
	}
}
