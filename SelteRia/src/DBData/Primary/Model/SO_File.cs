/*
 * Maps one row of the SO_File table for Entity Framework Core and ties it to its school, optional
 * campus and term dates, its audit users, and the child rows that belong to it, such as students,
 * subjects, lines and options. Child rows point back through their own SO_FileID keys, and the
 * InverseProperty attributes name those back references so each collection pairs with one
 * relationship. JsonIgnore keeps the audit fields and several navigations out of Newtonsoft
 * serialization, while Links, Views, Students, Subjects, Lines, Constraints and TT_SOLinks stay in
 * the JSON.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SO_File")]
	[Index(nameof(RecycledBy), Name = "IX_SO_RecycledBy")]
	public class SO_File
	{
		/// <summary>
		/// Starts these navigation collections as empty sets, so code can add children to a new
		/// file before it is saved without checking for null.
		/// </summary>
		public SO_File()
		{
			FileLocks = new HashSet<FileLock>();
			Links = new HashSet<SO_SOLink>();
			LinkParents = new HashSet<SO_SOLink>();
			Students = new HashSet<SO_Student>();
			Subjects = new HashSet<SO_Subject>();
			Views = new HashSet<SO_View>();
			Lines = new HashSet<SO_Line>();
			Options = new HashSet<SO_Option>();
			Constraints = new HashSet<SO_Constraint>();
			SubgridConstraints = new HashSet<SO_SubgridConstraint>();
			TT_SOLinks = new HashSet<TT_SOLink>();
		}

		/// <summary>
		/// Database key; child tables hold it as SO_FileID, and SO_SOLink holds it in both
		/// SO_FileID and SO_LinkID.
		/// </summary>
		[Key]
		public int ID { get; set; }
		public int SchoolID { get; set; }
		/// <summary>
		/// Nullable, so a file need not belong to a campus, and the Campus navigation stays null
		/// when this is null.
		/// </summary>
		public int? CampusID { get; set; }

		public int? TermDatesID { get; set; }
		public int? SOFID { get; set; }
		[Required]
		[StringLength(100)]
		public string Name { get; set; }
		public int Year { get; set; }
		public int DefaultStudentUnits { get; set; }
		public int LinesProposed { get; set; }
		public int DefaultPeriods { get; set; }
		public int Subgrids { get; set; }
		public bool ShowHomeGroup { get; set; }

		[StringLength(200)]
		public string StudentSpareField1 { get; set; }
		[StringLength(200)]
		public string StudentSpareField2 { get; set; }
		[StringLength(200)]
		public string StudentSpareField3 { get; set; }

		[StringLength(200)]
		public string OptionSpareField1 { get; set; }
		[StringLength(200)]
		public string OptionSpareField2 { get; set; }

		/// <summary>
		/// A Guid kept apart from the integer ID; unlike the audit columns below, it has no
		/// JsonIgnore, so it appears in serialized output.
		/// </summary>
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
		/// <summary>
		/// RecycledOn and RecycledBy are nullable and stay null until set; RecycledBy carries the
		/// IX_SO_RecycledBy index declared on the class.
		/// </summary>
		[JsonIgnore]
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		[JsonIgnore]
		public int? RecycledBy { get; set; }

		/// <summary>
		/// Three foreign keys point at User, so each navigation names its own inverse collection on
		/// User; without InverseProperty, EF Core could not tell the CreatedBy, EditedBy and
		/// RecycledBy relationships apart.
		/// </summary>
		[JsonIgnore]
		[ForeignKey(nameof(CreatedBy))]
		[InverseProperty("SO_FileCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }
		[JsonIgnore]
		[ForeignKey(nameof(EditedBy))]
		[InverseProperty("SO_FileEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; }
		[JsonIgnore]
		[ForeignKey(nameof(RecycledBy))]
		[InverseProperty("SO_FileRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }
		[JsonIgnore]
		[ForeignKey(nameof(SOFID))]
		[InverseProperty("SO_Files")]
		public virtual SOFX SOF { get; set; }

		[JsonIgnore]
		[InverseProperty(nameof(FileLock.SO))]
		public virtual ICollection<FileLock> FileLocks { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(SchoolID))]
		[InverseProperty("SO_Files")]
		public virtual School School { get; set; }
		[JsonIgnore]
		[ForeignKey(nameof(CampusID))]
		[InverseProperty("StudentOptions")]
		public virtual Campus Campus { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(TermDatesID))]
		[InverseProperty(nameof(TermDates.StudentOptions))]
		public virtual TermDates TermDates { get; set; }

		/// <summary>
		/// Links holds SO_SOLink rows whose SO_FileID is this file, and LinkParents holds rows
		/// whose SO_LinkID is this file; a row with SO_FileID 3 and SO_LinkID 8 sits in Links of
		/// file 3 and in LinkParents of file 8.
		/// </summary>
		[InverseProperty(nameof(SO_SOLink.File))]
		public virtual ICollection<SO_SOLink> Links { get; set; }
		[InverseProperty(nameof(SO_SOLink.Link))]
		public virtual ICollection<SO_SOLink> LinkParents { get; set; }

		[InverseProperty("SO_File")]
		public virtual ICollection<SO_View> Views { get; set; }
		[InverseProperty(nameof(SO_Student.SO_File))]
		public virtual ICollection<SO_Student> Students { get; set; }
		[InverseProperty(nameof(SO_Subject.SO_File))]
		public virtual ICollection<SO_Subject> Subjects { get; set; }
		[InverseProperty(nameof(SO_Line.SO_File))]
		public virtual ICollection<SO_Line> Lines { get; set; }

		[JsonIgnore]
		[InverseProperty("SO_File")]
		public virtual ICollection<SO_Option> Options { get; set; }
		[JsonIgnore]
		[InverseProperty(nameof(SO_Class.SO_File))]
		public virtual ICollection<SO_Class> Classes { get; set; }
		[JsonIgnore]
		[InverseProperty(nameof(SO_Preference.SO_File))]
		public virtual ICollection<SO_Preference> Preferences { get; set; }

		[JsonIgnore]
		[InverseProperty("SO_File")]
		public virtual ICollection<SO_DoNotAssign> DoNotAssigns { get; set; }

		[InverseProperty(nameof(SO_Constraint.SO_File))]
		public virtual ICollection<SO_Constraint> Constraints { get; set; }

		[JsonIgnore]
		[InverseProperty(nameof(SO_SubgridConstraint.SO_File))]
		public virtual ICollection<SO_SubgridConstraint> SubgridConstraints { get; set; }

		[InverseProperty("SO_File")]
		public virtual ICollection<TT_SOLink> TT_SOLinks { get; set; }
	}

}
