/*
 * Links a CM_Class to a student entry identified by StudentKey, with an optional link to a
 * WP_Student.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("CM_ClassStudent")]
	public partial class CM_ClassStudent
	{
		[Key]
		public long CM_ClassID { get; set; }

		/// <summary>
		/// This key is nullable, so the WP_Student navigation is optional and a row can exist
		/// without it.
		/// </summary>
		public long? WP_StudentID { get; set; }

		[Key]
		public Guid StudentKey { get; set; }

		[ForeignKey("CM_ClassID")]
		[InverseProperty("CM_ClassStudents")]
		public virtual CM_Class CM_Class { get; set; }

		[ForeignKey("WP_StudentID")]
		[InverseProperty("CM_ClassStudents")]
		public virtual WP_Student WP_Student { get; set; }
	}
}
