/*
 * Copies one teacher faculty link row into a serializable form, taking LinkID, FacultyID and the
 * decimal MinimumLoad and MaximumLoad straight from the row's ID, TT_FacultyID and load columns.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Timetabling
{
    [DataContract]
    public class TT_TeacherFaculty
    {
        #region DataMembers

        [DataMember]
        public long LinkID { get; protected internal set; }

        [DataMember]
        public long FacultyID { get; protected internal set; }

        [DataMember]
        public decimal MinimumLoad { get; protected internal set; }

        [DataMember]
        public decimal MaximumLoad { get; protected internal set; }

        #endregion DataMembers

        #region Constructors

        /// <summary>
        /// Sets every member to zero, with both loads as 0M.
        /// </summary>
        public TT_TeacherFaculty()
        {
            LinkID = 0;
            FacultyID = 0;
            MinimumLoad = 0M;
            MaximumLoad = 0M;
        }

        /// <summary>
        /// Keeps no reference to the row, so later changes to the row do not reach this object.
        /// </summary>
        public TT_TeacherFaculty(DBData.Primary.Model.TT_TeacherFaculty item)
        {
            LinkID = item.ID;
            FacultyID = item.TT_FacultyID;
            MinimumLoad = item.MinimumLoad;
            MaximumLoad = item.MaximumLoad;
        }

        #endregion Constructors
    }
}
