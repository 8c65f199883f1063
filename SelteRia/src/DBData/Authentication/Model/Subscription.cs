/*
 * Records that a school subscribes to a client application until Expiry; SchoolID and
 * ApplicationID are both keys and foreign keys, so each school and application pair has one row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Authentication.Model
{
    [Table("Subscription")]
    public class Subscription
    {
        [Key]
        [ForeignKey("School")]
        public long SchoolID { get; set; }

        [Key]
        [ForeignKey("ClientApplication")]
        public long ApplicationID { get; set; }

        public DateTime Expiry { get; set; }

        public School School { get; set; }
        public ClientApplication ClientApplication { get; set; }
    }
}
