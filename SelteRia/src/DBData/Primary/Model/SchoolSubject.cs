/*
 * Maps a join row that links one School to one Subject. Both ID columns are marked as key, and
 * each serves as the foreign key for its navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	public class SchoolSubject
	{
		[Key]
		public int SchoolID { get; set; }
		[Key]
		public int SubjectID { get; set; }

		[ForeignKey("SchoolID")]
		[InverseProperty("SchoolSubjects")]
		public virtual School School { get; set; }
		[ForeignKey("SubjectID")]
		[InverseProperty("SchoolSubjects")]
		public virtual Subject Subject { get; set; }
	}
}
