/*
 * Brings the archive room rows stored for one archive id into line with a set of imported rooms,
 * and returns a map from each room's guid to its row id. The method first removes duplicate
 * imports. It then matches the imports to stored rows by room key, updates the matches, inserts
 * the rest and deletes stored rows left unmatched. It saves all of this before reading the ids
 * back.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using Room = SelteRia.Model.IOMapping.Room;

#nullable enable
namespace SelteRia.DataManagers;

public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
  where T : DataFile
  where U : DataFileReaderWriter
{
  protected async Task<Dictionary<Guid, int>> ProcessImportRoomsArchive(
    IEnumerable<Room> importArchiveRooms,
    int tdArchiveId)
  {
    // Keeps one room per guid: the last duplicate wins, but its place in the list is where the
    // guid first appeared, and that place later sets Order.
    List<Room> roomList = importArchiveRooms.GroupBy(a => a.MyGuid).Select<IGrouping<Guid, Room>, Room>(b => b.Last<Room>()).ToList<Room>();
    Dictionary<Guid, int> result = new Dictionary<Guid, int>();
    using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
    {
      db.Database.SetCommandTimeout(new int?(300));
      List<Archive_Room> list = db.Archive_Rooms.Where<Archive_Room>(p => p.Archive_TDID.Equals(tdArchiveId)).ToList<Archive_Room>();
      // Left joins the imports to the stored rows, keeping one stored row per RoomKey. Order is
      // the 1-based position in roomList, so the third distinct room gets 3. The query is
      // deferred, so each later use runs it again.
      var diffQuery = from p in roomList
                      join q in list.GroupBy(r => r.RoomKey).Select(r => r.First()) on new Guid?(p.MyGuid) equals q.RoomKey into q2
                      from q in q2.DefaultIfEmpty()
                      select new { Import = p, Existing = q, Order = roomList.IndexOf(p) + 1 };
      foreach (var item in diffQuery.Where(p => p.Existing != null))
      {
        item.Existing.Code = item.Import.RoomCode;
        item.Existing.Name = item.Import.RoomName ?? "";
        item.Existing.Order = item.Order;
        item.Existing.Notes = item.Import.RoomNotes ?? "";
        item.Existing.Seats = item.Import.RoomSeats <= 0 ? 10000 : item.Import.RoomSeats;
        item.Existing.SiteNo = item.Import.SiteNo;
      }
      db.Archive_Rooms.AddRange(diffQuery.Where(p => p.Existing == null).Select(p => new Archive_Room()
      {
        Code = p.Import.RoomCode,
        Name = p.Import.RoomName ?? "",
        Order = p.Order,
        Notes = p.Import.RoomNotes ?? "",
        Seats = p.Import.RoomSeats <= 0 ? 10000 : p.Import.RoomSeats,
        SiteNo = p.Import.SiteNo,
        RoomKey = new Guid?(p.Import.MyGuid),
        Archive_TDID = tdArchiveId
      }));
      // Deletes stored rows whose key matches no import, which includes rows with a null RoomKey.
      // It also deletes extra rows that share a key with the row kept for update.
      db.Archive_Rooms.RemoveRange(from p in list
                                   join q in roomList on p.RoomKey equals new Guid?(q.MyGuid) into q2
                                   from q in q2.DefaultIfEmpty()
                                   where q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(p)
                                   select p);
      await db.SaveChangesAsync();
      // Reads the rows after SaveChangesAsync so that inserted rows carry their database IDs.
      foreach (Archive_Room archiveRoom in db.Archive_Rooms.Where<Archive_Room>(p => p.Archive_TDID.Equals(tdArchiveId)))
        result.Add(archiveRoom.RoomKey.Value, archiveRoom.ID);
    }
    return result;
  }
}
