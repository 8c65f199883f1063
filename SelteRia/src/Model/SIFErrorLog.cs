/*
 * Gives a serializable view of one error log entry, built from either an ErrorLog or a
 * LISSErrorLog record. Both internal constructors copy the same four fields and relabel the date
 * as UTC without shifting its clock value. With no public constructor, only code in the same
 * assembly can create one.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

[DataContract]
public class SIFErrorLog
{
    [DataMember]
    public int Id { get; set; }
    [DataMember]
    public string Message { get; set; }
    [DataMember]
    public string StackTrace { get; set; }
    [DataMember]
    public DateTime Date { get; set; }

    internal SIFErrorLog(ErrorLog error)
    {
        Id = error.Id;
        Message = error.Message;
        StackTrace = error.StackTrace;
        Date = DateTime.SpecifyKind(error.Date, DateTimeKind.Utc);
    }
    internal SIFErrorLog(LISSErrorLog error)
    {
        Id = error.Id;
        Message = error.Message;
        StackTrace = error.StackTrace;
        Date = DateTime.SpecifyKind(error.Date, DateTimeKind.Utc);
    }
}
