/*
 * Maps one SO_OptionLineRestriction row, which pairs an SO_Option with an SO_Line by their IDs and
 * is reached through each side's LineRestrictions collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SO_OptionLineRestriction")]
	public class SO_OptionLineRestriction
	{
		[Key]
		public long SO_OptionID { get; set; }
		[Key]
		public long SO_LineID { get; set; }

		[InverseProperty("LineRestrictions")]
		public virtual SO_Option Option { get; set; }

		[InverseProperty("LineRestrictions")]
		public virtual SO_Line Line{ get; set; }
	}
}
