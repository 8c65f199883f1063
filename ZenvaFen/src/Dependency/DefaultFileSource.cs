/*
 * IFileSource whose List and Get both produce the same single file entry, Id 1 named "Injection
 * Config Error", built anew on each call.
 */
using System.Collections.Generic;

namespace ZenvaFen.Dependency
{
    public class DefaultFileSource : IFileSource
    {
        #region List
        public async Task<IEnumerable<IFile>> List()
        {
            // A one-element array; CreatedOn takes the local time of each call, so two calls give
            // different timestamps.
            return new IFile[]
            {
                new DefaultIFileItem(){Id = 1, Name = "Injection Config Error", CreatedOn = DateTime.Now},
            };
        }
        #endregion

        #region Get
        public async Task<IFile> Get(long fileId)
        {
            // fileId is not consulted: any id, including 0 or a negative, yields the same Id 1
            // entry that List returns.
            return new DefaultIFileItem(){Id = 1, Name = "Injection Config Error", CreatedOn = DateTime.Now};
        }
        #endregion

        #region New
        public Task<IFile> New(string name)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Add
        public Task<IEnumerable<IFile>> Add(string clientId, IEnumerable<IFile> items)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Update
        public Task<IEnumerable<IFile>> Update(string clientId, IEnumerable<IFile> items)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Copy
        public Task<IFile> Copy(string clientId, long fileId, string newName)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Delete
        public Task Delete(string clientId, IEnumerable<long> ids)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Set
        public Task Set(long oldFileId, long fileId, DateTime? selectedDate, DateTime? currentDate)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Clear
        public Task Clear()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
