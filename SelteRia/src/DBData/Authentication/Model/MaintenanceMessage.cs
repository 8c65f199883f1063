/*
 * Entity for a maintenance message with a display window, a separate down window, a DisableAccess
 * flag and audit fields for creation, editing and recycling.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Authentication.Model
{
	public class MaintenanceMessage
    {
        [Key]
		public int ID { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public DateTime DownStartDate { get; set; }
		public DateTime DownEndDate { get; set; }
		[Required]
		public string Message { get; set; } = null!;
        public bool DisableAccess { get; set; } = false!;
		public DateTime CreatedOn { get; set; }
		public int CreatedBy { get; set; }
		public DateTime EditedOn { get; set; }
		public int EditedBy { get; set; }
		/// <summary>
		/// Only the recycling pair is nullable, so it can stay empty while creation and edit fields
		/// always hold values.
		/// </summary>
		public DateTime? RecycledOn { get; set; }
		public int? RecycledBy { get; set; }
	}
}
