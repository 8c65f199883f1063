/*
 * Maps WP_RestrictedClass as a plain link table between WP_Student and WP_Class, with no payload
 * or audit columns. Both IDs carry [Key] and form a composite key, so each student and class pair
 * appears once. The separate index on WP_StudentID serves lookups of one student's rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("WP_RestrictedClass")]
    [Index(nameof(WP_StudentID), Name = "IX_WP_RestrictedClass_Student")]
    public partial class WP_RestrictedClass
    {
        [Key]
        public long WP_StudentID { get; set; }
        [Key]
        public long WP_ClassID { get; set; }

        [ForeignKey(nameof(WP_ClassID))]
        [InverseProperty(nameof(WP_Class.WP_RestrictedClasses))]
        public virtual WP_Class WP_Class { get; set; }
        [ForeignKey(nameof(WP_StudentID))]
        [InverseProperty(nameof(WP_Student.WP_RestrictedClasses))]
        public virtual WP_Student WP_Student { get; set; }
    }
}
