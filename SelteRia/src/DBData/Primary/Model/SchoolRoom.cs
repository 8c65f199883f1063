/*
 * Maps a join row that links one School to one Room. Both ID columns are marked as key, and each
 * serves as the foreign key for its navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	public class SchoolRoom
	{
		[Key]
		public int SchoolID { get; set; }
		[Key]
		public int RoomID { get; set; }

		[ForeignKey("SchoolID")]
		[InverseProperty("SchoolRooms")]
		public virtual School School { get; set; }
		[ForeignKey("RoomID")]
		[InverseProperty("SchoolRooms")]
		public virtual Room Room { get; set; }
	}
}
