using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{

    /// <summary>
    /// A Phone Number in the database.
    /// </summary>
    [DataContract]
    public class NORLAVEX_Number
    {
        /// <summary>
        /// Serialises as the member name, for example "Mobile", instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum NumberType
        {
            /// <summary>
            /// These numbers are what gets stored in the Type column, so changing them reinterprets
            /// existing rows.
            /// </summary>
            Phone = 1,
            Home = 2,
            Mobile = 3,
            Business = 4,
            Other = 5,
        }

        #region Private Fields

        private DBData.Primary.Model.Number number;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Generates a DB object out of the API version.
        /// </summary>
        internal DBData.Primary.Model.Number NumberData
        {
            get
            {
                if (number == null)
                {
                    number = new DBData.Primary.Model.Number();
                }

                number.ID = ID;
                number.PhoneNumber = PhoneNumber;
                // Stored as the enum's underlying int. An undefined value, such as 0 on a default
                // instance, is stored as it is.
                number.Type = (int)Type;
                number.CreatedOn = CreatedOn;
                number.CreatedBy = CreatedBy;
                number.EditedOn = EditedOn;
                number.EditedBy = EditedBy;
                number.RecycledBy = RecycledBy;
                number.RecycledOn = RecycledOn;

                return number;
            }
        }

        /// <summary>
        /// True only when a database row is attached, through the constructor or an earlier read of
        /// NumberData.
        /// </summary>
        public bool HasNumber
        {
            get
            {
                return number != null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The unique numeric code for this number.
        /// </summary>
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// A complete phone number.
        /// </summary>
        [DataMember]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Describes what kind of phone number this is.
        /// </summary>
        [DataMember]
        public NumberType Type { get; set; }

        /// <summary>
        /// Date and time the record was created.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Id of the user who created the record.
        /// </summary>
        [DataMember]
        public int CreatedBy { get; set; }

        /// <summary>
        /// The date of the last edit to this record.
        /// </summary>
        [DataMember]
        public DateTime EditedOn { get; set; }

        /// <summary>
        /// The id of the user who made the last edit to this record.
        /// </summary>
        [DataMember]
        public int EditedBy { get; set; }

        /// <summary>
        /// The id of the user who deleted the record.
        /// </summary>
        [DataMember]
        public int? RecycledBy { get; set; }

        /// <summary>
        /// The date the record was "deleted".
        /// </summary>
        [DataMember]
        public DateTime? RecycledOn { get; set; }

        #endregion

        #region Constructor

        public NORLAVEX_Number() { }

        /// <summary>
        /// Instantiates this facade.
        /// </summary>
        /// <param name="phoneNumber">Number DB object record.</param>
        internal NORLAVEX_Number(DBData.Primary.Model.Number phoneNumber)
        {
            // A null record leaves every field at its default, and HasNumber stays false.
            if (phoneNumber != null)
            {
                ID = phoneNumber.ID;
                PhoneNumber = phoneNumber.PhoneNumber;
                // Any stored int casts without a check, so an undefined type value passes through
                // as a number the enum does not name.
                Type = (NumberType)phoneNumber.Type;
                CreatedOn = DateTime.SpecifyKind(phoneNumber.CreatedOn, DateTimeKind.Utc);
                CreatedBy = phoneNumber.CreatedBy;
                EditedOn = DateTime.SpecifyKind(phoneNumber.EditedOn, DateTimeKind.Utc);
                EditedBy = phoneNumber.EditedBy;
                RecycledBy = phoneNumber.RecycledBy;
                RecycledOn = phoneNumber.RecycledOn.HasValue
                    ? DateTime.SpecifyKind(phoneNumber.RecycledOn.Value, DateTimeKind.Utc)
                    : null;
                number = phoneNumber;
            }
        }

        #endregion

        /// <summary>
        /// Throws if no row is attached; check HasNumber first.
        /// </summary>
        internal virtual void RefreshIds()
        {
            ID = number.ID;
        }
    }
}
