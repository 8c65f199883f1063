/*
 * Joins users to schools: each row pairs one UserID with one SchoolID, both keys and foreign keys,
 * matching the UserSchoolLink collections on User and School.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Authentication.Model
{
    public class UserSchoolLink
    {
        [Key]
        [ForeignKey("User")]
        public long UserID { get; set; }

        [Key]
        [ForeignKey("School")]
        public long SchoolID { get; set; }

        public User User { get; set; }
        public School School { get; set; }
    }
}
