/*
 * Maps one SO_OptionLineJoin row, which pairs an SO_Option with an SO_Line by their IDs and is
 * reached through each side's LineJoins collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SO_OptionLineJoin")]
	public class SO_OptionLineJoin
	{
		[Key]
		public long SO_OptionID { get; set; }
		[Key]
		public long SO_LineID { get; set; }

		[InverseProperty("LineJoins")]
		public virtual SO_Option Option { get; set; }

		[InverseProperty("LineJoins")]
		public virtual SO_Line Line { get; set; }
	}
}
