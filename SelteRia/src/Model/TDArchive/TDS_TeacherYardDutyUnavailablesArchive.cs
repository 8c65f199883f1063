/*
 * Holds one archived row marking a teacher against a yard-duty session as a serializable contract:
 * the internal constructor copies teacher, session and the Unavailable flag from an
 * Archive_TeacherYardDutyUnavailable and keeps it, and TeacherYardDutyUnavailablesData writes
 * those three values back onto that entity or a new one.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_TeacherYardDutyUnavailablesArchive
    {
        /// <summary>
        /// The same instance is returned by every TeacherYardDutyUnavailablesData read, unless it
        /// was null and a new one was created.
        /// </summary>
        Archive_TeacherYardDutyUnavailable teacherYardDutyUnavailables;

        [DataMember]
        public int TeacherID { get; set; }
        [DataMember]
        public string TeacherCode { get; set; }
        /// <summary>
        /// Identifies the session the flag applies to and is copied both ways unchanged.
        /// </summary>
        [DataMember]
        public int YardDutySessionID { get; set; }
        [DataMember]
        public bool Unavailable { get; set; }
        public TDS_TeacherYardDutyUnavailablesArchive() { }
        internal TDS_TeacherYardDutyUnavailablesArchive(Archive_TeacherYardDutyUnavailable teacherYardDutyUnavailables)
        {
            this.TeacherID = teacherYardDutyUnavailables.TeacherID;
            this.YardDutySessionID = teacherYardDutyUnavailables.YardDutySessionID;
            this.Unavailable = teacherYardDutyUnavailables.Unavailable;
            this.teacherYardDutyUnavailables = teacherYardDutyUnavailables;
        }
        /// <summary>
        /// Only TeacherID, YardDutySessionID and Unavailable reach the entity; each read overwrites
        /// them.
        /// </summary>
        internal Archive_TeacherYardDutyUnavailable TeacherYardDutyUnavailablesData
        {
            get
            {
                if (this.teacherYardDutyUnavailables == null)
                {
                    this.teacherYardDutyUnavailables = new Archive_TeacherYardDutyUnavailable();
                }
                this.teacherYardDutyUnavailables.TeacherID = this.TeacherID;
                this.teacherYardDutyUnavailables.YardDutySessionID = this.YardDutySessionID;

                this.teacherYardDutyUnavailables.Unavailable = this.Unavailable;
                return this.teacherYardDutyUnavailables;
            }
        }
    }
}
