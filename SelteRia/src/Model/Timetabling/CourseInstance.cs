/*
 * Serializable pair of IDs: LinkID takes a TT_CourseInstance record's own ID and PeriodID takes
 * its TT_PeriodID, while the parameterless constructor sets both to zero.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class CourseInstance
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    [DataMember]
    public long PeriodID { get; protected internal set; }

    public CourseInstance()
    {
        this.LinkID = 0;
        this.PeriodID = 0;
    }

    public CourseInstance(TT_CourseInstance item)
    {
        this.LinkID = item.ID;
        this.PeriodID = item.TT_PeriodID;
    }
}
