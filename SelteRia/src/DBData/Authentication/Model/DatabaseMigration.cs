/*
 * Entity Framework Core entity for a migration of one School's data, with a type, a stage number,
 * whether logs are included, a NotBefore time and completion or cancellation fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SelteRia.DBData.Authentication.Model
{

    public class DatabaseMigration
    {
		/// <summary>
		/// Makes Newtonsoft.Json write and read this enum as its name, Seperate, rather than the
		/// number 0.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public enum MigrationType
		{
			Seperate = 0
		}

		[Key]
        public long ID { get; set; }
        public long SchoolID { get; set; }
        public MigrationType Type { get; set; }
        public int Stage { get; set; }
		public bool IncludeLogs { get; set; }
		public DateTime NotBefore { get; set; }
		public DateTime? Completed { get; set; }
        public bool Cancelled { get; set; }
        public bool Complete { get; set; }

		[JsonIgnore]
		[ForeignKey("SchoolID")]
		[InverseProperty("DatabaseMigrations")]
		public School School { get; set; } = null!;
	}
}
