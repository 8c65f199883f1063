/*
 * Gives each record type a named write method that forwards its sequence to the inherited
 * WriteData, with the declared element type fixing the type argument.
 */
using System.Collections.Generic;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.FileIO.Writers
{
    public sealed class SOFFileWriter : DataFileWriter
    {
        /// <summary>
        /// Takes only an adapter and passes it to the base constructor.
        /// </summary>
        public SOFFileWriter(IFileAdapter adapter) : base(adapter)
        {}
        /// <summary>
        /// NORLAVEX_Student and TDS_Subject are also written by TDFFileWriter; each writer keeps its own
        /// cache, so the same types can go to different files without clashing.
        /// </summary>
        public void WriteStudents(IEnumerable<NORLAVEX_Student> data) => WriteData(data);
        public void WriteSubjects(IEnumerable<TDS_Subject> data) => WriteData(data);
        public void WriteClassStudents(IEnumerable<ClassStudent> data) => WriteData(data);
        public void WriteCompletedSubjects(IEnumerable<CompletedSubject> data) => WriteData(data);
        public void WritePreferences(IEnumerable<Preference> data) => WriteData(data);
        public void WriteRestrictions(IEnumerable<RestrictedSubject> data) => WriteData(data);
        public void WriteClasses(IEnumerable<SchoolClass> data) => WriteData(data);
        public void WriteLines(IEnumerable<Line> data) => WriteData(data);
        public void WriteSubgrids(IEnumerable<Subgrid> data) => WriteData(data);
        /// <summary>
        /// Constraint, ConstraintEquals, ConstraintLess and ConstraintMore are separate element
        /// types, so each of these four methods calls WriteData with a different type argument.
        /// </summary>
        public void WriteConstraints(IEnumerable<Constraint> data) => WriteData(data);
        public void WriteConstraintEquals(IEnumerable<ConstraintEquals> data) => WriteData(data);
        public void WriteConstraintLess(IEnumerable<ConstraintLess> data) => WriteData(data);
        public void WriteConstraintMore(IEnumerable<ConstraintMore> data) => WriteData(data);

    }
}
