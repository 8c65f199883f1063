/*
 * Maps a join row that links one School to one Student. Both ID columns are marked as key, and
 * each serves as the foreign key for its navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	public class SchoolStudent
	{
		[Key]
		public int SchoolID { get; set; }
		[Key]
		public int StudentID { get; set; }

		[ForeignKey("SchoolID")]
		[InverseProperty("SchoolStudents")]
		public virtual School School { get; set; }
		[ForeignKey("StudentID")]
		[InverseProperty("SchoolStudents")]
		public virtual Student Student { get; set; }
	}
}
