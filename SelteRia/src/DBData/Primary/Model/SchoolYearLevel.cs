/*
 * Maps a join row that links one School to one YearLevel. Both ID columns are marked as key, and
 * each serves as the foreign key for its navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	public class SchoolYearLevel
	{
		[Key]
		public int SchoolID { get; set; }
		[Key]
		public int YearLevelID { get; set; }

		[ForeignKey("SchoolID")]
		[InverseProperty("SchoolYearLevels")]
		public virtual School School { get; set; }
		[ForeignKey("YearLevelID")]
		[InverseProperty("SchoolYearLevels")]
		public virtual YearLevel YearLevel { get; set; }
	}
}
