/*
 * Maps a DigestSession row keyed by the Nonce string itself, up to 200 characters, with an integer
 * NC, a Generated timestamp and a PreAuthenticated flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;




namespace SelteRia.DBData.Primary.Model
{
    public partial class DigestSession
    {
        [Key]
        [StringLength(200)]
        public string Nonce { get; set; }
        public int NC { get; set; }
        [Column(TypeName = "datetime")]
        public System.DateTime Generated { get; set; }
        public bool PreAuthenticated { get; set; }
    }
}
