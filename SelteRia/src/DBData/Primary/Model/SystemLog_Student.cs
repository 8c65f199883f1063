/*
 * Holds a flattened snapshot of a student for the audit log. Student_ columns copy the student
 * record and Person_ columns copy the linked person, so one row keeps both as they stood when
 * logged. Like the other snapshot classes, it has no [Table] attribute and no navigations to live
 * data. Its only link is the SystemLog_StudentLinks collection that joins it to SystemLog entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

public class SystemLog_Student
{
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Student_StudentID and Student_PersonID are plain copies of the source keys with no foreign
    /// keys declared, so nothing here ties the snapshot to those rows.
    /// </summary>
    public int Student_StudentID { get; set; }

    public int Student_PersonID { get; set; }

    [Required]
    [StringLength(50)]
    public string Student_Code { get; set; } = null!;

    [StringLength(50)]
    public string? Student_BOSCode { get; set; }

    [StringLength(40)]
    public string? Student_HomeGroup { get; set; }

    [StringLength(40)]
    public string? Student_House { get; set; }

    [StringLength(40)]
    public string? Student_RollClass { get; set; }

    /// <summary>
    /// Student_YearLevel is a required string, not a link to ST_YearLevel, so the year level is
    /// kept as text.
    /// </summary>
    [Required]
    [StringLength(40)]
    public string Student_YearLevel { get; set; } = null!;

    public int Student_UnitsToAssign { get; set; }

    public int Student_UnitCutoff { get; set; }

    public int Student_Number { get; set; }

    public bool Student_AllowPrerequisiteBreaches { get; set; }

    public bool Student_AllowGenderBreaches { get; set; }

    public bool Student_AllowUnitBreaches { get; set; }

    public bool Student_AllowMinPreferenceBreaches { get; set; }

    public bool Student_LockLessons { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Student_CreatedOn { get; set; }

    public int Student_CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Student_EditedOn { get; set; }

    public int Student_EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? Student_RecycledOn { get; set; }

    public int? Student_RecycledBy { get; set; }

    [Required]
    [StringLength(15)]
    public string Person_Title { get; set; } = null!;

    [Required]
    [StringLength(255)]
    public string Person_FirstName { get; set; } = null!;

    [StringLength(255)]
    public string? Person_MiddleName { get; set; }

    [Required]
    [StringLength(255)]
    public string Person_LastName { get; set; } = null!;

    [StringLength(255)]
    public string? Person_OtherNames { get; set; }

    [StringLength(1)]
    public string? Person_Gender { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Person_CreatedOn { get; set; }

    public int Person_CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Person_EditedOn { get; set; }

    public int Person_EditedBy { get; set; }

    public bool Person_Status { get; set; }

    [InverseProperty("StudentLog")]
    public virtual ICollection<SystemLog_StudentLink> SystemLog_StudentLinks { get; set; } = new HashSet<SystemLog_StudentLink>();
}
