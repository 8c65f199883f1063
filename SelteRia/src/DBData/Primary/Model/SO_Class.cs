/*
 * Maps one row of the SO_Class table: a class in an SO_File that belongs to one SO_Option and one
 * SO_Line, with its codes, lesson count, size limit and lock flag. Audit columns and every
 * navigation carry JsonIgnore. As a result, serializing a class with Newtonsoft.Json yields only
 * its own scalar values and ID columns, not the linked users, option, line, preferences or
 * do-not-assign rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
  /// <summary>
  /// Indexes SO_FileID so that all classes of one file can be fetched without scanning the table.
  /// </summary>
  [Table("SO_Class")]
  [Index(nameof(SO_FileID), Name = "IX_SO_Class_File")]
  public class SO_Class
  {
    [Key]
    public long ID { get; set; }
    public int SO_FileID { get; set; }
    public long SO_OptionID { get; set; }
    public long SO_LineID { get; set; }
    /// <summary>
    /// SameID is nullable and has no navigation property, so this model declares no relationship
    /// for it.
    /// </summary>
    public long? SameID { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string RollClassCode { get; set; }
    public string TeacherCode { get; set; }
		public string RoomCode { get; set; }
    public int LessonNo { get; set; }
    public int Periods { get; set; }
    public int MaximumClassSize { get; set; }
    public int? TagLevel { get; set; }
    public bool Lock { get; set; }
    [JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }
    [JsonIgnore]
    public int CreatedBy { get; set; }
    [JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }
    [JsonIgnore]
    public int EditedBy { get; set; }
    [JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }
    [JsonIgnore]
    public int? RecycledBy { get; set; }

    [JsonIgnore]
    [ForeignKey("CreatedBy")]
    [InverseProperty("SO_ClassCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }
    [JsonIgnore]
    [ForeignKey("EditedBy")]
    [InverseProperty("SO_ClassEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }
    [JsonIgnore]
    [ForeignKey("RecycledBy")]
    [InverseProperty("SO_ClassRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }
    [JsonIgnore]
    [ForeignKey("SO_OptionID")]
    [InverseProperty("Classes")]
    public virtual SO_Option Option { get; set; }
    [JsonIgnore]
    [ForeignKey("SO_LineID")]
    [InverseProperty("Classes")]
    public virtual SO_Line Line { get; set; }
    /// <summary>
    /// No constructor initializes Preferences or DoNotAssigns, so on a new instance they stay null
    /// until they are assigned or loaded by Entity Framework Core.
    /// </summary>
    [JsonIgnore]
    [InverseProperty("Class")]
    public virtual ICollection<SO_Preference> Preferences { get; set; }
    [JsonIgnore]
    [InverseProperty("Class")]
    public virtual ICollection<SO_DoNotAssign> DoNotAssigns { get; set; }
    [JsonIgnore]
    [ForeignKey("SO_FileID")]
    [InverseProperty("Classes")]
    public virtual SO_File SO_File { get; set; }
  }
}
