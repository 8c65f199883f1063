/*
 * Exposes a client system to callers and maps it to and from its stored entity. The internal
 * constructor copies a stored row, marks its dates as UTC and keeps the row; it hides the
 * authentication token for rows with SchoolID zero or less unless the caller is a system
 * administrator. ClientSystemData writes the current property values back onto that kept row, or
 * onto a new one, and RefreshIds then reads the row's ID back. ClientSystemVersion maps a stored
 * version row one way, in the same style.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SelteRia.Model
{
    [DataContract]
    public class ClientSystem
    {
        
        /// <summary>
        /// The stored entity this object was built from or has written to. ClientSystemData,
        /// HasClientSystem and RefreshIds share it; it is null after the parameterless constructor
        /// until ClientSystemData is first read.
        /// </summary>
        private DBData.Primary.Model.ClientSystem clientSystem;

        #region Properties
        [DataMember]
        public int ID { set; get; }

        [DataMember]
        public int SchoolID { set; get; }

        [DataMember]
        public string Name { set; get; }

        [DataMember]
        public string Description { set; get; }

        [DataMember]
        public string Version { set; get; }

        [DataMember]
        public Guid IdentificationToken { set; get; }

        [DataMember]
        public Guid AuthenticationToken { set; get; }

        [DataMember]
        public long ReadSinglePermissions { set; get; }

        [DataMember]
        public long ReadMultiPermissions { set; get; }

        [DataMember]
        public long ReadAdminPermissions { set; get; }

        [DataMember]
        public long WriteSinglePermissions { set; get; }

        [DataMember]
        public long WriteMultiPermissions { set; get; }

        [DataMember]
        public long WriteAdminPermissions { set; get; }

        /// <summary>
        /// ClientSystemData does not write this back; the data constructor sets it to SchoolID ==
        /// 0.
        /// </summary>
        [DataMember]
        public bool Standard { set; get; }

        //Extra
        [DataMember]
        public string ApplicationPath { set; get; }

        [DataMember]
        public string ApplicationLoginPath { set; get; }

        [DataMember]
        public string ApplicationResponsePath { set; get; }

        [DataMember]
        public bool EnforceStrictPaths { get; set; }

        /// <summary>
        /// System.Text.Json leaves this out, and with no [DataMember] DataContract serialization
        /// skips it too, but ClientSystemData still copies it to the entity.
        /// </summary>
        [JsonIgnore]
        public string Certificate { get; set; }

        /// <summary>
        /// DateTime.MinValue when the stored expiry is null. ClientSystemData does not copy it
        /// back, so the entity keeps the expiry it was loaded with.
        /// </summary>
        [DataMember]
        public DateTime CertificateExpiry { get; set; }

        [DataMember]
        public string CertificateFingerprint { get; set; }

        [DataMember]
        public byte[] LogoFile { get; set; }

        #endregion

        #region Read Only
        /// <summary>
        /// Internal setters: code outside the assembly can only read these audit values; the data
        /// constructor and code in this assembly set them.
        /// </summary>
        [DataMember]
        public int CreatedBy { get; internal set; }

        [DataMember]
        public DateTime CreatedOn { get; internal set; }

        [DataMember]
        public int EditedBy { get; internal set; }

        [DataMember]
        public DateTime EditedOn { get; internal set; }

        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }
        #endregion

        /// <summary>
        /// False for an object from the parameterless constructor until ClientSystemData is read;
        /// true after the data constructor gets a non-null row.
        /// </summary>
        internal bool HasClientSystem()
        {
            return clientSystem != null;
        }

        /// <summary>
        /// Each read overwrites the held entity's fields with the current property values and
        /// returns that same instance, so reading it changes state. The audit fields are copied as
        /// well, with the UTC kind the data constructor gave them.
        /// </summary>
        internal DBData.Primary.Model.ClientSystem ClientSystemData
        {
            get
            {
                if (clientSystem == null)
                {
                    // With no entity yet, one is created and kept in the field, so later reads and
                    // RefreshIds use the same instance.
                    clientSystem = new DBData.Primary.Model.ClientSystem();
                }
                clientSystem.ID = ID;
                clientSystem.SchoolID = SchoolID;
                clientSystem.Name = Name;
                clientSystem.Description = Description;
                clientSystem.IdentificationToken = IdentificationToken;
                clientSystem.AuthenticationToken = AuthenticationToken;
                clientSystem.ReadSinglePermissions = ReadSinglePermissions;
                clientSystem.ReadMultiPermissions = ReadMultiPermissions;
                clientSystem.ReadAdminPermissions = ReadAdminPermissions;
                clientSystem.WriteSinglePermissions = WriteSinglePermissions;
                clientSystem.WriteMultiPermissions = WriteMultiPermissions;
                clientSystem.WriteAdminPermissions = WriteAdminPermissions;
                clientSystem.ApplicationPath = ApplicationPath;
                clientSystem.ApplicationLoginPath = ApplicationLoginPath;
                clientSystem.ApplicationResponsePath = ApplicationResponsePath;
                clientSystem.EnforceStrictPaths = EnforceStrictPaths;
                clientSystem.Certificate = Certificate;
                clientSystem.CertificateFingerprint = CertificateFingerprint;
                clientSystem.LogoFile = LogoFile;
                clientSystem.CreatedBy = CreatedBy;
                clientSystem.CreatedOn = CreatedOn;
                clientSystem.EditedBy = EditedBy;
                clientSystem.EditedOn = EditedOn;
                clientSystem.RecycledBy = RecycledBy;
                clientSystem.RecycledOn = RecycledOn;

                return clientSystem;
            }
        }


        internal ClientSystem(DBData.Primary.Model.ClientSystem data, bool isSystemAdmin)
        {
            if (data != null)
            {
                ID = data.ID;
                SchoolID = data.SchoolID;
                Name = data.Name;
                Description = data.Description;
                IdentificationToken = data.IdentificationToken;
                // Example: a row with SchoolID 0 read with isSystemAdmin false leaves
                // AuthenticationToken at Guid.Empty; the same row read for a system administrator
                // copies the token, and so does any row with SchoolID 5. Projection passes false.
                if (isSystemAdmin || data.SchoolID > 0) AuthenticationToken = data.AuthenticationToken;
                ReadSinglePermissions = data.ReadSinglePermissions;
                ReadMultiPermissions = data.ReadMultiPermissions;
                ReadAdminPermissions = data.ReadAdminPermissions;
                WriteSinglePermissions = data.WriteSinglePermissions;
                WriteMultiPermissions = data.WriteMultiPermissions;
                WriteAdminPermissions = data.WriteAdminPermissions;
                ApplicationPath = data.ApplicationPath;
                ApplicationLoginPath = data.ApplicationLoginPath;
                ApplicationResponsePath = data.ApplicationResponsePath;
                EnforceStrictPaths = data.EnforceStrictPaths;
                Certificate = data.Certificate;
                CertificateFingerprint = data.CertificateFingerprint;
                // The property is not nullable, so a null stored expiry becomes DateTime.MinValue.
                CertificateExpiry = data.CertificateExpiry ?? DateTime.MinValue;
                if (data.LogoFile != null)
                {
                    LogoFile = data.LogoFile;
                }
                CreatedBy = data.CreatedBy;
                // SpecifyKind only relabels the value as UTC without shifting it, so 08:00 stays
                // 08:00 with Kind Utc.
                CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
                EditedBy = data.EditedBy;
                EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
                RecycledBy = data.RecycledBy;
                // Null stays null; otherwise the value is relabelled as UTC like the other dates.
                RecycledOn = data.RecycledOn == null ? (DateTime?)null : DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc);
                Standard = data.SchoolID == 0;
                // Keeps the row so that a later read of ClientSystemData updates it in place
                // instead of creating a new entity.
                clientSystem = data;
            }
        }

        /// <summary>
        /// Query projection of a stored client system, as a caller that is not a system administrator sees it.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<DBData.Primary.Model.ClientSystem, ClientSystem>> Projection => data => new ClientSystem(data, false);

        /// <summary>
        /// A fresh, unsaved system: ID 0, SchoolID 0, every permission mask zero and strict paths
        /// off, with both tokens left at Guid.Empty. Standard is false here, although the data
        /// constructor would set it true for SchoolID 0.
        /// </summary>
        public ClientSystem()
        {
            ID = 0;
            SchoolID = 0;
            Name = "New Client System";
            ReadSinglePermissions = 0;
            ReadMultiPermissions = 0;
            ReadAdminPermissions = 0;
            WriteSinglePermissions = 0;
            WriteMultiPermissions = 0;
            WriteAdminPermissions = 0;
            Standard = false;
            EnforceStrictPaths = false;
        }

        /// <summary>
        /// Copies only the ID from the held entity, so an ID given to that entity after
        /// ClientSystemData was read shows up here. clientSystem must be set first, or this throws
        /// NullReferenceException.
        /// </summary>
        internal void RefreshIds()
        {
            ID = clientSystem.ID;
        }
    }

    [DataContract]
    public class ClientSystemVersion
    {
        [DataMember]
        public int ID { set; get; }

        [DataMember]
        public int ClientSystemID { set; get; }

        [DataMember]
        public string Version { set; get; }

        [DataMember]
        public bool Default { set; get; }

        [DataMember]
        public string ApplicationPath { set; get; }

        [DataMember]
        public string ApplicationLoginPath { set; get; }

        [DataMember]
        public string ApplicationResponsePath { set; get; }

        [DataMember]
        public int CreatedBy { get; internal set; }

        [DataMember]
        public DateTime CreatedOn { get; internal set; }

        [DataMember]
        public int EditedBy { get; internal set; }

        [DataMember]
        public DateTime EditedOn { get; internal set; }

        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }

        public ClientSystemVersion()
        {
            
        }

        /// <summary>
        /// Exposes the data constructor as an expression for use with LINQ Select over stored
        /// version rows.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<DBData.Primary.Model.ClientSystemVersion, ClientSystemVersion>> Projection => data => new ClientSystemVersion(data);

        /// <summary>
        /// A one-way copy with dates relabelled as UTC; a null row leaves every property at its
        /// default.
        /// </summary>
        internal ClientSystemVersion(DBData.Primary.Model.ClientSystemVersion data)
        {
            if(data != null)
            {
                ID = data.ID;
                ClientSystemID = data.ClientSystemID;
                Version = data.Version;
                Default = data.Default;
                ApplicationPath = data.ApplicationPath;
                ApplicationLoginPath = data.ApplicationLoginPath;
                ApplicationResponsePath = data.ApplicationResponsePath;
                CreatedBy = data.CreatedBy;
                CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
                EditedBy = data.EditedBy;
                EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
                RecycledBy = data.RecycledBy;
                RecycledOn = data.RecycledOn == null ? (DateTime?)null : DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc);
            }
        }
    }
}
