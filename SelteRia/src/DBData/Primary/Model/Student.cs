/*
 * Maps a student record tied to one Person, with codes, grouping fields, unit settings, breach
 * flags, spare text fields and audit stamps. It is the hub for SO_Student, SchoolStudent,
 * TT_Student and WP_Student rows, and for the one-to-one SIF rows StudentPersonal and
 * StudentSchoolEnrollment, which use its StudentID as their own key. Only IsDeleted and IsArchived
 * are JsonIgnore here, so the audit columns and every navigation are serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("Student")]
[Index("CreatedOn", Name = "IX_Student_CreatedOn")]
[Index("PersonID", Name = "IX_Student_PersonID")]
[Index("RecycledBy", Name = "IX_Student_RecycledBy")]
public class Student
{
    [Key]
    public int StudentID { get; set; }

    /// <summary>
    /// The PersonID index is not unique, so several Student rows may reference the same Person.
    /// </summary>
    public int PersonID { get; set; }

    [Required]
    [StringLength(50)]
    public string Code { get; set; }

    [StringLength(50)]
    public string BOSCode { get; set; }

    [StringLength(100)]
    public string HomeGroup { get; set; }

    [StringLength(100)]
    public string House { get; set; }

    [StringLength(100)]
    public string RollClass { get; set; }

    /// <summary>
    /// Code and YearLevel are the only required strings; the other text fields may be null and are
    /// capped at their StringLength.
    /// </summary>
    [Required]
    [StringLength(40)]
    public string YearLevel { get; set; }

    public int UnitsToAssign { get; set; }

    public int UnitCutoff { get; set; }

    public int Number { get; set; }

    public bool AllowPrerequisiteBreaches { get; set; }

    public bool AllowGenderBreaches { get; set; }

    public bool AllowUnitBreaches { get; set; }

    public bool AllowMinPreferenceBreaches { get; set; }

    [StringLength(500)]
    public string SpareField1 { get; set; }

    [StringLength(500)]
    public string SpareField2 { get; set; }

    [StringLength(500)]
    public string SpareField3 { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    /// <summary>
    /// RecycledBy has its own index, while RecycledOn and EditedBy have none.
    /// </summary>
    public int? RecycledBy { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsDeleted { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsArchived { get; set; }
    public Guid Key {
        get;
        set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("StudentCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("StudentEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("PersonID")]
    [InverseProperty("Students")]
    public virtual Person Person { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("StudentRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [InverseProperty("Student")]
    public virtual ICollection<SO_Student> SO_Students { get; set; } = new HashSet<SO_Student>();

    [InverseProperty("Student")]
    public virtual ICollection<SchoolStudent> SchoolStudents { get; set; } = new HashSet<SchoolStudent>();

    [InverseProperty("Student")]
    public virtual ICollection<TT_Student> TT_Students { get; set; } = new HashSet<TT_Student>();

    [InverseProperty("Student")]
    public virtual ICollection<WP_Student> WP_Students { get; set; } = new HashSet<WP_Student>();

    /// <summary>
    /// These one-to-one navigations are null when no matching SIF row exists for the student.
    /// </summary>
    [InverseProperty("Student")]
    public virtual StudentPersonal StudentPersonal { get; set; }

    [InverseProperty("Student")]
    public virtual StudentSchoolEnrollment StudentSchoolEnrollment { get; set; }
}
