/*
 * Adds staffing-file data to TDS_Teacher: an ST_Teacher row, its faculty links with load bounds
 * and its class allocations. The base class is built from the Person and Teacher rows. The mapping
 * constructor copies and keeps the row, and STTeacherData writes Order, FileID and the audit
 * fields back onto it; the faculty and class lists are not written back. LoadModel mirrors the
 * constructor as a query expression. Each TeacherClass built from a row opens its own database
 * context to read its class's Subgrid, so mapping a teacher with n classes runs n extra queries.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace SelteRia.Model.Staffing;

[DataContract]
public class ST_Teacher : TDS_Teacher
{
    private DBData.Primary.Model.ST_Teacher? stTeacher;
    /// <summary>
    /// ID, TeacherID and the list contents are not copied; they stay as they are on the row.
    /// </summary>
    internal DBData.Primary.Model.ST_Teacher STTeacherData
    {
        get
        {
            if (stTeacher is null)
                stTeacher = new();

            stTeacher.Order = Order;
            stTeacher.ST_FileID = FileID;

            stTeacher.CreatedOn = CreatedOn;
            stTeacher.CreatedBy = CreatedBy;
            stTeacher.EditedOn = EditedOn;
            stTeacher.EditedBy = EditedBy;
            stTeacher.RecycledOn = RecycledOn;
            stTeacher.RecycledBy = RecycledBy;
            return stTeacher;
        }
    }
    public bool HasSTTeacher => stTeacher is not null;
    /// <summary>
    /// Hides the inherited ID, so it holds the staffing row's key.
    /// </summary>
    [DataMember]
    public new int ID { get; protected internal set; }
    [DataMember]
    public int Order { get; set; }
    [DataMember]
    public int FileID { get; protected internal set; }
    [DataMember]
    public List<ST_TeacherFaculty> Faculties { get; protected internal set; }
    [DataMember]
    public List<TeacherClass> Classes { get; protected internal set; }
    public ST_Teacher()
    {
        Faculties = new List<ST_TeacherFaculty>();
        Classes = new List<TeacherClass>();
    }
    /// <summary>
    /// Building each Classes entry queries the database (see TeacherClass), so this constructor
    /// does database work for each class.
    /// </summary>
    public ST_Teacher(DBData.Primary.Model.ST_Teacher stTeacher, DBData.Primary.Model.Teacher teacher, DBData.Primary.Model.Person person, IEnumerable<DBData.Primary.Model.ST_TeacherFaculty> faculties, IEnumerable<DBData.Primary.Model.ST_TeacherClass> classes)
        : base(person, teacher, false)
    {
        Faculties = new List<ST_TeacherFaculty>();
        Classes = new List<TeacherClass>();

        ID = stTeacher.ID;
        Order = stTeacher.Order;
        FileID = stTeacher.ST_FileID;

        CreatedOn = DateTime.SpecifyKind(stTeacher.CreatedOn, DateTimeKind.Utc);
        CreatedBy = stTeacher.CreatedBy;
        EditedOn = DateTime.SpecifyKind(stTeacher.EditedOn, DateTimeKind.Utc);
        EditedBy = stTeacher.EditedBy;
        RecycledOn = stTeacher.RecycledOn is null ? null : DateTime.SpecifyKind(stTeacher.RecycledOn.Value, DateTimeKind.Utc);
        RecycledBy = stTeacher.RecycledBy;

        foreach (DBData.Primary.Model.ST_TeacherFaculty item in faculties)
            Faculties.Add(new(item));

        foreach (DBData.Primary.Model.ST_TeacherClass item in classes)
            Classes.Add(new(item));

        this.stTeacher = stTeacher;
    }
    /// <summary>
    /// Reads the Teacher, Teacher.Person, ST_TeacherFaculties and ST_TeacherClasses navigations
    /// directly, so all of them must be loaded.
    /// </summary>
    public ST_Teacher(DBData.Primary.Model.ST_Teacher stTeacher) : this(stTeacher, stTeacher.Teacher, stTeacher.Teacher.Person, stTeacher.ST_TeacherFaculties, stTeacher.ST_TeacherClasses)
    {
    }

    /// <summary>
    /// Needs the kept row; PersonID comes from the inherited person field and TeacherID from the
    /// row's foreign key.
    /// </summary>
    public void RefreshIDs()
    {
        ID = stTeacher!.ID;
        PersonID = person.ID;
        TeacherID = stTeacher.TeacherID;
    }

    /// <summary>
    /// Query projection: the staffing row with its teacher, person, faculty links and classes.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<DBData.Primary.Model.ST_Teacher, ST_Teacher>> LoadModel =>
        a => new ST_Teacher(a, a.Teacher, a.Teacher.Person, a.ST_TeacherFaculties, a.ST_TeacherClasses);
}

/// <summary>
/// One faculty link with its minimum and maximum load, both decimal; the parameterless constructor
/// sets everything to 0.
/// </summary>
[DataContract]
public class ST_TeacherFaculty
{
    [DataMember]
    public int LinkID { get; protected internal set; }
    [DataMember]
    public int FacultyID { get; protected internal set; }
    [DataMember]
    public decimal MinimumLoad { get; protected internal set; }
    [DataMember]
    public decimal MaximumLoad { get; protected internal set; }
    public ST_TeacherFaculty()
    {
        LinkID = 0;
        FacultyID = 0;
        MinimumLoad = 0;
        MaximumLoad = 0;
    }
    public ST_TeacherFaculty(DBData.Primary.Model.ST_TeacherFaculty item)
    {
        LinkID = item.ID;
        FacultyID = item.ST_FacultyID;
        MinimumLoad = item.MinimumLoad;
        MaximumLoad = item.MaximumLoad;
    }
}

/// <summary>
/// One allocation of a teacher to a class, with its load, its optional split and the class's
/// subgrid.
/// </summary>
[DataContract]
public class TeacherClass
{
    [DataMember]
    public int LinkID { get; protected internal set; }
    [DataMember]
    public int ClassID { get; protected internal set; }
    /// <summary>
    /// Null when the allocation is not tied to a split.
    /// </summary>
    [DataMember]
    public int? SplitID { get; protected internal set; }
    [DataMember]
    public int Subgrid { get; protected internal set; }
    [DataMember]
    public decimal Load { get; protected internal set; }
    [DataMember]
    public bool Current { get; protected internal set; }
    [DataMember]
    public bool AutoAllocated { get; protected internal set; }

    /// <summary>
    /// These three have no DataMember attribute, so serialization skips them; TeacherName and
    /// ClassCode are never set here.
    /// </summary>
    public int TeacherID { get; protected internal set; }
    public string? TeacherName { get; protected internal set; }
    public string? ClassCode { get; protected internal set; }
    /// <summary>
    /// A new allocation starts as Current and AutoAllocated, with every other value 0 or null.
    /// </summary>
    public TeacherClass()
    {
        LinkID = 0;
        ClassID = 0;
        SplitID = null;
        Subgrid = 0;
        Load = 0;
        Current = true;
        AutoAllocated = true;
    }
    public TeacherClass(DBData.Primary.Model.ST_TeacherClass item)
    {
        LinkID = item.ID;
        ClassID = item.ST_ClassID;
        SplitID = item.ST_ConstraintSplitID;
        // The link row has no subgrid, so it is read from the class row by ST_ClassID.
        Subgrid = GetClassSubGrid(item.ST_ClassID);
        Load = item.Load;
        // A null flag on the row reads as true, which matches the parameterless defaults.
        Current = item.Current ?? true;
        AutoAllocated = item.AutoAllocated ?? true;
        TeacherID = item.ST_TeacherID;
    }
    /// <summary>
    /// Opens and disposes its own context on each call. If no class has this ID, FirstOrDefault
    /// returns null and the null-forgiving dereference throws.
    /// </summary>
    private int GetClassSubGrid(int stClassId)
    {
        using DBData.Primary.TDSContext db = new(DBData.Primary.TDSContext.ConnectionType.Primary);
        return db.ST_Classes.Where(x => x.ID.Equals(stClassId)).FirstOrDefault()!.Subgrid;
    }
}
