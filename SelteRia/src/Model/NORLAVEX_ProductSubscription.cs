using System;

using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    /// <summary>
    /// Subscription transfer object. The ProductSubscription it came from is kept so that edits are
    /// written back onto the same instance.
    /// </summary>
    [DataContract]
    public class NORLAVEX_ProductSubscription
    {
        private ProductSubscription clientSystemSubscription;

        /// <summary>
        /// Copies editable fields, including Username and Password, onto the wrapped record.
        /// Created and Edited values, Contact and ClientSystemName are not copied back. The first
        /// read on an object built empty creates the record.
        /// </summary>
        internal ProductSubscription ProductSubscriptionData
        {
            get
            {
                if (clientSystemSubscription == null)
                {
                    clientSystemSubscription = new ProductSubscription();
                }
                clientSystemSubscription.ID = this.ID;
                clientSystemSubscription.SchoolID = this.SchoolID;
                clientSystemSubscription.OwnerID = this.OwnerID;
                clientSystemSubscription.ClientSystemID = this.ClientSystemID;
                clientSystemSubscription.LicenceCode = this.LicenceCode;
                clientSystemSubscription.LicenceCount = this.LicenceCount;
                clientSystemSubscription.LicenceName = this.LicenceName;
                clientSystemSubscription.Username = this.Username;
                clientSystemSubscription.Password = this.Password;
                clientSystemSubscription.Version = this.Version;
                clientSystemSubscription.ExpiryDate = this.ExpiryDate;
                clientSystemSubscription.RecycledBy = this.RecycledBy;
                clientSystemSubscription.RecycledOn = this.RecycledOn;
                return clientSystemSubscription;
            }
        }

        [DataMember]
        public int ID { get; protected internal set; }
        [DataMember]
        public int SchoolID { get; set; }

        /// <summary>
        /// Connected to the contact who is responsible for the details of the subscription on site. eg a SIS manager, an Exams Available Officer.
        /// For Schools who purchased a system, be aware that an administrator who was responsible for an external service may not be the best option.
        /// In the event of a ChangeOver relating to a new process, it would be incorrect to contact the administrator of the service,
        /// and the service should be marked as inactive.
        /// </summary>
        [DataMember]
        public int? OwnerID { get; set; }

        [DataMember]
        public string ClientSystemName { get; set; }

        [DataMember]
        public int ClientSystemID { get; set; }

        [DataMember]
        public DateTime ExpiryDate { get; set; }






        /// <summary>
        /// The code printed on a receipt, used to identify the subscription, and usually obscuring its true nature, and providing a modification equivulent key of sort.
        /// </summary>
        [DataMember]
        public string LicenceCode { get; set; }
        [DataMember]
        public string LicenceName { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public int? LicenceCount { get; set; }
        [DataMember]
        public TDS_Contact Contact { get; set; }

        /// <summary>
        /// Recorded to note the user responsible for creating this entity object
        /// </summary>
        [DataMember]
        public int CreatedBy { get; protected internal set; }

        /// <summary>
        /// Recorded to note when this entity object was created
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        /// <summary>
        /// Recorded to note the user responsible for editing this entity object
        /// </summary>
        [DataMember]
        public int EditedBy { get; protected internal set; }

        /// <summary>
        /// Recorded to note the date of the last edit to this entity object
        /// </summary>
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }

        /// <summary>
        /// We do not want to remove a row from the database. When data 
        /// is no longer accessible because it is unneccesary or pre-archived we mark a row for recycling.
        /// </summary>
        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }

        public NORLAVEX_ProductSubscription() { }
        /// <summary>
        /// Needs Owner with SchoolContacts loaded when OwnerID is set.
        /// </summary>
        internal NORLAVEX_ProductSubscription(ProductSubscription clientSystemSubscription)
        {
            this.ID = clientSystemSubscription.ID;
            this.SchoolID = clientSystemSubscription.SchoolID;
            this.ClientSystemID = clientSystemSubscription.ClientSystemID;
            this.LicenceCode = clientSystemSubscription.LicenceCode;
            this.LicenceCount = clientSystemSubscription.LicenceCount;
            this.LicenceName = clientSystemSubscription.LicenceName;
            this.Username = clientSystemSubscription.Username;
            this.Password = clientSystemSubscription.Password;
            this.Version = clientSystemSubscription.Version;
            this.ExpiryDate = DateTime.SpecifyKind(clientSystemSubscription.ExpiryDate, DateTimeKind.Utc);

            this.OwnerID = clientSystemSubscription.OwnerID;
            if (clientSystemSubscription.OwnerID != null)
            {
                // First() throws when the owner has no school contact. Contact stays null whenever
                // OwnerID is null.
                this.Contact = new TDS_Contact(clientSystemSubscription.Owner, clientSystemSubscription.Owner.SchoolContacts.First());
            }
            this.CreatedBy = clientSystemSubscription.CreatedBy;
            this.CreatedOn = DateTime.SpecifyKind(clientSystemSubscription.CreatedOn, DateTimeKind.Utc);
            this.EditedBy = clientSystemSubscription.EditedBy;
            this.EditedOn = DateTime.SpecifyKind(clientSystemSubscription.EditedOn, DateTimeKind.Utc);
            this.RecycledBy = clientSystemSubscription.RecycledBy;
            this.RecycledOn = clientSystemSubscription.RecycledOn.HasValue ? DateTime.SpecifyKind(clientSystemSubscription.RecycledOn.Value, DateTimeKind.Utc) : null;

            // The system name is copied for display and is never written back; a new record not yet
            // saved has no system loaded.
            this.ClientSystemName = clientSystemSubscription.ClientSystem?.Name;
            this.clientSystemSubscription = clientSystemSubscription;
        }
        /// <summary>
        /// Needs a wrapped record. On an object built with the parameterless constructor, read
        /// ProductSubscriptionData first, or this throws.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = clientSystemSubscription.ID;
        }
    }
}
