/*
 * Maps one row of the SIF.SIFConsumptions table for Entity Framework Core. The row holds a named
 * provider connection with its credentials, tokens and sync settings. The School, Campus,
 * TermDates and TT_File links are optional because their foreign keys are nullable. ErrorLogs
 * collects the error rows that point back through their Consumption property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SIFConsumptions", Schema = "SIF")]
	public class SIFConsumption
	{
		public SIFConsumption()
		{
			// ErrorLogs starts as an empty set, so error entries can be added to a new instance
			// without a null check.
			ErrorLogs = new HashSet<ErrorLog>();
		}

		[Key]
		public int ID { get; set; }
		public int? SchoolID { get; set; }
		public int? CampusID { get; set; }
		public int? TermDatesID { get; set; }
		[Required]
		[StringLength(200)]
		public string Name { get; set; }
		[Required]
		[StringLength(500)]
		public string ProviderURL { get; set; }
		[Required]
		[StringLength(200)]
		public string ApplicationKey { get; set; }
		[Required]
		[StringLength(200)]
		public string SharedSecret { get; set; }
		[StringLength(200)]
		public string UserToken { get; set; }
		[Required]
		[StringLength(50)]
		public string EnvironmentToken { get; set; }
		[Required]
		[StringLength(50)]
		public string SessionToken { get; set; }
		public int ObjectTypes { get; set; }
		public bool ImmediateSync { get; set; }
		public bool UseAdvisory { get; set; }
		public string AuthMode { get; set; }
		/// <summary>
		/// A SQL Server datetime column rounds to about a three-hundredth of a second, so a
		/// LastSync value read back may differ slightly from the one written.
		/// </summary>
		[Column(TypeName = "datetime")]
		public DateTime? LastSync { get; set; }
		public TimeSpan? SyncAtTime { get; set; }
		public int? TT_FileID { get; set; }
		public bool Active { get; set; }

		[ForeignKey("SchoolID")]
		[InverseProperty("SIFConsumptions")]
		public virtual School School { get; set; }
    /// <summary>
    /// Campus and TermDates are left out of JSON output, while School and TT_File are still
    /// serialized when loaded.
    /// </summary>
    [JsonIgnore]
		[ForeignKey("CampusID")]
		[InverseProperty("SIFConsumptions")]
		public virtual Campus Campus { get; set; }
    [JsonIgnore]
		[ForeignKey("TermDatesID")]
		[InverseProperty("SIFConsumptions")]
		public virtual TermDates TermDates { get; set; }
		[ForeignKey("TT_FileID")]
		[InverseProperty("SIFConsumptions")]
		public virtual TT_File TT_File { get; set; }
		[InverseProperty("Consumption")]
		public virtual ICollection<ErrorLog> ErrorLogs { get; set; }
	}
}
