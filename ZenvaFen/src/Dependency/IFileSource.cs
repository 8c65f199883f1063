/*
 * Contract for managing files: list, get, create by name, batch add, update and delete tagged with
 * a client id, copy under a new name, and set or clear the current file.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenvaFen.Dependency
{
    public interface IFileSource
    {
        Task<IEnumerable<IFile>> List();
        Task<IFile> Get(long fileId);
        /// <summary>
        /// Set is given both the previous and the new file id, along with the optional selected and
        /// current dates.
        /// </summary>
        Task Set(long oldFileId, long fileId, DateTime?selectedDate, DateTime? currentDate);
        Task Clear();
        Task<IFile> New(string name);
        Task<IEnumerable<IFile>> Add(string clientId, IEnumerable<IFile> items);
        Task<IEnumerable<IFile>> Update(string clientId, IEnumerable<IFile> items);
        Task<IFile> Copy(string clientId, long fileId, string newName);
        Task Delete(string clientId, IEnumerable<long> ids);
    }
}
