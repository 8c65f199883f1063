#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// Class or tutorial belonging to a Subject within a subject booking WP_File.
/// </summary>
[Table("WP_Class")]
[Index("WP_FileID", Name = "IX_WP_Class_File")]
[Index("WP_FileID", "WP_LineID", Name = "IX_WP_Class_FileLine")]
[Index("WP_FileID", "WP_SubjectID", Name = "IX_WP_Class_FileSubject")]
public class WP_Class
{
    /// <summary>
    /// Unique identity value for each Class.
    /// </summary>
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// Foreign key to the WP_File to which this Class belongs.
    /// </summary>
    public int WP_FileID { get; set; }

    /// <summary>
    /// Foreign key to the WP_Subject to which this Class belongs.
    /// </summary>
    public long WP_SubjectID { get; set; }

    /// <summary>
    /// Foreign key to the WP_Line to which this Class contribute to.
    /// </summary>
    public long WP_LineID { get; set; }

    /// <summary>
    /// Required and at most 120 characters. The three indexes on this table all lead with
    /// WP_FileID, so queries that filter by file first can use them.
    /// </summary>
    [Required]
    [StringLength(120)]
    public string Code { get; set; }

    /// <summary>
    /// Lesson Number applicable for this Class.
    /// </summary>
    public int LessonNumber { get; set; }

    /// <summary>
    /// Class number which uniquely identifies each class within a subject and substream.
    /// </summary>
    public int Number { get; set; }

    /// <summary>
    /// Student capacity for this Class.
    /// </summary>
    public int MaxStudents { get; set; }

    /// <summary>
    /// Nullable, so a Class can have no TagLevel. WP_Line has a TagLevel column of the same name
    /// and type.
    /// </summary>
    public int? TagLevel { get; set; }

    /// <summary>
    /// Nullable, so rows with no value are valid. Code that reads this must handle null.
    /// </summary>
    public int? SameLevel { get; set; }

    /// <summary>
    /// Subject specific Tutorial Stream for scheduling.
    /// </summary>
    public int Subgrid { get; set; }

    /// <summary>
    /// Teacher code assigned to this Class on upload.
    /// </summary>
    [Required]
    [StringLength(20)]
    public string TeacherCode { get; set; }

    /// <summary>
    /// Room code assigned to this Class on upload.
    /// </summary>
    [Required]
    [StringLength(40)]
    public string RoomCode { get; set; }

    /// <summary>
    /// Foreign Key to the Teacher, resolved on load or during booking.
    /// </summary>
    public long? CM_TeacherID { get; set; }

    /// <summary>
    /// Foreign Key to the Room, resolved on load or during booking.
    /// </summary>
    public long? CM_RoomID { get; set; }

    /// <summary>
    /// Record created on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Record created by
    /// </summary>
    public int CreatedBy { get; set; }

    /// <summary>
    /// Record edited on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    /// <summary>
    /// Record edited by
    /// </summary>
    public int EditedBy { get; set; }

    /// <summary>
    /// Record deleted on
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    /// <summary>
    /// Record deleted by
    /// </summary>
    public int? RecycledBy { get; set; }

    /// <summary>
    /// Optional link, because CM_RoomID is nullable. It stays null until the room is resolved, so
    /// RoomCode is the only room data at upload.
    /// </summary>
    [ForeignKey("CM_RoomID")]
    [InverseProperty("WP_Classes")]
    public virtual CM_Room CM_Room { get; set; }

    /// <summary>
    /// Optional link, because CM_TeacherID is nullable. It stays null until the teacher is
    /// resolved, so TeacherCode is the only teacher data at upload.
    /// </summary>
    [ForeignKey("CM_TeacherID")]
    [InverseProperty("WP_Classes")]
    public virtual CM_Teacher CM_Teacher { get; set; }

    /// <summary>
    /// User is the target of three separate links from this class. Each link names its own inverse
    /// collection, so Entity Framework can tell the three relationships apart.
    /// </summary>
    [ForeignKey("CreatedBy")]
    [InverseProperty("WP_ClassCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    /// <summary>
    /// Required link, because EditedBy is a non-nullable int. Every saved Class needs a valid User
    /// for its last edit.
    /// </summary>
    [ForeignKey("EditedBy")]
    [InverseProperty("WP_ClassEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    /// <summary>
    /// Optional link that is set only when RecycledBy has a value. A Class with no RecycledOn and
    /// no RecycledBy has not been deleted.
    /// </summary>
    [ForeignKey("RecycledBy")]
    [InverseProperty("WP_ClassRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// A Class also points to a Line and a Subject, which carry their own WP_FileID. Nothing in
    /// this model checks that all three belong to the same file.
    /// </summary>
    [ForeignKey("WP_FileID")]
    [InverseProperty("WP_Classes")]
    public virtual WP_File WP_File { get; set; }

    /// <summary>
    /// Required link, because WP_LineID is non-nullable. Every Class must sit on a Line, and
    /// WP_Line.WP_Classes is the reverse side.
    /// </summary>
    [ForeignKey("WP_LineID")]
    [InverseProperty("WP_Classes")]
    public virtual WP_Line WP_Line { get; set; }

    /// <summary>
    /// Required link, because WP_SubjectID is non-nullable. The index IX_WP_Class_FileSubject
    /// covers lookups by file and subject.
    /// </summary>
    [ForeignKey("WP_SubjectID")]
    [InverseProperty("WP_Classes")]
    public virtual WP_Subject WP_Subject { get; set; }

    /// <summary>
    /// Starts as an empty set instead of null, so code can add to it before any data is loaded.
    /// </summary>
    [InverseProperty("WP_Class")]
    public virtual ICollection<CM_Lesson> CM_Lessons { get; set; } = new HashSet<CM_Lesson>();

    /// <summary>
    /// Preferences can point at a specific Class. Deleting a Class affects these rows as well.
    /// </summary>
    [InverseProperty("WP_Class")]
    public virtual ICollection<WP_Preference> WP_Preferences { get; set; } = new HashSet<WP_Preference>();

    /// <summary>
    /// Starts empty, in the same way as the other child collections.
    /// </summary>
    [InverseProperty("WP_Class")]
    public virtual ICollection<WP_RestrictedClass> WP_RestrictedClasses { get; set; } = new HashSet<WP_RestrictedClass>();
}
