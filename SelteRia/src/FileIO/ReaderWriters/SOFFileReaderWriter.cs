/*
 * Gives typed access to the SOF data set's record kinds through read and write methods that each
 * forward to ReadData or WriteData of DataFileReaderWriter. The adapter and logger from the
 * primary constructor are passed to that base class. The element type alone decides what the base
 * class handles. Reading and writing are not symmetric: some kinds can only be read, and Subgrid
 * can only be written.
 */
using Microsoft.Extensions.Logging;
using SelteRia.Model.IOMapping;
using SelteRia.Model.StudentOptions;

namespace SelteRia.FileIO.ReaderWriters
{
    /// <summary>
    /// Both constructor arguments go straight to the base class and are not used here.
    /// </summary>
    public sealed class SOFFileReaderWriter(IFileAdapter adapter, ILogger logger) : DataFileReaderWriter(adapter, logger)
    {
        #region File Reading

        /// <summary>
        /// ReadSettings returns SO_File records rather than a dedicated settings type, and this
        /// class has no writer for SO_File.
        /// </summary>
        public IEnumerable<SO_File> ReadSettings()
            => ReadData<SO_File>();

        public IEnumerable<StudentGroup> ReadStudentGroup()
             => ReadData<StudentGroup>();

        /// <summary>
        /// Student is named through its Model namespace, so the type argument does not depend on
        /// how the using directives would resolve a bare Student.
        /// </summary>
        public IEnumerable<Model.Student> ReadStudents()
             => ReadData<Model.Student>();

        public IEnumerable<SO_Subject> ReadSubjects()
            => ReadData<SO_Subject>();

        public IEnumerable<ClassStudent> ReadClassStudents()
            => ReadData<ClassStudent>();

        public IEnumerable<CompletedSubject> ReadCompletedSubjects()
            => ReadData<CompletedSubject>();

        public IEnumerable<Preference> ReadPreferences()
             => ReadData<Preference>();

        public IEnumerable<SchoolClass> ReadClasses()
             => ReadData<SchoolClass>();

        /// <summary>
        /// CustomView records can be read but not written through this class.
        /// </summary>
        public IEnumerable<CustomView> ReadViews()
            => ReadData<CustomView>();

        public IEnumerable<Line> ReadLines()
             => ReadData<Line>();

        public IEnumerable<Constraint> ReadConstraints()
             => ReadData<Constraint>();

        public IEnumerable<SubgridConstraint> ReadSubgridConstraints()
             => ReadData<SubgridConstraint>();

        public IEnumerable<LineJoin> ReadLineJoins()
             => ReadData<LineJoin>();

        public IEnumerable<LineRestriction> ReadLineRestrictions()
             => ReadData<LineRestriction>();

        public IEnumerable<ConstraintOption> ReadConstraintOptions()
             => ReadData<ConstraintOption>();

        public IEnumerable<Prerequisite> ReadPrerequisites()
             => ReadData<Prerequisite>();

        public IEnumerable<ClassRestriction> ReadClassRestrictions()
             => ReadData<ClassRestriction>();
        
        public IEnumerable<RemoteOption> ReadRemoteOptions()
            => ReadData<RemoteOption>();

        public IEnumerable<Option> ReadOptions()
             => ReadData<Option>();

        /// <summary>
        /// TimetableInformation is likewise read-only here.
        /// </summary>
        public IEnumerable<TimetableInformation> ReadTimetableInformation()
            => ReadData<TimetableInformation>();

        #endregion

        #region File Writing

        /// <summary>
        /// Each writer forwards the sequence unchanged, and its declared element type selects what
        /// WriteData handles.
        /// </summary>
        public void WriteStudentGroup(IEnumerable<StudentGroup> data)
             => WriteData(data);

        /// <summary>
        /// Uses the same Model-qualified Student type as ReadStudents, so students read there can
        /// be written back here.
        /// </summary>
        public void WriteStudents(IEnumerable<Model.Student> data)
            => WriteData(data);

        public void WriteSubjects(IEnumerable<SO_Subject> data)
            => WriteData(data);

        public void WriteClassStudents(IEnumerable<ClassStudent> data)
            => WriteData(data);

        public void WriteCompletedSubjects(IEnumerable<CompletedSubject> data)
            => WriteData(data);

        public void WritePreferences(IEnumerable<Preference> data)
            => WriteData(data);

        public void WriteClasses(IEnumerable<SchoolClass> data)
            => WriteData(data);

        public void WriteLines(IEnumerable<Line> data)
            => WriteData(data);

        /// <summary>
        /// Subgrid has a writer but no reader, though the related SubgridConstraint records can be
        /// both read and written.
        /// </summary>
        public void WriteSubgrids(IEnumerable<Subgrid> data)
            => WriteData(data);

        public void WriteConstraints(IEnumerable<Constraint> data)
            => WriteData(data);

        public void WriteSubgridConstraints(IEnumerable<SubgridConstraint> data)
            => WriteData(data);

        public void WriteLineJoins(IEnumerable<LineJoin> data)
            => WriteData(data);

        public void WriteLineRestrictions(IEnumerable<LineRestriction> data)
            => WriteData(data);

        public void WriteConstraintOptions(IEnumerable<ConstraintOption> data)
            => WriteData(data);

        public void WritePrerequisites(IEnumerable<Prerequisite> data)
            => WriteData(data);

        public void WriteClassRestrictions(IEnumerable<ClassRestriction> data)
            => WriteData(data);

        public void WriteRemoteOptions(IEnumerable<RemoteOption> data)
            => WriteData(data);

        /// <summary>
        /// Options are written with the same element type that ReadOptions returns.
        /// </summary>
        public void WriteOptions(IEnumerable<Option> data)
            => WriteData(data);

        #endregion
    }
}
