/*
 * Describes a school visible to a user and adds a display address of city, state and country names
 * to the inherited school data. One constructor fills it from a stored-procedure row and another
 * from a user-school link. TDS_UserSchoolAddress can also turn state and country IDs into names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_UserSchool : TDS_School
    {
        [DataMember]
        public TDS_UserSchoolAddress Address { get; set; }

        public TDS_UserSchool()
        {
        }

        /// <summary>
        /// Only the base school part is filled, and Address stays null.
        /// </summary>
        internal TDS_UserSchool(DBData.Authentication.Model.UserSchoolLink link) : base(link.School)
        {
        }

        public TDS_UserSchool(CORE_GetUserSchoolsResult data, System.Globalization.TextInfo textInfo)
        {
            ID = data.ID;
            Name = data.Name;
            DisplayName = data.DisplayName;
            ExpiryMonth = data.ExpiryMonth;
            Timezone = data.Timezone;

            // Lower-casing first matters because ToTitleCase leaves all-capital words unchanged:
            // "NORTH BAY" becomes "north bay", then "North Bay". A null city becomes an empty
            // string.
            Address = new TDS_UserSchoolAddress()
            {
                City = data.City != null ? textInfo.ToTitleCase(data.City.ToLower()) : "",
                State = data.State,
                Country = data.Country
            };
        }
    }

    [DataContract]
    public class TDS_UserSchoolAddress
    {
        public TDS_UserSchoolAddress()
        {

        }

        public TDS_UserSchoolAddress(Address address, IEnumerable<TDS_Country> countries, Dictionary<int, List<TDS_State>> states)
        {
            System.Globalization.TextInfo textInfo = System.Globalization.CultureInfo.CurrentCulture.TextInfo;
            // address.City must not be null; it is cased with the current culture, using the same
            // lower-then-title step.
            City = textInfo.ToTitleCase(address.City.ToLower());
            // The lookup ignores the dictionary keys and searches every list for the ID; no match
            // gives an empty string. Country below works the same way.
            State = states.SelectMany(a => a.Value).Where(b => b.ID == address.State).Select(a => a.Name).FirstOrDefault() ?? "";
            Country = countries.Where(a => a.ID == address.Country).Select(a => a.Name).FirstOrDefault() ?? "";
        }

        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string Country { get; set; }
    }
}
