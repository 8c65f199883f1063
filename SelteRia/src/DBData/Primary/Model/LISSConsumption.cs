/*
 * Maps a LISSConsumption row: settings for one school, and optionally one campus and one
 * term-dates set, against a provider at ProviderURL. These cover credentials, sync timing, date
 * windows, the last recorded provider status and audit columns. Child rows hang off it: per-config
 * switches in LISSConsumptionsConfig, error logs, resolution rules and timetable structures, plus
 * an optional TT_File link. Campus and TermDates are left out of Newtonsoft JSON, while the other
 * navigations are not marked ignored.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SelteRia.DBData.Primary.Model;

public class LISSConsumption
{
    public LISSConsumption()
    {
        LISSConsumptionsConfigs = new HashSet<LISSConsumptionsConfig>();
        LISSErrorLogs = new HashSet<LISSErrorLog>();
        LISSResolutionRules = new HashSet<LISSResolutionRule>();
        TimetableStructures = new HashSet<TimetableStructure>();
    }

    [Key]
    public int ID { get; set; }

    public int SchoolID { get; set; }

    public int? CampusID { get; set; }

    public int? TermDatesID { get; set; }

    [Required]
    [StringLength(200)]
    public string SchoolName { get; set; }

    [StringLength(20)]
    public string TtStructure { get; set; }

    [Required]
    [StringLength(500)]
    public string ProviderURL { get; set; }

    [Required]
    [StringLength(100)]
    public string UserName { get; set; }

    [Required]
    [StringLength(100)]
    public string Password { get; set; }

    [Required]
    [StringLength(50)]
    public string UserAgent { get; set; }

    [StringLength(200)]
    public string ClientId { get; set; }

    [StringLength(200)]
    public string ClientSecret { get; set; }

    public bool ImmediateSync { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? LastSync { get; set; }

    /// <summary>
    /// EF maps TimeSpan to a SQL Server time column by default, so this holds a time of day below
    /// 24 hours rather than a duration or a date.
    /// </summary>
    public TimeSpan? SyncAtTime { get; set; }

    public int? TT_FileID { get; set; }

    public bool Active { get; set; }

    [StringLength(255)]
    public string Schema { get; set; }

    /// <summary>
    /// Date columns keep only the calendar day. Any time part set on TT_StartDate, TT_EndDate, the
    /// Compass pair or TargetSyncDate is dropped when saved.
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime? TT_StartDate { get; set; }

    [Column(TypeName = "date")]
    public DateTime? TT_EndDate { get; set; }

    public int? DO_PastHorizon { get; set; }

    public int? DO_Horizon { get; set; }

    [Column(TypeName = "date")]
    public DateTime? Compass_StartDate { get; set; }

    [Column(TypeName = "date")]
    public DateTime? Compass_EndDate { get; set; }

    public int? SyncFailed { get; set; }

    public bool RunValidation { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [Column(TypeName = "date")]
    public DateTime? TargetSyncDate { get; set; }

    public bool? IsTtStructureSupported { get; set; }

    /// <summary>
    /// Nullable, so a row can hold no status at all, which is distinct from Unknown.
    /// </summary>
    public ProviderStatus? Status { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("LISSConsumptions")]
    public virtual School School { get; set; }

    [JsonIgnore]
    [ForeignKey("CampusID")]
    [InverseProperty("LISSConsumptions")]
    public virtual Campus Campus { get; set; }

    [JsonIgnore]
    [ForeignKey("TermDatesID")]
    [InverseProperty("LISSConsumptions")]
    public virtual TermDates TermDates { get; set; }

    [ForeignKey("TT_FileID")]
    [InverseProperty("LISSConsumptions")]
    public virtual TT_File TT_File { get; set; }

    [InverseProperty("LISSConsumption")]
    public virtual ICollection<LISSConsumptionsConfig> LISSConsumptionsConfigs { get; set; }

    [InverseProperty("Consumption")]
    public virtual ICollection<LISSErrorLog> LISSErrorLogs { get; set; }

    [InverseProperty("LISSConsumption")]
    public virtual ICollection<LISSResolutionRule> LISSResolutionRules { get; set; }

    [InverseProperty("Consumption")]
    public virtual ICollection<TimetableStructure> TimetableStructures { get; set; }
        
    /// <summary>
    /// StringEnumConverter makes Newtonsoft write the member name, for example
    /// "InvalidUserCredentials" instead of 2, and read names back.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProviderStatus
    {
        /// <summary>
        /// Members take the values 0 to 3 in declaration order, so inserting or reordering a member
        /// changes the numbers behind existing values.
        /// </summary>
        Unknown,
        InvalidProviderURL,
        InvalidUserCredentials,
        Valid
    }
}
