/*
 * Maps one SO_Prerequisite row, which links an option to an option it requires. Two foreign keys
 * point at SO_Option, so InverseProperty pairs Option with Prerequisites and Prerequisite with
 * PrerequisiteParents.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SO_Prerequisite")]
	[Index(nameof(SO_OptionID), Name = "IX_SO_Prerequisite_Option")]
	public class SO_Prerequisite
	{
		[Key]
		public long ID { get; set; }

		public long SO_OptionID { get; set; }
		public long SO_PrerequisiteOptionID { get; set; }
		/// <summary>
		/// A plain value, with no navigation or foreign key attribute here.
		/// </summary>
		public int SO_PrerequisiteFileID { get; set; }

		[JsonIgnore]
		[ForeignKey(nameof(SO_OptionID))]
		[InverseProperty("Prerequisites")]
		public virtual SO_Option Option { get; set; }
		[JsonIgnore]
		[ForeignKey(nameof(SO_PrerequisiteOptionID))]
		[InverseProperty("PrerequisiteParents")]
		public virtual SO_Option Prerequisite { get; set; }
	}
}
