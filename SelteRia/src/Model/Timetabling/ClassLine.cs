/*
 * Serializable pair of IDs: LinkID takes a TT_ClassLine record's own ID and LineID takes its
 * TT_LineID, while the parameterless constructor sets both to zero.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

[DataContract]
public class ClassLine
{
    [DataMember]
    public long LinkID { get; protected internal set; }
    [DataMember]
    public long LineID { get; protected internal set; }

    public ClassLine()
    {
        this.LinkID = 0;
        this.LineID = 0;
    }

    public ClassLine(TT_ClassLine item)
    {
        this.LinkID = item.ID;
        this.LineID = item.TT_LineID;
    }
}
