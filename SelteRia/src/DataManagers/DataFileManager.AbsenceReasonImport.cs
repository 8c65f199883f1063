/*
 * Merges imported teacher absence reasons into one calendar's stored reasons by matching on code:
 * matched rows are updated, new codes are inserted and unmatched stored rows are deleted, all in
 * one save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
  public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
    where T : DataFile
    where U : DataFileReaderWriter
  {
    #region Absence Reasons
    protected async Task ProcessImportAbsenceReasons(IEnumerable<TeacherAbsenceReason> importData, int calendarId)
    {
      // Sorting by Order fixes each item's list position, which becomes its stored 1-based Order;
      // imported Orders 4, 9, 2 are stored as 2, 3, 1.
      List<TeacherAbsenceReason> itemList = new(importData.OrderBy(p => p.Order));

      using var db = new TDSContext(TDSContext.ConnectionType.Primary);
      var existing = db.DO_TeacherAbsenceReasons.Where(p => p.CalendarID.Equals(calendarId)).ToList();

      // The left join keeps the first import per ID and the first stored row per code, and
      // Existing is null for a new code; the query is deferred and reruns at each use below.
      var diffQuery =
          from a in
              (from a in itemList group a by a.TeacherAbsenceReasonID into g select g.First())
          join q in
              (from r in existing group r by r.Code into g select g.First())
              on a.Code equals q.Code into q2
          from q in q2.DefaultIfEmpty()
          select new { Import = a, Existing = q, Order = itemList.IndexOf(a) + 1 };

      foreach (var item in diffQuery.Where(p => p.Existing is not null))
      {
        item.Existing.Counted = item.Import.Counted;
        item.Existing.Name = item.Import.Name;
        item.Existing.Order = item.Order;
      }

      var existingReasons =
        diffQuery
          .Where(p => p.Existing is null)
          .Select(p => new DO_TeacherAbsenceReason() 
          { 
            Code = p.Import.Code, 
            Name = p.Import.Name, 
            Counted = p.Import.Counted, 
            Order = p.Order, 
            CalendarID = calendarId, 
            SchoolID = DataContainer.SchoolID,
            CreatedOn = DatesAndTimes.Now,
            CreatedBy = UserContext,
            EditedOn = DatesAndTimes.Now,
            EditedBy = UserContext
          }).ToList();
      db.DO_TeacherAbsenceReasons.AddRange(existingReasons);

      // Removes stored rows whose code is absent from the import, and extra rows sharing a code
      // that lost the first-per-code pick.
      db.DO_TeacherAbsenceReasons.RemoveRange(
        from a in existing
        join q in itemList on a.Code equals q.Code into q2
        from q in q2.DefaultIfEmpty()
        where q is null || !diffQuery.Where(r => r.Existing is not null).Select(r => r.Existing).Contains(a)
        select a);

      // The inserts, updates and deletes all commit in this single call.
      await db.SaveChangesAsync();
    }
    #endregion Absence Reasons
  }
}
