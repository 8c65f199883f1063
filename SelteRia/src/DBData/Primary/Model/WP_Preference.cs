/*
 * Maps one WP_Preference row: a response tied to a receipt within a file. It can also point at a
 * group, a group subject, a subject and a class, and it carries flags, ordering, a score and audit
 * columns. Each foreign key has a matching navigation, and each InverseProperty pairs that
 * navigation with a collection on the other entity. Named indexes cover lookups by receipt, by the
 * Reserve flag, by file, and by file plus subject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_Preference")]
    [Index(nameof(WP_ReceiptID), Name = "IX_Preference_Receipt")]
    [Index(nameof(Reserve), Name = "IX_Preference_Reserve")]
    [Index(nameof(WP_FileID), Name = "IX_WP_GroupSubject_File")]
    [Index(nameof(WP_FileID), Name = "IX_WP_Group_File")]
    [Index(nameof(WP_FileID), Name = "IX_WP_Preference_File")]
    [Index(nameof(WP_FileID), nameof(WP_SubjectID), Name = "IX_WP_Preference_Subject")]
    [Index(nameof(WP_FileID), Name = "IX_WP_Stream_File")]
    public partial class WP_Preference
    {
        [Key]
        public long ID { get; set; }
        public int WP_FileID { get; set; }
        public long WP_ReceiptID { get; set; }
        /// <summary>
        /// These IDs are nullable, so the relationships are optional; when an ID is null, its
        /// navigation is null as well.
        /// </summary>
        public long? WP_GroupID { get; set; }
        public long? WP_GroupSubjectID { get; set; }
        public long? WP_SubjectID { get; set; }
        public long? WP_ClassID { get; set; }
        public int? Subgrid { get; set; }
        public string Response { get; set; }
        public bool YesNo { get; set; }
        public bool Reserve { get; set; }
        public string Breach { get; set; }
        public int? GroupOrder { get; set; }
        public int? Score { get; set; }
        /// <summary>
        /// Order is required while GroupOrder and Score are nullable, so an unset Order is saved as
        /// 0 rather than null.
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// OverodeOn and the other timestamps use the datetime store type instead of the provider's
        /// default mapping for DateTime.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? OverodeOn { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        /// <summary>
        /// RecycledOn and RecycledBy are nullable, unlike the Created and Edited pairs, so a row
        /// can be written without them.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// Three relationships run to User, so each needs InverseProperty to pair its foreign key
        /// with its own collection on User; without it EF Core cannot tell the three apart.
        /// </summary>
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.WP_PreferenceCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.WP_PreferenceEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.WP_PreferenceRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        /// <summary>
        /// The navigations are virtual so lazy-loading or change-tracking proxies can override
        /// them; without proxies or an Include, they are null after a query.
        /// </summary>
        [ForeignKey(nameof(WP_ClassID))]
        [InverseProperty("WP_Preferences")]
        public virtual WP_Class WP_Class { get; set; }
        [ForeignKey(nameof(WP_FileID))]
        [InverseProperty(nameof(WP_File.WP_Preferences))]
        public virtual WP_File WP_File { get; set; }
        [ForeignKey(nameof(WP_GroupID))]
        [InverseProperty(nameof(WP_Group.WP_Preferences))]
        public virtual WP_Group WP_Group { get; set; }
        [ForeignKey(nameof(WP_GroupSubjectID))]
        [InverseProperty(nameof(WP_GroupSubject.WP_Preferences))]
        public virtual WP_GroupSubject WP_GroupSubject { get; set; }
        [ForeignKey(nameof(WP_ReceiptID))]
        [InverseProperty(nameof(WP_Receipt.WP_Preferences))]
        public virtual WP_Receipt WP_Receipt { get; set; }
        [ForeignKey(nameof(WP_SubjectID))]
        [InverseProperty(nameof(WP_Subject.WP_Preferences))]
        public virtual WP_Subject WP_Subject { get; set; }
    }
}
