/*
 * Adds staffing-file settings to TDS_Subject: the base class is built from the Subject row, and
 * this class adds an ST_Subject row and its faculty links. The mapping constructor copies the
 * row's fields and wraps each ST_SubjectFaculty in a link model. It also keeps the row, so
 * STSubjectData writes edits back onto that same instance and reattaches the inherited
 * SubjectData. LoadModel gives the same mapping as a query expression. ST_SubjectFaculty holds one
 * subject-to-faculty link as two keys.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace SelteRia.Model.Staffing;

[DataContract]
public class ST_Subject : TDS_Subject
{
    private DBData.Primary.Model.ST_Subject? subject;
    /// <summary>
    /// Neither ID nor SubjectID is written back; the subject link comes from SubjectData instead.
    /// ChildCodes and the Faculties list are not written back either.
    /// </summary>
    internal DBData.Primary.Model.ST_Subject STSubjectData
    {
        get
        {
            if (subject is null)
                subject = new();

            subject.Order = Order;
            subject.ST_FileID = FileID;
            subject.Core = Core;
            subject.Instances = Instances;
            subject.AutoInstances = AutoInstances;
            subject.Balance1 = Balance1;
            subject.Balance2 = Balance2;
            subject.CodeGenScheme = CodeGenScheme;
            subject.IsUnscheduled = IsUnscheduled;
            subject.ST_YearLevelID = YearLevelID;
            subject.DoNotStaff = DoNotStaff;


            subject.CreatedOn = CreatedOn;
            subject.CreatedBy = CreatedBy;
            subject.EditedOn = EditedOn;
            subject.EditedBy = EditedBy;
            subject.RecycledOn = RecycledOn;
            subject.RecycledBy = RecycledBy;
            subject.Subject = SubjectData;

            return subject;
        }
    }
    public bool HasSTSubject => subject is not null;
    /// <summary>
    /// Hides the inherited ID, so this is the staffing row's key; SubjectID below likewise hides
    /// the inherited member and holds the linked Subject row's ID.
    /// </summary>
    [DataMember]
    public new int ID { get; protected internal set; }
    [DataMember]
    public int Order { get; set; }
    [DataMember]
    public int FileID { get; protected internal set; }

    [DataMember]
    public new int SubjectID { get; set; }

    [DataMember]
    public bool Core { get; set; }

    [DataMember]
    public int Instances { get; set; }

    [DataMember]
    public int AutoInstances { get; set; }

    [DataMember]
    public int Balance1 { get; set; }

    [DataMember]
    public int Balance2 { get; set; }

    [DataMember]
    public long CodeGenScheme { get; set; }
    [DataMember]
    public bool IsUnscheduled { get; set; }

    [DataMember]
    public long? YearLevelID { get; set; }
    [DataMember]
    public bool DoNotStaff { get; set; }
    /// <summary>
    /// No constructor here sets this, and STSubjectData never stores it.
    /// </summary>
    [DataMember]
    public string? ChildCodes { get; set; }

    [DataMember]
    public List<ST_SubjectFaculty> Faculties { get; protected internal set; }

    /// <summary>
    /// Faculties starts empty rather than null.
    /// </summary>
    public ST_Subject()
    {
        Faculties = new List<ST_SubjectFaculty>();
    }
    public ST_Subject(DBData.Primary.Model.ST_Subject stSubject, DBData.Primary.Model.Subject subject, IEnumerable<DBData.Primary.Model.ST_SubjectFaculty> faculties)
        : base(subject)
    {
        Faculties = new List<ST_SubjectFaculty>();

        ID = stSubject.ID;
        // Read through the stSubject.Subject navigation, not the subject parameter, so that
        // navigation must be loaded even when a subject is passed separately.
        SubjectID = stSubject.Subject.ID;
        Order = stSubject.Order;
        FileID = stSubject.ST_FileID;
        Core = stSubject.Core;
        Instances = stSubject.Instances;
        AutoInstances = stSubject.AutoInstances;
        Balance1 = stSubject.Balance1;
        Balance2 = stSubject.Balance2;
        CodeGenScheme = stSubject.CodeGenScheme;
        IsUnscheduled = stSubject.IsUnscheduled;
        YearLevelID = stSubject.ST_YearLevelID;
        DoNotStaff = stSubject.DoNotStaff;

        CreatedOn = DateTime.SpecifyKind(stSubject.CreatedOn, DateTimeKind.Utc);
        CreatedBy = stSubject.CreatedBy;
        EditedOn = DateTime.SpecifyKind(stSubject.EditedOn, DateTimeKind.Utc);
        EditedBy = stSubject.EditedBy;
        // A null recycle date stays null; the other dates are relabelled as UTC without shifting
        // their value.
        RecycledOn = stSubject.RecycledOn is null ? null : DateTime.SpecifyKind(stSubject.RecycledOn.Value, DateTimeKind.Utc);
        RecycledBy = stSubject.RecycledBy;

        // faculties must not be null, or foreach throws; an empty sequence leaves the list empty.
        foreach (DBData.Primary.Model.ST_SubjectFaculty item in faculties)
            Faculties.Add(new(item));

        this.subject = stSubject;
    }
    /// <summary>
    /// Reads the Subject and ST_SubjectFaculties navigations directly, so both must be loaded.
    /// </summary>
    public ST_Subject(DBData.Primary.Model.ST_Subject stSubject) : this(stSubject, stSubject.Subject, stSubject.ST_SubjectFaculties)
    {
    }

    /// <summary>
    /// Needs the kept row, from the mapping constructor or STSubjectData; it reads the subject key
    /// through the Subject navigation, which must be set.
    /// </summary>
    public void RefreshIDs()
    {
        ID = subject!.ID;
        SubjectID = subject.Subject.ID;
    }

    /// <summary>
    /// Query projection: the staffing row with its subject and faculty links.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<DBData.Primary.Model.ST_Subject, ST_Subject>> LoadModel =>
        a => new ST_Subject(a, a.Subject, a.ST_SubjectFaculties);
}

/// <summary>
/// LinkID is the link row's key and FacultyID is the faculty it points to; the parameterless
/// constructor leaves both at 0.
/// </summary>
[DataContract]
public class ST_SubjectFaculty
{
    [DataMember]
    public int LinkID { get; protected internal set; }
    [DataMember]
    public int FacultyID { get; protected internal set; }
    public ST_SubjectFaculty()
    {
        LinkID = 0;
        FacultyID = 0;
    }
    public ST_SubjectFaculty(DBData.Primary.Model.ST_SubjectFaculty item)
    {
        LinkID = item.ID;
        FacultyID = item.ST_FacultyID;
    }
}
