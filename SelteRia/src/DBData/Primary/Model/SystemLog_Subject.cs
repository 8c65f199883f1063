/*
 * Holds a snapshot of a Subject's fields in Subject_-prefixed columns, joined to SystemLog entries
 * through SystemLog_SubjectLinks. The table name follows EF Core convention because no [Table]
 * attribute is given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

public class SystemLog_Subject
{
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Subject_ID and Subject_SchoolID copy Subject.ID and Subject.SchoolID as plain values, with
    /// no foreign keys.
    /// </summary>
    public int Subject_ID { get; set; }

    public int Subject_SchoolID { get; set; }

    [Required]
    [StringLength(100)]
    public string Subject_Code { get; set; } = null!;

    [StringLength(100)]
    public string? Subject_BOSCode { get; set; }

    [StringLength(200)]
    public string? Subject_Name { get; set; }

    /// <summary>
    /// This column is required here while Subject.Description is nullable, so copying a subject
    /// that has no description needs a non-null string for this column.
    /// </summary>
    [Required]
    public string Subject_Description { get; set; } = null!;

    public int? Subject_NoOfSubgrids { get; set; }

    public int? Subject_UnitValue { get; set; }

    [StringLength(50)]
    public string? Subject_SubjectValue { get; set; }

    public int Subject_MaxClassSize { get; set; }

    [StringLength(10)]
    public string? Subject_Gender { get; set; }

    public int Subject_OrderNo { get; set; }

    public bool Subject_AllowGenderBreaches { get; set; }

    public bool Subject_AllowPrerequisiteBreaches { get; set; }

    public bool Subject_Status { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Subject_CreatedOn { get; set; }

    public int Subject_CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Subject_EditedOn { get; set; }

    public int Subject_EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? Subject_RecycledOn { get; set; }

    public int? Subject_RecycledBy { get; set; }

    [InverseProperty("SubjectLog")]
    public virtual ICollection<SystemLog_SubjectLink> SystemLog_SubjectLinks { get; set; } = new HashSet<SystemLog_SubjectLink>();
}
