/*
 * Mirrors an EmailServer row, including its list of sender addresses, and maps it in both
 * directions. Each TDS_SendFromAddress child holds its own row, and the EmailServerData getter
 * builds the server row's SendFromAddresses from those child rows, so data flows from wrapper
 * children to row children on every read. The server row is reused across reads once held, and
 * RefreshIds copies only the server's Id back.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Email
{
    [DataContract]
    public class TDS_EmailServer
    {
        /// <summary>
        /// ID, Tested, ErrorMessage and the audit fields can be set only inside this assembly or by
        /// derived classes; public callers set only the connection settings and sender list.
        /// </summary>
        [DataMember]
        public int ID { get; protected internal set; }
        [DataMember]
        public int? SchoolID { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public bool UseCredentials { get; set; }
        [DataMember]
        public bool UseSSL { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public bool? Tested { get; protected internal set; }
        [DataMember]
        public string ErrorMessage { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; protected internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }
        [DataMember]
        public List<TDS_SendFromAddress> SendFromAddresses { get; set; }



        /// <summary>
        /// Backing row, reused across reads of EmailServerData so that references handed out
        /// earlier stay current.
        /// </summary>
        private EmailServer emailServer;

        internal EmailServer EmailServerData
        {
            get
            {
                if (emailServer == null)
                {
                    emailServer = new();
                }

                emailServer.Id = ID;
                emailServer.SchoolID = SchoolID;
                emailServer.Address = Address;
                emailServer.Port = Port;
                emailServer.UseCredentials = UseCredentials;
                emailServer.UseSSL = UseSSL;
                emailServer.UserName = UserName;
                emailServer.Password = Password;
                emailServer.Tested = Tested;
                emailServer.ErrorMessage = ErrorMessage;
                emailServer.CreatedBy = CreatedBy;
                emailServer.CreatedOn = CreatedOn;
                emailServer.EditedBy = EditedBy;
                emailServer.EditedOn = EditedOn;
                emailServer.RecycledBy = RecycledBy;
                emailServer.RecycledOn = RecycledOn;
                // Replaces the row's sender addresses with the current ones, so repeated reads
                // do not add them again; throws if SendFromAddresses is null.
                emailServer.SendFromAddresses = SendFromAddresses.Select(x => x.SendFromAddressData).ToArray();

                return emailServer;
            }
        }

        /// <summary>
        /// Starts with an empty list so a new server can be read through EmailServerData without a
        /// null sender list.
        /// </summary>
        public TDS_EmailServer()
        {
            SendFromAddresses = new List<TDS_SendFromAddress>();
        }

        /// <summary>
        /// Each sender row is wrapped in its own TDS_SendFromAddress, which keeps that row, so
        /// reads back through EmailServerData reuse the same sender row objects. The row's
        /// SendFromAddresses must not be null.
        /// </summary>
        internal TDS_EmailServer(EmailServer emailServer)
        {
            ID = emailServer.Id;
            SchoolID = emailServer.SchoolID;
            Address = emailServer.Address;
            Port = emailServer.Port;
            UseCredentials = emailServer.UseCredentials;
            UseSSL = emailServer.UseSSL;
            UserName = emailServer.UserName;
            Password = emailServer.Password;
            Tested = emailServer.Tested;
            ErrorMessage = emailServer.ErrorMessage;
            CreatedBy = emailServer.CreatedBy;
            CreatedOn = DateTime.SpecifyKind(emailServer.CreatedOn, DateTimeKind.Utc);
            EditedBy = emailServer.EditedBy;
            EditedOn = DateTime.SpecifyKind(emailServer.EditedOn, DateTimeKind.Utc);
            RecycledBy = emailServer.RecycledBy;
            RecycledOn = emailServer.RecycledOn != null ? DateTime.SpecifyKind((DateTime)emailServer.RecycledOn, DateTimeKind.Utc) : null;

            SendFromAddresses = new List<TDS_SendFromAddress>();
            SendFromAddresses.AddRange(emailServer.SendFromAddresses.Select(x => new TDS_SendFromAddress(x)));

            this.emailServer = emailServer;
        }

        /// <summary>
        /// Updates only the server ID; sender IDs are refreshed through each child's own
        /// RefreshIds, which this does not call.
        /// </summary>
        internal void RefreshIds()
        {
            ID = emailServer.Id;
        }
    }
}
