/*
 * Two-way mapping for the link row between a LISS config and a LISS consumption, holding the two
 * IDs and a nullable active flag.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SelteRia.Model;

[DataContract]
public class LISSConsumptionConfig
{
	private SelteRia.DBData.Primary.Model.LISSConsumptionsConfig _lissConsumptionConfig;

	[JsonIgnore]
	internal SelteRia.DBData.Primary.Model.LISSConsumptionsConfig Data
	{
		get
		{
			// Reuses the row passed to the constructor or creates one, then copies the three
			// properties onto it on every read.
			if (_lissConsumptionConfig == null)
			{
				_lissConsumptionConfig = new SelteRia.DBData.Primary.Model.LISSConsumptionsConfig();
			}

			_lissConsumptionConfig.LISSConfigID			= LissConfigID;
			_lissConsumptionConfig.LISSConsumptionID	= LissConsumptionID;
			_lissConsumptionConfig.Active				= Active;
			return _lissConsumptionConfig;
		}
	}
	
	[DataMember]
	public int LissConfigID { get; set; }
	
	[DataMember]
	public int LissConsumptionID { get; set; }
	
	[DataMember]
	public bool? Active { get; set; }

	public LISSConsumptionConfig() {}

	public LISSConsumptionConfig(SelteRia.DBData.Primary.Model.LISSConsumptionsConfig data)
	{
		// A null row leaves the defaults and nothing cached.
		if (data != null)
		{
			LissConfigID = data.LISSConfigID;
			LissConsumptionID = data.LISSConsumptionID;
			Active = data.Active;
			_lissConsumptionConfig = data;
		}
	}
}
