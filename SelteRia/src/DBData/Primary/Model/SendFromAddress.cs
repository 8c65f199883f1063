/*
 * Maps a row of SendFromAddress: a sender name and address tied to one EmailServer. The row also
 * holds Default, Global and test-result fields, plus audit columns that link to User.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
	[Table("SendFromAddress")]
	public class SendFromAddress
	{
		[Key]
		public int Id { get; set; }
		public int EmailServerID { get; set; }
		public bool Default { get; set; }
		/// <summary>
		/// Required with StringLength(100) makes Name and Address non-null columns that fail
		/// validation above 100 characters. By default Required also rejects an empty string.
		/// </summary>
		[Required]
		[StringLength(100)]
		public string Name { get; set; }
		[Required]
		[StringLength(100)]
		public string Address { get; set; }
		public bool Global { get; set; }
		/// <summary>
		/// Tested is a nullable bool, so null is stored as its own state, distinct from false.
		/// </summary>
		public bool? Tested { get; set; }
		[StringLength(500)]
		public string ErrorMessage { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime CreatedOn { get; set; }
		public int CreatedBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime EditedOn { get; set; }
		public int EditedBy { get; set; }
		[Column(TypeName = "datetime")]
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }

		[ForeignKey("CreatedBy")]
		[InverseProperty("SendFromAddressCreatedByNavigations")]
		public virtual User CreatedByNavigation { get; set; }
		[ForeignKey("EditedBy")]
		[InverseProperty("SendFromAddressEditedByNavigations")]
		public virtual User EditedByNavigation { get; set; }
		[ForeignKey("EmailServerID")]
		[InverseProperty("SendFromAddresses")]
		public virtual EmailServer EmailServer { get; set; }
		[ForeignKey("RecycledBy")]
		[InverseProperty("SendFromAddressRecycledByNavigations")]
		public virtual User RecycledByNavigation { get; set; }
	}
}
