/*
 * Maps a CM_File, the parent row owned by a School. Classes, days, periods, rooms, teachers,
 * lessons and CM_FileWPFile links all point to it through their CM_FileID. Its ID is an int, and
 * every child's CM_FileID matches that type even where the child's own ID is a long. The
 * constructor fills every child collection, so a new file can be populated in memory and then
 * added together with its children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("CM_File")]
	public partial class CM_File
	{
		public CM_File()
		{
			CM_Classes = new HashSet<CM_Class>();
			CM_Days = new HashSet<CM_Day>();
			CM_FileWPFiles = new HashSet<CM_FileWPFile>();
			CM_Lessons = new HashSet<CM_Lesson>();
			CM_Periods = new HashSet<CM_Period>();
			CM_Rooms = new HashSet<CM_Room>();
			CM_Teachers = new HashSet<CM_Teacher>();
		}

		[Key]
		public int ID { get; set; }

		public int SchoolID { get; set; }

		[Required]
		[StringLength(100)]
		public string Code { get; set; }

		/// <summary>
		/// Unlike Code, Name has no Required attribute, so the column is nullable and a file may
		/// have no name.
		/// </summary>
		[StringLength(300)]
		public string Name { get; set; }

		[Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }

		public int CreatedBy { get; set; }

		[Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }

		public int EditedBy { get; set; }

		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }

		public int? RecycledBy { get; set; }

		[ForeignKey("CreatedBy")]
		[InverseProperty("CM_FileCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }

		[ForeignKey("EditedBy")]
		[InverseProperty("CM_FileEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; }

		[ForeignKey("RecycledBy")]
		[InverseProperty("CM_FileRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }

		[ForeignKey("SchoolID")]
		[InverseProperty("CM_Files")]
		public virtual School School { get; set; }

		/// <summary>
		/// Each InverseProperty names the CM_File navigation on the child type, pairing it with
		/// that child's CM_FileID foreign key.
		/// </summary>
		[InverseProperty("CM_File")]
		public virtual ICollection<CM_Class> CM_Classes { get; set; }

		[InverseProperty("CM_File")]
		public virtual ICollection<CM_Day> CM_Days { get; set; }

		[InverseProperty("CM_File")]
		public virtual ICollection<CM_FileWPFile> CM_FileWPFiles { get; set; }

		[InverseProperty("CM_File")]
		public virtual ICollection<CM_Lesson> CM_Lessons { get; set; }

		[InverseProperty("CM_File")]
		public virtual ICollection<CM_Period> CM_Periods { get; set; }

		[InverseProperty("CM_File")]
		public virtual ICollection<CM_Room> CM_Rooms { get; set; }

		[InverseProperty("CM_File")]
		public virtual ICollection<CM_Teacher> CM_Teachers { get; set; }
	}
}
