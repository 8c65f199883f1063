/*
 * Maps one line of a file to the SO_Line table, with its code, name, subgrid and order, its audit
 * users, an optional one-to-one tag link to another line, and the classes and option joins and
 * restrictions that refer to it.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SO_Line")]
	[Index(nameof(SO_FileID), Name = "IX_SO_Line_File")]
	public class SO_Line
	{
		[Key]
		public long ID { get; set; }
		public int SO_FileID { get; set; }

		/// <summary>
		/// Nullable foreign key to another SO_Line, read through TaggedChild; null means the line
		/// has no tag link.
		/// </summary>
		public long? LineTagID { get; set; }

		/// <summary>
		/// null! only silences the compiler's nullable warning; it does not give the property a
		/// value.
		/// </summary>
		public string Code { get; set; } = null!;
		public string Name { get; set; } = null!;
		public int Subgrid { get; set; }
		public int OrderNo { get; set; }
		public bool HasClasses { get; set; }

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
		[InverseProperty("SO_LineCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; } = null!;
		[JsonIgnore]
		[ForeignKey(nameof(EditedBy))]
		[InverseProperty("SO_LineEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; } = null!;
		[JsonIgnore]
		[ForeignKey(nameof(RecycledBy))]
		[InverseProperty("SO_LineRecycledByNavigations")]
		public virtual User? RecycledByNavigation { get; set; }

		[JsonIgnore]
		[InverseProperty(nameof(SO_Line.TaggedChild))]
		public virtual SO_Line? TaggedParent { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(LineTagID))]
		[InverseProperty(nameof(SO_Line.TaggedParent))]
		public virtual SO_Line? TaggedChild { get; set; }

		[JsonIgnore]
		[InverseProperty("Line")]
		public virtual ICollection<SO_Class> Classes { get; set; }
		[InverseProperty("Line")]
		public virtual ICollection<SO_OptionLineJoin> LineJoins { get; set; }
		[InverseProperty("Line")]
		public virtual ICollection<SO_OptionLineRestriction> LineRestrictions { get; set; }

		/// <summary>
		/// JsonIgnore here keeps serialization of a file's Lines from walking back to the file.
		/// </summary>
		[JsonIgnore]
		[ForeignKey(nameof(SO_FileID))]
		[InverseProperty("Lines")]
		public virtual SO_File SO_File { get; set; }

	}
}
