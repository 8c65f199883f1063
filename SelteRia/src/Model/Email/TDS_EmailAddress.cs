/*
 * Wraps an EmailAddress row and copies its fields both ways. The row passed to the internal
 * constructor is kept and refilled on each read of EmailAddressData; otherwise a new row is
 * created on first read. Unsubscribed comes only from the constructor argument and is never
 * written to the row.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Email
{
    [DataContract]
    public class TDS_EmailAddress
    {
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public int CreatedBy { get; set; }
        [DataMember]
        public DateTime EditedOn { get; set; }
        [DataMember]
        public int EditedBy { get; set; }
        [DataMember]
        public bool Primary { get; set; }
        [DataMember]
        public bool Unsubscribed { get; set; }
        [DataMember]
        public int? RecycledBy { get; set; }
        [DataMember]
        public DateTime? RecycledOn { get; set; }

        /// <summary>
        /// Backing row shared by the getter, HasEmailAddress and RefreshIds.
        /// </summary>
        private DBData.Primary.Model.EmailAddress address;

        internal DBData.Primary.Model.EmailAddress EmailAddressData
        {
            get
            {
                if (address == null)
                {
                    address = new DBData.Primary.Model.EmailAddress();
                }

                address.ID = ID;
                address.Address = Address;
                address.Primary = Primary;
                address.CreatedOn = CreatedOn;
                address.CreatedBy = CreatedBy;
                address.EditedOn = EditedOn;
                address.EditedBy = EditedBy;
                address.RecycledOn = RecycledOn;
                address.RecycledBy = RecycledBy;
                return address;
            }
        }

        public bool HasEmailAddress => address != null;

        /// <summary>
        /// A new address starts with ID 0, an empty Address, -1 for both user fields and both
        /// timestamps taken from ZenvaFen.DatesAndTimes.Now.
        /// </summary>
        public TDS_EmailAddress()
        {
            Address = string.Empty;
            CreatedOn = ZenvaFen.DatesAndTimes.Now;
            CreatedBy = -1;
            EditedOn = ZenvaFen.DatesAndTimes.Now;
            EditedBy = -1;
            Primary = false;
        }

        /// <summary>
        /// Callers that omit unsubscribed get false. The stored dates are marked UTC without
        /// changing their value.
        /// </summary>
        internal TDS_EmailAddress(DBData.Primary.Model.EmailAddress email, bool unsubscribed = false)
        {
            ID = email.ID;
            Address = email.Address;
            CreatedOn = DateTime.SpecifyKind(email.CreatedOn, DateTimeKind.Utc);
            CreatedBy = email.CreatedBy;
            EditedOn = DateTime.SpecifyKind(email.EditedOn, DateTimeKind.Utc);

            EditedBy = email.EditedBy;
            Primary = email.Primary;
            Unsubscribed = unsubscribed;
            RecycledOn = email.RecycledOn != null ? DateTime.SpecifyKind((DateTime)email.RecycledOn, DateTimeKind.Utc) : null;
            RecycledBy = email.RecycledBy;

            address = email;
        }

        /// <summary>
        /// Throws if no row is held, since address is null then; derived classes may override it.
        /// </summary>
        internal virtual void RefreshIds()
        {
            ID = address.ID;
        }
    }
}
