/*
 * Maps a join row that links one School to one Teacher. Both ID columns are marked as key, and
 * each serves as the foreign key for its navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	public class SchoolTeacher
	{
		[Key]
		public int SchoolID { get; set; }
		[Key]
		public int TeacherID { get; set; }

		[ForeignKey("SchoolID")]
		[InverseProperty("SchoolTeachers")]
		public virtual School School { get; set; }
		[ForeignKey("TeacherID")]
		[InverseProperty("SchoolTeachers")]
		public virtual Teacher Teacher { get; set; }
	}
}
