/*
 * Keeps a user's earlier salt and password values, one row per user and creation time, since
 * UserID and CreatedOn are both keys.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SelteRia.DBData.Authentication.Model
{
    public class UserPasswordHistory
    {
        [Key]
        public long UserID { get; set; }

        [Key]
        public DateTime CreatedOn { get; set; }

        public string PasswordSalt { get; set; }
        public string Password { get; set; }


        public virtual User User { get; set; }
    }
}
