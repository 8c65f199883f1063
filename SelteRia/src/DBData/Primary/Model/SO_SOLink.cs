/*
 * Maps one SO_SOLink row joining two SO_File rows: File is reached through SO_FileID and lists the
 * row in Links, and Link is reached through SO_LinkID and lists it in LinkParents.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SO_SOLink")]
	[Index(nameof(SO_FileID), Name = "IX_SO_SOLink_File")]
	public class SO_SOLink
	{
		[Key]
		public long ID { get; set; }
		public int SO_FileID { get; set; }
		public int SO_LinkID { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(SO_FileID))]
		[InverseProperty("Links")]
		public virtual SO_File File { get; set; }
		[JsonIgnore]
		[ForeignKey(nameof(SO_LinkID))]
		[InverseProperty("LinkParents")]
		public virtual SO_File Link { get; set; }
	}
}
