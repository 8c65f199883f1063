/*
 * Maps the Subject table, the school-level record of a subject with its codes, load, class-size
 * and gender settings. It links the subject to its School, an optional Faculty, three auditing
 * User rows, the SO_, ST_, TT_ and WP_ subject tables, its classes and one TimeTableSubject. The
 * Newtonsoft [JsonIgnore] attributes decide what a JSON copy of a Subject carries. The school key,
 * audit data, flags and almost all navigations are left out, while codes, settings, the spare
 * fields and Classes are written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model;

[Table("Subject")]
[Index("RecycledBy", Name = "IX_TT_Subject_RecycledBy")]
public class Subject
{
    [Key]
    public int ID { get; set; }

    [JsonIgnore]
    public int SchoolID { get; set; }

    /// <summary>
    /// FacultyID is nullable, matching the optional Faculty navigation, so a subject can exist
    /// without a faculty.
    /// </summary>
    public int? FacultyID { get; set; }

    [Required]
    [StringLength(100)]
    public string Code { get; set; } = null!;

    [StringLength(100)]
    public string? BOSCode { get; set; }

    [StringLength(200)]
    public string? Name { get; set; }

    public string? Description { get; set; }

    public int? NoOfSubgrids { get; set; }

    public int? UnitValue { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal Load { get; set; }

    [StringLength(50)]
    public string? SubjectValue { get; set; }

    public int MaxClassSize { get; set; }

    [StringLength(10)]
    public string? Gender { get; set; }

    public int OrderNo { get; set; }

    public bool AllowGenderBreaches { get; set; }

    public bool AllowPrerequisiteBreaches { get; set; }

    [StringLength(51)]
    public string? YearLevel { get; set; }

    public long CodeGenScheme { get; set; }

    /// <summary>
    /// Key is a Guid kept out of JSON and separate from the integer ID that serves as the primary
    /// key.
    /// </summary>
    [JsonIgnore]
    public Guid Key { get; set; }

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
    public bool IsArchived { get; set; }

    [JsonIgnore]
    public bool IsDeleted { get; set; }

    public string? SpareField1 { get; set; }

    public string? SpareField2 { get; set; }

    [JsonIgnore]
    [ForeignKey("CreatedBy")]
    [InverseProperty("SubjectCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; } = null!;

    [JsonIgnore]
    [ForeignKey("EditedBy")]
    [InverseProperty("SubjectEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; } = null!;

    [JsonIgnore]
    [ForeignKey("RecycledBy")]
    [InverseProperty("SubjectRecycledByNavigations")]
    public virtual User? RecycledByNavigation { get; set; }

    [JsonIgnore]
    [ForeignKey("SchoolID")]
    [InverseProperty("Subjects")]
    public virtual School School { get; set; } = null!;

    [JsonIgnore]
    [ForeignKey("FacultyID")]
    [InverseProperty("Subjects")]
    public virtual Faculty? Faculty { get; set; }
    [JsonIgnore]
    [InverseProperty("Subject")]
    public virtual ICollection<SchoolSubject> SchoolSubjects { get; set; }

    [JsonIgnore]
    [InverseProperty("Subject")]
    public virtual ICollection<SO_Subject> SO_Subjects { get; set; } = new HashSet<SO_Subject>();

    [JsonIgnore]
    [InverseProperty("Subject")]
    public virtual ICollection<ST_Subject> ST_Subjects { get; set; } = new HashSet<ST_Subject>();

    [JsonIgnore]
    [InverseProperty("Subject")]
    public virtual ICollection<TT_Subject> TT_Subjects { get; set; } = new HashSet<TT_Subject>();

    [JsonIgnore]
    [InverseProperty("Subject")]
    public virtual ICollection<WP_Subject> WP_Subjects { get; set; } = new HashSet<WP_Subject>();
    /// <summary>
    /// Classes has no [JsonIgnore], so serializing a Subject with Newtonsoft also writes its Class
    /// rows whenever they are loaded.
    /// </summary>
    [InverseProperty("Subject")]
    public virtual ICollection<Class> Classes { get; set; }

    /// <summary>
    /// A single reference rather than a collection, so EF Core treats Subject and TimeTableSubject
    /// as one-to-one through the Subject property on the other side.
    /// </summary>
    [JsonIgnore]
    [InverseProperty("Subject")]
    public virtual TimeTableSubject TimeTableSubject { get; set; }
}
