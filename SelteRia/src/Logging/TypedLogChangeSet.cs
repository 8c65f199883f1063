/*
 * Carries the identifying details of one changed record for the LogChangeSet base: ID, name, code,
 * a typed parent, optional file type and file ID, and school. Properties have private setters, so
 * only the constructors fill them. The chained constructors differ only in which values they pass
 * on.
 */
using System.Threading.Tasks;
using static SelteRia.Business.ImportExport;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Logging
{
    public class TypedLogChangeSet<T> : LogChangeSet
    {
        public FileType? FileType { get; private set; }
        public int? FileId { get; private set; }
        public long ID { get; private set; }
        public string Name { get; private set; }
        public string Code { get; private set; }
        public T Parent { get; private set; }
        public int? SchoolId { get; private set; }

        /// <summary>
        /// Leaves every property at its default: null for references and nullables, zero for ID,
        /// default(T) for Parent.
        /// </summary>
        public TypedLogChangeSet() {}
        
        public TypedLogChangeSet(long id, string name, string code, T parent, FileType? fileType = null, int? fileId = null, int? currentSchoolId = null) {
            ID = id;
            Name = name;
            Code = code;
            Parent = parent;
            FileType = fileType;
            FileId = fileId;
            SchoolId = currentSchoolId;
        }
        
        /// <summary>
        /// The forms callers name: a record with no code, its parent passed as data, and a record
        /// whose school is named changeSetSchoolId.
        /// </summary>
        public TypedLogChangeSet(long id, string name, T data) : this(id, name, null, data) { }

        /// <summary>
        /// Leaves FileType and FileId null and stores changeSetSchoolId as SchoolId.
        /// </summary>
        public TypedLogChangeSet(long id, string name, string code, T parent, int? changeSetSchoolId) : this(id, name, code, parent, null, null, changeSetSchoolId) { }

        /// <summary>
        /// Overridden with an empty body, so it returns a completed task without touching log or
        /// db.
        /// </summary>
        public override async Task LogParent(SystemLog log, TDSContext db){}
    }
}
