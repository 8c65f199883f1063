/*
 * Maps a row of SO_DoNotAssign that names a student, an option and a class within one SO_File.
 * Each is stored as an ID with a matching navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
  [Table("SO_DoNotAssign")]
  [Index(nameof(SO_FileID), Name = "IX_SO_DoNotAssign_File")]
  public class SO_DoNotAssign
  {
    [Key]
    public long ID { get; set; }
    public int SO_FileID { get; set; }
    public long SO_StudentID { get; set; }
    public long SO_OptionID { get; set; }
    public long SO_ClassID { get; set; }

    /// <summary>
    /// Every navigation is marked JsonIgnore, so a serialized row carries only its five ID values.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("SO_StudentID")]
    [InverseProperty("DoNotAssigns")]
    public virtual SO_Student Student { get; set; }
    [JsonIgnore]
    [ForeignKey("SO_OptionID")]
    [InverseProperty("DoNotAssigns")]
    public virtual SO_Option Option { get; set; }
    [JsonIgnore]
    [ForeignKey("SO_ClassID")]
    [InverseProperty("DoNotAssigns")]
    public virtual SO_Class Class { get; set; }
    [JsonIgnore]
    [ForeignKey("SO_FileID")]
    [InverseProperty("DoNotAssigns")]
    public virtual SO_File SO_File { get; set; }
  }
}
