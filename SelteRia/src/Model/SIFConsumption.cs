/*
 * Carries a SIF consumption setup between its stored record and a serializable form. That setup
 * covers the provider URL, application key and shared secret, the user, environment and session
 * tokens, the sync settings and an Active flag. The constructor copies each field from a record
 * and relabels LastSync as UTC. SIFConsumptionData copies every field back into a record. The
 * constructor does not keep the record it was given, so the first read of SIFConsumptionData
 * creates a new record and later reads reuse and overwrite it.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

[DataContract]
public class SIFConsumption
{
    /// <summary>
    /// Members have explicit values 0 to 10 on an int base; ObjectTypes is held as a plain int.
    /// </summary>
    public enum SyncObjectTypes : int
    {
        SchoolInfo = 0,
        StudentSchoolEnrollment = 1,
        StudentPersonal = 2,
        StaffAssignment = 3,
        StaffPersonal = 4,
        RoomInfo = 5,
        TimeTableSubject = 6,
        TeachingGroup = 7,
        TimeTable = 8,
        TimeTableCell = 9,
        ScheduledActivity = 10
    }

    [DataMember]
    public int ID { get; set; }
    [DataMember]
    public int? SchoolID { get; set; }
    [DataMember]
    public int? CampusID { get; set; }
    [DataMember]
    public int? TermDatesID { get; set; }
    [DataMember]
    public string ProviderURL { get; set; }
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public string ApplicationKey { get; set; }
    [DataMember]
    public string SharedSecret { get; set; }
    [DataMember]
    public string UserToken { get; set; }
    [DataMember]
    public string EnvironmentToken { get; set; }
    [DataMember]
    public string SessionToken { get; set; }
    [DataMember]
    public int ObjectTypes { get; set; }
    [DataMember]
    public bool ImmediateSync { get; set; }
    [DataMember]
    public bool UseAdvisory { get; set; }
    [DataMember]
    public string AuthMode { get; set; }
    [DataMember]
    public DateTime? LastSync { get; set; }
    [DataMember]
    public TimeSpan? SyncAtTime { get; set; }
    [DataMember]
    public int? TT_FileID { get; set; }
    [DataMember]
    public bool Active { get; set; }

    public SIFConsumption() { }

    public SIFConsumption(DBData.Primary.Model.SIFConsumption consumption)
    {
        ID = consumption.ID;
        SchoolID = consumption.SchoolID;
        CampusID = consumption.CampusID;
        TermDatesID = consumption.TermDatesID;
        ProviderURL = consumption.ProviderURL;
        Name = consumption.Name;
        ApplicationKey = consumption.ApplicationKey;
        SharedSecret = consumption.SharedSecret;
        UserToken = consumption.UserToken;
        EnvironmentToken = consumption.EnvironmentToken;
        SessionToken = consumption.SessionToken;
        ObjectTypes = consumption.ObjectTypes;
        ImmediateSync = consumption.ImmediateSync;
        UseAdvisory = consumption.UseAdvisory;
        AuthMode = consumption.AuthMode;
        // SpecifyKind changes only the Kind and not the clock value. A stored 09:00 with Kind
        // Unspecified stays 09:00, now marked UTC, and a null LastSync stays null.
        LastSync = consumption.LastSync.HasValue
            ? DateTime.SpecifyKind(consumption.LastSync.Value, DateTimeKind.Utc)
            : null;
        SyncAtTime = consumption.SyncAtTime;
        TT_FileID = consumption.TT_FileID;
        Active = consumption.Active;
    }

    /// <summary>
    /// Never set by a constructor, so a SIFConsumption built from a record still gets a fresh
    /// record here on first access.
    /// </summary>
    private DBData.Primary.Model.SIFConsumption? _consumption;
    internal DBData.Primary.Model.SIFConsumption SIFConsumptionData =>
        (_consumption ??= new DBData.Primary.Model.SIFConsumption())
        .With(x =>
        {
            x.ID = ID;
            x.SchoolID = SchoolID;
            x.CampusID = CampusID;
            x.TermDatesID = TermDatesID;
            x.ProviderURL = ProviderURL;
            x.Name = Name;
            x.ApplicationKey = ApplicationKey;
            x.SharedSecret = SharedSecret;
            x.UserToken = UserToken;
            x.EnvironmentToken = EnvironmentToken;
            x.SessionToken = SessionToken;
            x.ObjectTypes = ObjectTypes;
            x.ImmediateSync = ImmediateSync;
            x.UseAdvisory = UseAdvisory;
            x.AuthMode = AuthMode;
            // LastSync goes back with Kind Utc; the clock value is the one read in.
            x.LastSync = LastSync;
            x.SyncAtTime = SyncAtTime;
            x.TT_FileID = TT_FileID;
            x.Active = Active;
        });
}
