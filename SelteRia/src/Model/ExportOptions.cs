/*
 * Serializable options for an export: a timeframe, two name-conversion flags, an optional
 * file-version mask and the output type.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SelteRia.Model
{
	[DataContract]
	public class ExportOptions
	{
		[DataMember]
		public Daily.OrganiserTimeframe Timeframe { get; set; }
		[DataMember]
		public bool ConvertTDNamesForPublish { get; set; }
		[DataMember]
		public bool ConvertDONamesForPublish { get; set; }
		[DataMember]
		public TDS_SystemFileDetails.FileVersion? MaskVersion { get; set; }
		[DataMember]
		public Type ExportType { get; set; }

		/// <summary>
		/// Newtonsoft writes and reads this enum by member name instead of by number.
		/// </summary>
		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public enum Type
		{
			CSV,
			XLS,
			TXT,
			Working,
			Published,
			Simon,
			EWorkspace,
			JSON
		}
	}
}
