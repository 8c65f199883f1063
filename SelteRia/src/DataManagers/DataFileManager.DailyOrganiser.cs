/*
 * Imports a calendar's day edits, notices and bulletins into the primary database. Each method
 * removes every existing row of its kind for that calendar, adds rows built from the import data
 * and saves once, so the removal and the additions are committed in the same save. The day-edit
 * import also drops dates outside the calendar's range, checks V9 day numbers against the days of
 * an archive found for the calendar, and refreshes the calendar's days after saving.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using static SelteRia.Model.TDS_SystemFileDetails;
using ZenvaFen;

namespace SelteRia.DataManagers;

public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
{
    protected async Task ProcessImportCalendarDayEdit(IEnumerable<CycleDate> importData, int calendarId)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);

        var existing = await db.DO_CalendarDayEdits.Where(p => p.CalendarID == calendarId).ToArrayAsync();
        var calendar = await db.DO_Calendars.Where(a => a.Id == calendarId).FirstAsync();
        // Only dates from StartDate to EndDate, both inclusive and compared by date alone, are
        // kept; every entry must have a Date value.
        importData = importData.Where(a => DateTime.FromOADate(a.Date!.Value).Date >= calendar.StartDate.Date && DateTime.FromOADate(a.Date!.Value).Date <= calendar.EndDate.Date);

        // If no valid archive is found, the id falls back to 0.
        var archiveId = (await TDArchiveData.GetValidArchivesForDOPublish(calendarId, calendar.StartDate, db))?.FirstOrDefault()?.ID ?? 0;
        var archiveDays = (await TDArchiveData.Days_List(archiveId, null, null, UserContext)).ToArray();

        // In V9 files DayNo is a zero-based index into archiveDays, so it must be below the count:
        // with 5 archive days, DayNo 4 passes and DayNo 5 throws.
        if ((MaskVersion ?? DataContainer.Version) == FileVersion.V9 && importData.Any(a => a.DayNo.HasValue && a.DayNo.Value > 0 && archiveDays.Length <= a.DayNo.Value))
            throw new Exception("This Daily Organiser requires more days than are contained in the target timetable.");

        // The removal only takes effect at SaveChangesAsync, together with the additions below.
        if (existing.Any())
            db.DO_CalendarDayEdits.RemoveRange(existing);

        #region Helper statements

        // Type 3 entries take the Order of the archive day whose Order equals their DayIndex;
        // entries with no such day are dropped.
        var editTypeO3 = importData.Where(a => a.Type == 3 && a.DateAndDay is not null)
            .Join(archiveDays, a => a.DateAndDay.DayIndex, b => b.Order, (a, b) => new { Date = a.Date, Type = a.Type, Order = b.Order });

        // For types 2 and 4, files older than V9 use DayNo itself as the order. V9 files look up
        // the archive day at index DayNo and use its Order. A missing or negative DayNo gives -1.
        var editType24 = importData.Where(a => a.Type == 2 || a.Type == 4)
            .Select(a => new
            {
                Date = a.Date,
                Type = a.Type,
                Order = (MaskVersion ?? DataContainer.Version) != FileVersion.V9
                    ? a.DayNo ?? -1
                    : (a.DayNo.HasValue && a.DayNo.Value >= 0 && archiveDays.Length > 0)
                        ? archiveDays[a.DayNo.Value].Order
                        : -1
            });

        // A type 1 entry is skipped when a type 2 or 4 entry exists for the same date, so that
        // entry takes precedence.
        var editTypeO1 = importData.Where(p => p.Type == 1)
            .Where(p => !editType24.Any(d => d.Date == p.Date))
            .Select(p => new
            {
                Date = p.Date,
                Type = p.Type,
                Order = -1
            });

        #endregion

        // Union compares the anonymous objects by Date, Type and Order, so identical edits are
        // added once.
        var dayEdits = editTypeO3.Union(editTypeO1)
            .Union(editType24);

        foreach (var dayEdit in dayEdits)
        {
            var dateValue = DateTime.FromOADate(dayEdit.Date!.Value);

            if (dateValue.Date < calendar.StartDate.Date || dateValue.Date > calendar.EndDate.Date)
                continue;

            var calendarDayEdit = new DO_CalendarDayEdit
            {
                CalendarID = calendarId,
                DayOrderNo = dayEdit.Order,
                Date = DateTime.FromOADate(dayEdit.Date!.Value),
                Type = dayEdit.Type,
                CreatedBy = UserContext,
                EditedBy = UserContext,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now,
            };

            db.DO_CalendarDayEdits.Add(calendarDayEdit);
        }

        await db.SaveChangesAsync();
        // Runs only after the new edits have been saved.
        await CalendarDaysData.SetDOCalendarDays(calendarId);
    }

    protected async Task ProcessImportNotices(IEnumerable<DailyNotice> importData, int calendarId)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);

        var existing = db.DO_ReminderMessages.Where(p => p.CalendarID.Equals(calendarId)).ToList();

        db.DO_ReminderMessages.RemoveRange(existing.Select(p => p));

        // Notices are numbered from 1 in the order they appear in the import.
        int order = 1;

        foreach (var reminderMessage in importData)
        {
            var newReminderMessage = new DO_ReminderMessage
            {
                SchoolID = DataContainer.SchoolID,
                CalendarID = calendarId,
                Date = DateTime.FromOADate(reminderMessage.Date),
                Content = reminderMessage.Notice,
                Order = order++,
                CreatedBy = UserContext,
                EditedBy = UserContext,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now,
            };

            db.DO_ReminderMessages.Add(newReminderMessage);
        }

        await db.SaveChangesAsync();
    }

    protected async Task ProcessImportBulletins(IEnumerable<Bulletin> importData, int calendarId)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);

        var existing = db.DO_BulletinMessages.Where(p => p.CalendarID.Equals(calendarId)).ToList();

        db.DO_BulletinMessages.RemoveRange(existing);
        db.DO_BulletinMessages.AddRange(Bulletin.Map(importData, calendarId, UserContext));

        await db.SaveChangesAsync();
    }
}
