/*
 * Serializable view of a stored school resource, where the binary content travels as a Base64
 * string. The entity constructor encodes the bytes and keeps the entity. SchoolResourceData reuses
 * that entity or creates one, decodes the string back to bytes and copies the other properties,
 * leaving Id untouched. RefreshIds reads Id back from the kept entity.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_SchoolResource
    {
        #region Data Model
        private SchoolResource schoolResource;
        internal SchoolResource SchoolResourceData
        {
            get
            {
                if (schoolResource == null)
                {
                    schoolResource = new();
                }

                schoolResource.SchoolId = SchoolID;
                // A null string stays null; any other string is decoded, and one that is not valid
                // Base64 throws FormatException.
                schoolResource.ResourceData = ResourceData != null
                                              ? Convert.FromBase64String(ResourceData)
                                              : null;                
                schoolResource.Name = Name;
                schoolResource.Filename = Filename;
                schoolResource.Size = Size;
                schoolResource.CreatedBy = CreatedBy;
                schoolResource.CreatedOn = CreatedOn;
                schoolResource.EditedBy = EditedBy;
                schoolResource.EditedOn = EditedOn;
                schoolResource.RecycledBy = RecycledBy;
                schoolResource.RecycledOn = RecycledOn;
                return schoolResource;
            }
        }
        #endregion

        #region Properties
        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int SchoolID { get; set; }

        [DataMember]
        public string ResourceData { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Filename { get; set; }

        /// <summary>
        /// Set independently of ResourceData; nothing here works it out from the bytes.
        /// </summary>
        [DataMember]
        public int Size { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public int EditedBy { get; set; }

        [DataMember]
        public DateTime EditedOn { get; set; }
        
        [DataMember]
        public int? RecycledBy { get; internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; internal set; }
        #endregion

        #region Constructors
        public TDS_SchoolResource()
        {

        }

        internal TDS_SchoolResource(SchoolResource schoolResource)
        {
            ID = schoolResource.Id;
            SchoolID = schoolResource.SchoolId;
            // Encoding turns the bytes into text for serialization; for example, the bytes 1, 2, 3
            // become "AQID".
            ResourceData = schoolResource.ResourceData == null
               ? null
               : Convert.ToBase64String(schoolResource.ResourceData);
            Name = schoolResource.Name;
            Filename = schoolResource.Filename;
            Size = schoolResource.Size;
            CreatedBy = schoolResource.CreatedBy;
            CreatedOn = DateTime.SpecifyKind(schoolResource.CreatedOn, DateTimeKind.Utc);
            EditedBy = schoolResource.EditedBy;
            EditedOn = DateTime.SpecifyKind(schoolResource.EditedOn, DateTimeKind.Utc);
            RecycledBy = schoolResource.RecycledBy;
            RecycledOn = schoolResource.RecycledOn != null
                             ? DateTime.SpecifyKind((DateTime) schoolResource.RecycledOn, DateTimeKind.Utc)
                             : null;

            this.schoolResource = schoolResource;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Throws NullReferenceException while schoolResource is null, before the entity
        /// constructor has run or SchoolResourceData has been read.
        /// </summary>
        internal void RefreshIds()
        {
            ID = schoolResource.Id;
        }
        #endregion
    }
}
