/*
 * Mirrors a SendFromAddress row, the sender identity attached to an email server, copying fields
 * from the row in the constructor and back onto it in SendFromAddressData. The row is kept or
 * created once and refilled on every read, and RefreshIds pulls its Id back into ID. RecycleFlag
 * exists only on this wrapper and is never copied to or from the row.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Email
{
    [DataContract]
    public class TDS_SendFromAddress
    {
        /// <summary>
        /// ID and the audit fields are set only inside this assembly or by derived classes; Tested
        /// and ErrorMessage are public here, unlike on TDS_EmailServer.
        /// </summary>
        [DataMember]
        public int ID { get; protected internal set; }
        [DataMember]
        public int EmailServerID { get; set; }
        [DataMember]
        public bool Default { get; set; }
        [DataMember]
        public bool Global { get; set; }
        [DataMember]
        public bool? Tested { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }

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
        /// <summary>
        /// Carried in the data contract only; neither the constructor nor SendFromAddressData
        /// touches it.
        /// </summary>
        [DataMember]
        public bool RecycleFlag { get; set; }

        /// <summary>
        /// Backing row reused across getter reads; TDS_EmailServer relies on this when it builds
        /// its sender array.
        /// </summary>
        private SendFromAddress sendFromAddress;

        internal SendFromAddress SendFromAddressData
        {
            get
            {
                if (sendFromAddress == null)
                {
                    sendFromAddress = new();
                }

                sendFromAddress.Id = ID;
                sendFromAddress.EmailServerID = EmailServerID;
                sendFromAddress.Default = Default;
                sendFromAddress.Global = Global;
                sendFromAddress.Name = Name;
                sendFromAddress.Address = Address;
                sendFromAddress.Tested = Tested;
                sendFromAddress.ErrorMessage = ErrorMessage;
                sendFromAddress.CreatedBy = CreatedBy;
                sendFromAddress.CreatedOn = CreatedOn;
                sendFromAddress.EditedBy = EditedBy;
                sendFromAddress.EditedOn = EditedOn;
                sendFromAddress.RecycledBy = RecycledBy;
                sendFromAddress.RecycledOn = RecycledOn;

                return sendFromAddress;
            }
        }

        /// <summary>
        /// Leaves ID at 0 and the strings null until they are set.
        /// </summary>
        public TDS_SendFromAddress()
        {
        }

        /// <summary>
        /// Dates are marked UTC without being shifted; a null RecycledOn stays null.
        /// </summary>
        internal TDS_SendFromAddress(SendFromAddress sendFromAddress)
        {
            ID = sendFromAddress.Id;
            EmailServerID = sendFromAddress.EmailServerID;
            Default = sendFromAddress.Default;
            Global = sendFromAddress.Global;
            Name = sendFromAddress.Name;
            Address = sendFromAddress.Address;
            Tested = sendFromAddress.Tested;
            ErrorMessage = sendFromAddress.ErrorMessage;
            CreatedBy = sendFromAddress.CreatedBy;
            CreatedOn = DateTime.SpecifyKind(sendFromAddress.CreatedOn, DateTimeKind.Utc);
            EditedBy = sendFromAddress.EditedBy;
            EditedOn = DateTime.SpecifyKind(sendFromAddress.EditedOn, DateTimeKind.Utc);
            RecycledBy = sendFromAddress.RecycledBy;
            RecycledOn = sendFromAddress.RecycledOn != null ? DateTime.SpecifyKind((DateTime)sendFromAddress.RecycledOn, DateTimeKind.Utc) : null;

            this.sendFromAddress = sendFromAddress;
        }

        /// <summary>
        /// Throws if no row is held, since sendFromAddress is null then.
        /// </summary>
        internal void RefreshIds()
        {
            ID = sendFromAddress.Id;
        }
    }
}
