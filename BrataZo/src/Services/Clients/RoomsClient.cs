// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Rooms are added, updated and listed as collections; archive and delete take a sequence of
    /// ids.
    /// </summary>
    public class RoomsClient : ServiceClientBase
    {
        public RoomsClient() : base("Rooms") { }

        public Task<ICollection<Room>> Rooms_AddAsync(IEnumerable<Room> rooms) => Call<ICollection<Room>>(new { rooms });
        /// <summary>
        /// The member sent is named subjectIds, copied from the parameter; renaming it changes the
        /// payload.
        /// </summary>
        public Task Rooms_ArchiveAsync(IEnumerable<int> subjectIds) => Call(new { subjectIds });
        /// <summary>
        /// No argument is sent; returns rooms as a collection.
        /// </summary>
        public Task<ICollection<Room>> Rooms_ArchivesAsync() => Call<ICollection<Room>>(null);
        public Task<int> Rooms_CountAsync() => Call<int>(null);
        public Task Rooms_DeleteAsync(IEnumerable<int> subjectIds) => Call(new { subjectIds });
        /// <summary>
        /// tdfId is sent alone and a TDS_ImportLog comes back.
        /// </summary>
        public Task<TDS_ImportLog> Rooms_ImportFromTDFAsync(int tdfId) => Call<TDS_ImportLog>(new { tdfId });
        public Task<ICollection<Room>> Rooms_ListAsync() => Call<ICollection<Room>>(null);
        /// <summary>
        /// Sends userId and code together and reads back a bool.
        /// </summary>
        public Task<bool> Rooms_RoomCodeInUseAsync(int userId, string code) => Call<bool>(new { userId, code });
        public Task<ICollection<Room>> Rooms_UpdateAsync(IEnumerable<Room> rooms) => Call<ICollection<Room>>(new { rooms });
    }
}
