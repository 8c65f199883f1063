/*
 * Holds one archived teacher-unavailability row as a serializable contract: the internal
 * constructor copies teacher, period, reason and the Unavailable flag from an
 * Archive_TeacherUnavailable and keeps it, and TeacherUnavailablesData writes those four values
 * back onto that entity or a new one and returns it.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_TeacherUnavailablesArchive
    {
        /// <summary>
        /// Kept so that TeacherUnavailablesData updates the entity it was read from rather than
        /// creating another.
        /// </summary>
        Archive_TeacherUnavailable teacherUnavailables;

        [DataMember]
        public int TeacherID { get; set; }
        [DataMember]
        public string TeacherCode { get; set; }
        [DataMember]
        public int PeriodID { get; set; }
        [DataMember]
        public string Reason { get; set; }
        /// <summary>
        /// Copied both ways unchanged; the row carries this flag as well as the teacher and period
        /// IDs.
        /// </summary>
        [DataMember]
        public bool Unavailable { get; set; }
        public TDS_TeacherUnavailablesArchive() { }

        internal TDS_TeacherUnavailablesArchive(Archive_TeacherUnavailable teacherUnavailables)
        {
            this.TeacherID = teacherUnavailables.TeacherID;
            this.PeriodID = teacherUnavailables.PeriodID;
            this.Reason = teacherUnavailables.Reason;
            this.Unavailable = teacherUnavailables.Unavailable;
            this.teacherUnavailables = teacherUnavailables;
        }

        /// <summary>
        /// Each read overwrites TeacherID, PeriodID, Reason and Unavailable on the entity with the
        /// current property values.
        /// </summary>
        internal Archive_TeacherUnavailable TeacherUnavailablesData
        {
            get
            {
                if (this.teacherUnavailables == null)
                {
                    this.teacherUnavailables = new Archive_TeacherUnavailable();
                }
                this.teacherUnavailables.TeacherID = this.TeacherID;
                this.teacherUnavailables.PeriodID = this.PeriodID;
                this.teacherUnavailables.Reason = this.Reason;
                this.teacherUnavailables.Unavailable = this.Unavailable;
                return this.teacherUnavailables;
            }
        }
    }
}
