/*
 * Maps a Faculty row, a node within one school that can nest under another faculty through
 * ParentID and groups subjects and ST and TT faculty links. Audit columns record who created,
 * edited and recycled it. Newtonsoft serialization drops the keys, the flags and every navigation
 * except the child list, so the JSON holds the identity, code, name, order, audit values and the
 * nested children.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model;

[Table("Faculty")]
[Index("RecycledBy", Name = "IX_Faculty_RecycledBy")]
[Index("SchoolID", "Key", Name = "IX_Faculty_SchoolKey")]
public class Faculty
{
    public Faculty()
    {
        // The collections start empty, so a new faculty can take children and links without a null
        // check.
        ST_Faculties = new HashSet<ST_Faculty>();
        TT_Faculties = new HashSet<TT_Faculty>();
        Faculties = new HashSet<Faculty>();
        Subjects = new HashSet<Subject>();
    }
        
    [Key]
    public int ID { get; set; }
        
    [JsonIgnore]
    public int SchoolID { get; set; }
        
    /// <summary>
    /// Null marks a top-level faculty; otherwise it names the parent Faculty row.
    /// </summary>
    [JsonIgnore]
    public int? ParentID { get; set; }

    [Required]
    [StringLength(51)]
    public string Code { get; set; }

    [StringLength(200)]
    public string Name { get; set; }

    public int Order { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    [JsonIgnore]
    public int? RecycledBy { get; set; }

    [JsonIgnore]
    public bool IsDeleted { get; set; }

    [JsonIgnore]
    public bool IsArchived { get; set; }

    [JsonIgnore]
    public Guid Key { get; set; }
        
    [JsonIgnore]
    [ForeignKey("CreatedBy")]
    [InverseProperty("FacultyCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }
        
    [JsonIgnore]
    [ForeignKey("EditedBy")]
    [InverseProperty("FacultyEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }
        
    [JsonIgnore]
    [ForeignKey("RecycledBy")]
    [InverseProperty("FacultyRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }
        
    [JsonIgnore]
    [ForeignKey("SchoolID")]
    [InverseProperty("Faculties")]
    public virtual School School { get; set; }
        
    /// <summary>
    /// Ignored in JSON, so serializing a child does not walk back up to its parent and loop.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("ParentID")]
    [InverseProperty("Faculties")]
    public virtual Faculty Parent { get; set; }
        
    [JsonIgnore]
    [InverseProperty("Faculty")]
    public virtual ICollection<SchoolFaculty> SchoolFaculties { get; set; }
        
    [JsonIgnore]
    [InverseProperty("Faculty")]
    public virtual ICollection<ST_Faculty> ST_Faculties { get; set; }
        
    [JsonIgnore]
    [InverseProperty("Faculty")]
    public virtual ICollection<TT_Faculty> TT_Faculties { get; set; }
        
    /// <summary>
    /// The only navigation left in JSON output, so serializing a faculty writes every loaded level
    /// of its subtree.
    /// </summary>
    [InverseProperty("Parent")]
    public virtual ICollection<Faculty> Faculties { get; set; }
        
    [JsonIgnore]
    [InverseProperty("Faculty")]
    public virtual ICollection<Subject> Subjects { get; set; }
}
