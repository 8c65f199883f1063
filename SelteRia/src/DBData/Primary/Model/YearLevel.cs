/*
 * Entity Framework Core entity for the YearLevel table. Newtonsoft.Json skips SchoolID, IsDeleted,
 * IsArchived and every navigation, so serialised output carries only ID, Code, Name, Order and the
 * created and edited columns. Skipping School and its YearLevels collection also keeps the
 * serializer from following the loop between the two.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("YearLevel")]
    public partial class YearLevel
    {
        /// <summary>
        /// Leaves SchoolYearLevels unassigned, so it is null until the context loads it or code
        /// assigns it.
        /// </summary>
        public YearLevel()
        {
        }

        [Key] 
        public int ID { get; set; }

        #region Internal columns (ignored by JSON)

        /// <summary>
        /// SchoolID is a foreign key to School but stays out of the JSON output.
        /// </summary>
        [JsonIgnore] 
        public virtual int SchoolID { get; set; }

        #endregion

        #region Designer columns

        /// <summary>
        /// Required and limited to 51 characters.
        /// </summary>
        [Required] 
        [StringLength(51)] 
        public string Code { get; set; }

        [Required] 
        [StringLength(200)] 
        public string Name { get; set; }

        public int Order { get; set; }

        [Column(TypeName = "datetime")] 
        public DateTime CreatedOn { get; set; }

        public int CreatedBy { get; set; }

        [Column(TypeName = "datetime")] 
        public DateTime EditedOn { get; set; }

        public int EditedBy { get; set; }

        /// <summary>
        /// IsDeleted and IsArchived are stored flags hidden from the JSON output.
        /// </summary>
        [JsonIgnore] 
        public bool IsDeleted { get; set; }

        [JsonIgnore]
        public bool IsArchived { get; set; }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Navigations are marked JsonIgnore, so they are never written even when loaded.
        /// </summary>
        [JsonIgnore] 
        [ForeignKey("SchoolID")]
        [InverseProperty("YearLevels")]
        public virtual School School { get; set; }

        [JsonIgnore] 
        [InverseProperty("YearLevel")]
        public virtual ICollection<SchoolYearLevel> SchoolYearLevels { get; set; }

        [JsonIgnore] 
        [ForeignKey("CreatedBy")]
        [InverseProperty("YearLevelCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }

        [JsonIgnore] 
        [ForeignKey("EditedBy")]
        [InverseProperty("YearLevelEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }

        #endregion
    }
}
