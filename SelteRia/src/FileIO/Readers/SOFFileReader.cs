using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.FileIO.Readers
{
    /// <summary>
    /// Reader for subject-selection files. Each Read method returns one record type from the
    /// per-type cache, and CacheData invokes all of them by their "Read" prefix. Types shared with
    /// other readers, such as NORLAVEX_Student or SchoolClass, are cached per reader instance, not
    /// shared across instances.
    /// </summary>
    public sealed class SOFFileReader : DataFileReader
    {
        public SOFFileReader(IFileAdapter adapter) : base(adapter)
        {
        }

        #region Methods

        public IEnumerable<NORLAVEX_Student> ReadStudents()
        {
            return ReadData<NORLAVEX_Student>();
        }

        public IEnumerable<TDS_Subject> ReadSubjects()
        {
            return ReadData<TDS_Subject>();
        }

        public IEnumerable<ClassStudent> ReadClassStudents()
        {
            return ReadData<ClassStudent>();
        }

        public IEnumerable<CompletedSubject> ReadCompletedSubjects()
        {
            return ReadData<CompletedSubject>();
        }

        public IEnumerable<Preference> ReadPreferences()
        {
            return ReadData<Preference>();
        }

        public IEnumerable<RestrictedSubject> ReadRestrictions()
        {
            return ReadData<RestrictedSubject>();
        }

        public IEnumerable<SchoolClass> ReadClasses()
        {
            return ReadData<SchoolClass>();
        }

        public IEnumerable<Line> ReadLines()
        {
            return ReadData<Line>();
        }

        public IEnumerable<Subgrid> ReadSubgrids()
        {
            return ReadData<Subgrid>();
        }

        public IEnumerable<Constraint> ReadConstraints()
        {
            return ReadData<Constraint>();
        }

        public IEnumerable<ConstraintEquals> ReadConstraintEquals()
        {
            return ReadData<ConstraintEquals>();
        }

        public IEnumerable<ConstraintLess> ReadConstraintLess()
        {
            return ReadData<ConstraintLess>();
        }

        public IEnumerable<ConstraintMore> ReadConstraintMore()
        {
            return ReadData<ConstraintMore>();
        }

        public IEnumerable<Option> ReadOptions()
        {
            return ReadData<Option>();
        }

        public IEnumerable<TimetableInformation> ReadTimetableInformation()
        {
            return ReadData<TimetableInformation>();
        }

        #endregion
    }
}
