/*
 * Maps one WP_StreamGroup row, linking a stream to a WP_Group within a file, with an Order value
 * and audit columns. A stream lists these rows in its WP_StreamGroups collection and a group lists
 * them in its own, so the rows form a many-to-many between streams and groups that also carries an
 * Order value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_StreamGroup")]
    [Index(nameof(WP_FileID), Name = "IX_WP_StreamGroup_File")]
    public partial class WP_StreamGroup
    {
        [Key]
        public long ID { get; set; }
        public int WP_FileID { get; set; }
        /// <summary>
        /// The key is the separate ID rather than the stream and group pair, so one group can
        /// appear under a stream in more than one row.
        /// </summary>
        public long WP_StreamID { get; set; }
        public long WP_GroupID { get; set; }
        public int Order { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }

        /// <summary>
        /// The three User navigations share a target type, so each needs InverseProperty to match
        /// its own collection on User.
        /// </summary>
        [ForeignKey(nameof(CreatedBy))]
        [InverseProperty(nameof(User.WP_StreamGroupCreatedByNavigations))]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey(nameof(EditedBy))]
        [InverseProperty(nameof(User.WP_StreamGroupEditedByNavigations))]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey(nameof(RecycledBy))]
        [InverseProperty(nameof(User.WP_StreamGroupRecycledByNavigations))]
        public virtual User RecycledByNavigation { get; set; }
        [ForeignKey(nameof(WP_FileID))]
        [InverseProperty(nameof(WP_File.WP_StreamGroups))]
        public virtual WP_File WP_File { get; set; }
        [ForeignKey(nameof(WP_GroupID))]
        [InverseProperty(nameof(WP_Group.WP_StreamGroups))]
        public virtual WP_Group WP_Group { get; set; }
        [ForeignKey(nameof(WP_StreamID))]
        [InverseProperty(nameof(WP_Stream.WP_StreamGroups))]
        public virtual WP_Stream WP_Stream { get; set; }
    }
}
