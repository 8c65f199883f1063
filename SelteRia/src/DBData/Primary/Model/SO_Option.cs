/*
 * Maps one option of a file to the SO_Option table, tied to one SO_Subject through SO_SubjectID
 * and to its file through SO_FileID. It carries counts, a prerequisite mode and notes, and it
 * exposes the classes, preferences, constraints, line joins, line restrictions and prerequisite
 * rows that reference it.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SO_Option")]
	[Index(nameof(SO_FileID), Name = "IX_SO_Option_File")]
	public class SO_Option
	{
		/// <summary>
		/// Starts the listed collections empty, so children can be attached to a new option before
		/// it is saved.
		/// </summary>
		public SO_Option()
		{
			Classes = new HashSet<SO_Class>();
			SubgridConstraints = new HashSet<SO_SubgridConstraint>();
			LineJoins = new HashSet<SO_OptionLineJoin>();
			LineRestrictions = new HashSet<SO_OptionLineRestriction>();
			Prerequisites = new HashSet<SO_Prerequisite>();
			PrerequisiteParents = new HashSet<SO_Prerequisite>();
		}

		[Key]
		public long ID { get; set; }
		public int SO_FileID { get; set; }

		/// <summary>
		/// Not nullable, so every option has a subject; the Subject navigation pairs with
		/// SO_Subject.Options.
		/// </summary>
		public long SO_SubjectID { get; set; }

		public string Code { get; set; } = null!;
		/// <summary>
		/// Nullable, unlike Code and Name, which start as null! only to quiet nullable warnings.
		/// </summary>
		public string? BOSCode { get; set; }
		public string Name { get; set; } = null!;
		public int Subgrid { get; set; }
		public int ClassCount { get; set; }
		public int LineCount { get; set; }
		public int TeacherCount { get; set; }
		public bool AutoCreate { get; set; }
		public SO_PrerequisiteMode PrerequisiteMode { get; set; }
		public string? LineConstraintNote { get; set; }
		public string? SubgridConstraintsNote { get; set; }

		[StringLength(500)]
		public string? SpareField1 { get; set; }
		[StringLength(500)]
		public string? SpareField2 { get; set; }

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
		[ForeignKey(nameof(CreatedBy))]
		[InverseProperty("SO_OptionCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[JsonIgnore]
		[ForeignKey(nameof(EditedBy))]
		[InverseProperty("SO_OptionEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[JsonIgnore]
		[ForeignKey(nameof(RecycledBy))]
		[InverseProperty("SO_OptionRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(SO_SubjectID))]
		[InverseProperty(nameof(SO_Subject.Options))]
		public virtual SO_Subject Subject { get; set; }
		[InverseProperty("Option")]
		public virtual ICollection<SO_Class> Classes { get; set; }
		[JsonIgnore]
		[InverseProperty(nameof(SO_Preference.Option))]
		public virtual ICollection<SO_Preference> Preferences { get; set; }
		[JsonIgnore]
		[InverseProperty(nameof(SO_DoNotAssign.Option))]
		public virtual ICollection<SO_DoNotAssign> DoNotAssigns { get; set; }

		/// <summary>
		/// Pairs with an Options collection on SO_SubgridConstraint rather than with a single
		/// reference.
		/// </summary>
		[InverseProperty("Options")]
		public virtual ICollection<SO_SubgridConstraint> SubgridConstraints { get; set; }

		[InverseProperty(nameof(SO_ConstraintOption.Option))]
		public virtual ICollection<SO_ConstraintOption> Constraints { get; set; }

		/// <summary>
		/// LineJoins and LineRestrictions both pair an option with lines, but through separate
		/// tables, so a line can be in one set without being in the other.
		/// </summary>
		[InverseProperty("Option")]
		public virtual ICollection<SO_OptionLineJoin> LineJoins { get; set; }
		[InverseProperty("Option")]
		public virtual ICollection<SO_OptionLineRestriction> LineRestrictions { get; set; }

		/// <summary>
		/// Prerequisites holds rows where this option is SO_OptionID, and PrerequisiteParents holds
		/// rows where it is SO_PrerequisiteOptionID; if option 4 requires option 7, one row sits in
		/// option 4's Prerequisites and in option 7's PrerequisiteParents.
		/// </summary>
		[InverseProperty("Option")]
		public virtual ICollection<SO_Prerequisite> Prerequisites { get; set; }
		[InverseProperty("Prerequisite")]
		public virtual ICollection<SO_Prerequisite> PrerequisiteParents { get; set; }

		/// <summary>
		/// JsonIgnore keeps serialization from following the option back to its file.
		/// </summary>
		[JsonIgnore]
		[ForeignKey(nameof(SO_FileID))]
		[InverseProperty("Options")]
		public virtual SO_File SO_File { get; set; }
	}

}
