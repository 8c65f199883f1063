/*
 * Maps a stored password history row to a serializable model and back, keeping the row it was
 * built from so that writes go to the same object.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class NORLAVEX_PasswordHistory
    {
        private PasswordHistory passwordHostory;

        internal PasswordHistory PasswordHistoryData
        {
            get
            {
                // Only a model made by the parameterless constructor has no row here; the first
                // read creates one and later reads reuse it, copying the current values each time.
                if (passwordHostory == null)
                {
                    passwordHostory = new PasswordHistory();
                }

                passwordHostory.ID = ID;
                passwordHostory.UserID = UserID;
                passwordHostory.Password = Password;
                passwordHostory.PasswordSalt = PasswordSalt;
                passwordHostory.CreatedOn = CreatedOn;

                return passwordHostory;
            }
        }

        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public int UserID { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string PasswordSalt { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        internal NORLAVEX_PasswordHistory(PasswordHistory passwordHistory)
        {
            ID = passwordHistory.ID;
            UserID = passwordHistory.UserID;
            Password = passwordHistory.Password;
            PasswordSalt = passwordHistory.PasswordSalt;
            // Copied as is; no UTC kind is set, unlike the dates in the other models.
            CreatedOn = passwordHistory.CreatedOn;

            this.passwordHostory = passwordHistory;
        }

        public NORLAVEX_PasswordHistory()
        {

        }
    }
}
