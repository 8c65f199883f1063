/*
 * Recomputes stored day data for the calendars tied to this data file, or to one given archive
 * record, by querying them once and then recalculating each calendar in turn.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        protected async Task ReCalculateStats(int? archiveId)
        {
            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, true);
            // A null archiveId never equals a.ID, so only the container's own archive rows match.
            // Calendars whose DOF record is deleted, recycled, awaiting or in publish, or not
            // Normal are skipped.
            var calendars = await (from a in db.Archive_TDs
                              join b in db.DO_Calendars on a.ArchiveGroupID equals b.ArchiveGroupID
                              join c in db.DOFs on b.DOFID equals c.ID
                              where ((a.TDFID == DataContainer.ID || archiveId == a.ID) && !c.Deleted &&
                                                       c.RecycledOn == null && !c.NeedsPublish && c.PublishStatus == null &&
                                                       c.Status == (int)Stateful.CurrentStatus.Normal)
                              orderby b.CreatedOn
                              select b).ToListAsync();
            // Each calendar is awaited before the next starts, so recalculation runs one at a time
            // in CreatedOn order.
            foreach (var calendar in calendars)
            {
                await Business.DailyOrganiser.CalendarDaysData.SetDOCalendarDays(calendar.Id);
            }
        }
    }
}
