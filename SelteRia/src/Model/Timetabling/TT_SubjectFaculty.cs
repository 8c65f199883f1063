/*
 * Copies one faculty link row into a serializable pair: LinkID takes the row's ID and FacultyID
 * its TT_FacultyID, while the parameterless constructor leaves both at zero; no reference to the
 * row is kept.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Timetabling
{
    [DataContract]
    public class TT_SubjectFaculty
    {
        #region DataMembers

        [DataMember]
        public long LinkID { get; protected internal set; }

        [DataMember]
        public long FacultyID { get; protected internal set; }

        #endregion DataMembers

        #region Constructors

        public TT_SubjectFaculty()
        {
            LinkID = 0;
            FacultyID = 0;
        }

        public TT_SubjectFaculty(DBData.Primary.Model.TT_SubjectFaculty item)
        {
            LinkID = item.ID;
            FacultyID = item.TT_FacultyID;
        }

        #endregion Constructors
    }
}
