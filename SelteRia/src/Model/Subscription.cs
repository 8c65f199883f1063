/*
 * Serializable subscription that mirrors a stored record. SchoolID and UserID lack DataMember, so
 * DataContract serialization skips them, but Data still writes them back. Data never copies ID
 * into the record. After the record is saved, RefreshIds reads the ID back. A null record passed
 * to the constructor leaves every field at its default and no record kept, so RefreshIds then does
 * nothing until Data has been read.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

[DataContract]
public class Subscription
{
    private DBData.Primary.Model.Subscription _subscription;
    internal DBData.Primary.Model.Subscription Data =>
        (_subscription ??= new DBData.Primary.Model.Subscription())
        .With(x =>
        {
            x.SchoolID = SchoolID;
            x.UserID = UserID;
            x.DataType = DataType;
            x.LastRequest = LastRequest;
            x.LogID = LogID;
        });

    [DataMember]
    public int ID { get; set; }
    public int SchoolID { get; set; }
    public int UserID { get; set; }
    [DataMember]
    public int DataType { get; set; }
    [DataMember]
    public DateTime LastRequest { get; set; }
    [DataMember]
    public long LogID { get; set; }

    public Subscription() { }

    public Subscription(DBData.Primary.Model.Subscription data)
    {
        if (data != null)
        {
            ID = data.Id;
            SchoolID = data.SchoolID;
            UserID = data.UserID;
            DataType = data.DataType;
            LastRequest = data.LastRequest;
            LogID = data.LogID;

            _subscription = data;
        }
    }

    public void RefreshIds()
    {
        if (_subscription != null)
        {
            ID = _subscription.Id;
        }
    }
}
