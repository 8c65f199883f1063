using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using detailData = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    /// <summary>
    /// API model of a timetable structure, mapped to and from the database record.
    /// </summary>
    [DataContract]
    public class TimetableStructure
    {
        private detailData.TimetableStructure _timetableStructure;
        [JsonIgnore]
        internal detailData.TimetableStructure Data
        {
            // Reuses one cached record and copies the current values onto it on every read, so
            // changes made on the model reach the same tracked entity.
            get
            {
                if (_timetableStructure == null)
                {
                    _timetableStructure = new();
                }
                _timetableStructure.Code = Code;
                _timetableStructure.Year = Year;
                _timetableStructure.StartDate = StartDate;
                _timetableStructure.EndDate = EndDate;
                return _timetableStructure;
            }
        }

        /// <summary>
        /// The unique-in-scope code for the current timetable structure record.
        /// </summary>
        [DataMember]
        public string Code { get; set; }
        /// <summary>
        /// The year to which the timetable structure applies.
        /// </summary>
        [DataMember]
        public int Year { get; set; }
        /// <summary>
        /// The start date of the timetable structure.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }
        /// <summary>
        /// The end date of the timetable structure.
        /// </summary>
        [DataMember]
        public DateTime EndDate { get; set; }


        /// <summary>
        /// A null record leaves every field at its default, and the Data property then creates a
        /// new record.
        /// </summary>
        internal TimetableStructure(detailData.TimetableStructure data)
        {
            if (data != null)
            {
                _timetableStructure = data;
                Code = data.Code;
                Year = data.Year;
                StartDate = data.StartDate;
                EndDate = data.EndDate;
            }
        }
    }
}
