/*
 * Serializable lock record that mirrors a file-lock database row: one nullable ID per kind of
 * locked item, a generic type and ID pair, and the session, user and client system holding the
 * lock. It converts in both directions, keeping the entity it came from or created so that later
 * writes go to that same object.
 */
using System;
using System.Runtime.Serialization;

using SelteRia.Logging;

namespace SelteRia.Model
{
    [DataContract]
    public class FileLock
    {
        private DBData.Primary.Model.FileLock fileLock;
        /// <summary>
        /// Each read copies all current property values onto the cached entity, creating a new one
        /// the first time, so edits to this model reach the entity only through this getter.
        /// </summary>
        internal DBData.Primary.Model.FileLock FileLockData
        {
            get
            {
                if (fileLock == null)
                {
                    fileLock = new DBData.Primary.Model.FileLock();
                }
                fileLock.ID = ID;
                fileLock.SOID = SOID;
                fileLock.TDFID = TDFID;
                fileLock.DOFID = DOFID;
                fileLock.STID = STID;
                fileLock.TTID = TTID;
                fileLock.WPID = WPID;
                // Undefined is stored as a null type.
                fileLock.GenericType = GenericType == Log.DataType.Undefined ? null : (int?)GenericType;
                fileLock.GenericID = GenericID;
                fileLock.Date = Date;
                fileLock.Lock_Session = Lock_Session;
                fileLock.Lock_User = Lock_User;
                fileLock.Lock_ClientSystem = Lock_ClientSystem;
                return fileLock;
            }
        }
        internal bool HasAddress => fileLock != null;

        [DataMember]
        public int ID { get; protected internal set; }
        [DataMember]
        public int? SOID { get; set; }
        [DataMember]
        public int? TDFID { get; set; }
        [DataMember]
        public int? DOFID { get; set; }
        [DataMember]
        public int? STID { get; set; }
        [DataMember]
        public int? TTID { get; set; }
        [DataMember]
        public int? WPID { get; set; }
        [DataMember]
        public Log.DataType GenericType { get; set; }
        [DataMember]
        public long? GenericID { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public Guid Lock_Session { get; set; }
        [DataMember]
        public int Lock_User { get; set; }
        [DataMember]
        public int Lock_ClientSystem { get; set; }

        public FileLock() { }

        internal FileLock(DBData.Primary.Model.FileLock fileLock)
        {
            ID = fileLock.ID;
            SOID = fileLock.SOID;
            TDFID = fileLock.TDFID;
            DOFID = fileLock.DOFID;
            STID = fileLock.STID;
            TTID = fileLock.TTID;
            WPID = fileLock.WPID;
            // A null stored type is read as the enum value cast from 999.
            GenericType = (Log.DataType)(fileLock.GenericType.HasValue ? fileLock.GenericType.Value : 999);
            GenericID = fileLock.GenericID;
            Date = fileLock.Date;
            Lock_Session = fileLock.Lock_Session;
            Lock_User = fileLock.Lock_User;
            Lock_ClientSystem = fileLock.Lock_ClientSystem;
            this.fileLock = fileLock;
        }

        /// <summary>
        /// Needs the entity from the constructor or from a FileLockData read; copies that entity's
        /// current ID back onto this model.
        /// </summary>
        internal virtual void RefreshIds()
        {
            ID = fileLock.ID;
        }
    }
}
