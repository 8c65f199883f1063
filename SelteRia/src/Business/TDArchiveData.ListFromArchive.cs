/*
 * Reads archived timetable data and returns it as model objects. Each public method opens its own
 * TDSContext, filters one archive table by calendar, teacher or upload day, orders by upload time,
 * optionally pages, and converts each row with the matching repository's ConvertToDo. Day filters
 * cover the whole calendar day of the given date, and page numbers start at 1. The timeframe
 * methods instead project rows into TimeframeArchive inside the query, either with AutoMapper or
 * through the private helper GetTimeframedetailsAsync. A few lookups read non-archive tables such
 * as TeacherTimetable and TeacherYardDutyUnavailable.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.QueryableExtensions;


using ZenvaFen;
using SelteRia.DBData.Primary;
using Microsoft.Data.SqlClient;

using Microsoft.EntityFrameworkCore;
using SelteRia.Model.TDArchive;
using System.Text.Json;
using SelteRia.Model.IOMapping;


namespace SelteRia.Business;

public partial class TDArchiveData

{

    
  


    #region List Teachers From Archive	

    /// <summary>
    /// Returns all teacher archive rows for the calendar uploaded on the day of date, newest first,
    /// with no paging. The time part of date is dropped, so a date at 14:30 gives a window from
    /// 00:00:00 through 23:59:59 of that day.
    /// </summary>
    public async Task<IEnumerable<TDS_TeachersArchive>> ListTeacherFromArchiveAsync(int calendarId, DateTime date, int userId) {
        var result = new List<TDS_TeachersArchive>();
        using var db = new TDSContext();
        var dbResult = db.Archive_Teacher
                .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
                .OrderByDescending(x => x.UploadedAt);

        // The query runs only when this foreach enumerates it, and that happens synchronously. It
        // must finish here, before the context declared with using var is disposed at method exit,
        // which is why rows are copied into result rather than returning the query.
        foreach (var item in dbResult) {
            result.Add(TeacherArchiveRepository.ConvertToDo(item));
        }

        return result;
    }

    /// <summary>
    /// Paged form of the query above. Page numbers start at 1, so page 3 with pageSize 20 skips 40
    /// rows and returns rows 41 to 60. Ordering comes before Skip and Take, so pages follow
    /// newest-first order.
    /// </summary>
    public async Task<IEnumerable<TDS_TeachersArchive>> ListTeacherFromArchiveAsync(int calendarId, DateTime date, int page, int pageSize, int userId) {
        var result = new List<TDS_TeachersArchive>();
        using var db = new TDSContext();
        // ToArrayAsync runs the query asynchronously and holds the whole page in memory before any
        // row is converted.
        Archive_Teacher[]? dbResult = await db.Archive_Teacher
                .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
                .OrderByDescending(x => x.UploadedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize).ToArrayAsync();

        foreach (var item in dbResult) {
            result.Add(TeacherArchiveRepository.ConvertToDo(item));
        }

        return result;
    }


    #endregion


    #region List Timetable From Archive	By Teacher

    /// <summary>
    /// Filters on TeacherId alone, so rows from every calendar and upload day are included, newest
    /// first, paged the same way as the lists above.
    /// </summary>
    public async Task<IEnumerable<TDS_TimetablesArchive>> ListTimetableFromArchiveByTeacherAsync(int teacherId, int page, int pageSize, int userId)
    {
        var result = new List<TDS_TimetablesArchive>();
        using var db = new TDSContext();
        Archive_Timetable[]? dbResult = await db.Archive_Timetable
                .Where(x => x.TeacherId == teacherId)
                .OrderByDescending(x => x.UploadedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize).ToArrayAsync();

        foreach (var item in dbResult)
        {
            result.Add(TimetablesArchiveRepository.ConvertToDo(item));
        }

        return result;
    }


    #endregion

    #region List Timetables From Archive

       
        /// <summary>
        /// Unlike the teacher and duty lists, this orders by upload time ascending, so page 1 holds
        /// the oldest uploads of the day.
        /// </summary>
        public async Task<IEnumerable<TDS_TimetablesArchive>> ListTimetableFromArchiveAsync(int calendarId, DateTime date, int page, int pageSize, int userId) {
            var result = new List<TDS_TimetablesArchive>();
            using var db = new TDSContext();
            var dbResult = db.Archive_Timetable
                    .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
                    .OrderBy(x => x.UploadedAt)
                    .Skip((page - 1) * pageSize)
                    .Take(pageSize);

            // Enumerating the unmaterialised query here executes it against the database while the
            // context is still open.
            foreach (var item in dbResult) {
                result.Add(TimetablesArchiveRepository.ConvertToDo(item));
            }

            return result;
        }
    #endregion

    #region List Timetables From Archive	By Day CODE

    /// <summary>
    /// Adds an exact DayCode match to the calendar and day-window filter. A dayCode that no row of
    /// that day carries yields an empty list.
    /// </summary>
    public async Task<IEnumerable<TDS_TimetablesArchive>> ListTimetableFromArchiveByDayCodeAsync(int calendarId, DateTime date, string dayCode, int page, int pageSize, int userId) {
            var result = new List<TDS_TimetablesArchive>();
            using var db = new TDSContext();
            var dbResult = db.Archive_Timetable
                    .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1) && x.DayCode == dayCode)
                    .OrderBy(x => x.UploadedAt)
                    .Skip((page - 1) * pageSize)
                    .Take(pageSize);

            foreach (var item in dbResult) {
                result.Add(TimetablesArchiveRepository.ConvertToDo(item));
            }

            return result;
        }
    #endregion

    

    #region List Unscheduled Duties From Archive	

    /// <summary>
    /// Unpaged list of unscheduled-duty archive rows for the calendar and upload day, newest first,
    /// converted by UnscheduledDutiesArchiveRepository.
    /// </summary>
    public async Task<IEnumerable<TDS_UnscheduledDutiesArchive>> ListUnscheduledDutiesFromArchiveAsync(int calendarId, DateTime date, int userId) {
        var result = new List<TDS_UnscheduledDutiesArchive>();
        using var db = new TDSContext();
        var dbResult =  db.Archive_UnscheduledDuty
                .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
                .OrderByDescending(x => x.UploadedAt);

        foreach (var item in dbResult) {
            result.Add(UnscheduledDutiesArchiveRepository.ConvertToDo(item));
        }

        return result;
    }

    /// <summary>
    /// Paged variant. For example, page 2 with pageSize 10 skips 10 rows and returns rows 11 to 20
    /// of the newest-first order.
    /// </summary>
    public async Task<IEnumerable<TDS_UnscheduledDutiesArchive>> ListUnscheduledDutiesFromArchiveAsync(int calendarId, DateTime date, int page, int pageSize, int userId) {
        var result = new List<TDS_UnscheduledDutiesArchive>();
        using var db = new TDSContext();
        var dbResult =   db.Archive_UnscheduledDuty
                .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
                .OrderByDescending(x => x.UploadedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize);

        foreach (var item in dbResult) {
            result.Add(UnscheduledDutiesArchiveRepository.ConvertToDo(item));
        }

        return result;
    }
    #endregion


    #region List Timetable Edits From Archive

    /// <summary>
    /// Unpaged list of timetable-edit archive rows uploaded on the day of date for the calendar,
    /// newest first.
    /// </summary>
    public async Task<IEnumerable<TDS_TimetableEditsArchive>> ListTimetableEditsFromArchiveAsync(int calendarId, DateTime date, int userId) {
        var result = new List<TDS_TimetableEditsArchive>();
        using var db = new TDSContext();
        var dbResult =  db.Archive_TimetableEdit
            .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
            .OrderByDescending(x => x.UploadedAt);

        foreach (var item in dbResult) {
            result.Add(TimetableEditsArchiveRepository.ConvertToDo(item));
        }

        return result;
    }

    /// <summary>
    /// Paged variant with the same filter and ordering, so concatenating pages 1, 2, … reproduces
    /// the unpaged result.
    /// </summary>
    public async Task<IEnumerable<TDS_TimetableEditsArchive>> ListTimetableEditsFromArchiveAsync(int calendarId, DateTime date, int page, int pageSize, int userId) {
            var result = new List<TDS_TimetableEditsArchive>();
            using var db = new TDSContext();
            var dbResult =  db.Archive_TimetableEdit
                .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
                .OrderByDescending(x => x.UploadedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize);

            foreach (var item in dbResult) {
                result.Add(TimetableEditsArchiveRepository.ConvertToDo(item));
            }

            return result;
        }
    #endregion
    #region List Yard Duties From Archive	

    /// <summary>
    /// Unpaged list of yard-duty archive rows for the calendar and upload day, newest first.
    /// </summary>
    public async Task<IEnumerable<TDS_YardDutiesArchive>> ListYardDutiesFromArchiveAsync(int calendarId, DateTime date, int userId) {
        var result = new List<TDS_YardDutiesArchive>();
        using var db = new TDSContext();
        var dbResult = db.Archive_YardDuty
                .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
                .OrderByDescending(x => x.UploadedAt);


        foreach (var item in dbResult) {
            result.Add(YardDutiesArchiveRepository.ConvertToDo(item));
        }

        return result;
    }

    /// <summary>
    /// Paged variant that materialises the page with ToArrayAsync before converting it.
    /// </summary>
    public async Task<IEnumerable<TDS_YardDutiesArchive>> ListYardDutiesFromArchiveAsync(int calendarId, DateTime date, int page, int pageSize, int userId) {
        var result = new List<TDS_YardDutiesArchive>();
        using var db = new TDSContext();
        Archive_YardDuty[]? dbResult = await db.Archive_YardDuty
                .Where(x => x.CalendarId == calendarId && x.UploadedAt >= date.Date && x.UploadedAt <= date.Date.AddDays(1).AddSeconds(-1))
                .OrderByDescending(x => x.UploadedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize).ToArrayAsync();


        foreach (var item in dbResult) {
            result.Add(YardDutiesArchiveRepository.ConvertToDo(item));
        }

        return result;
    }
    #endregion


    #region List Yard Duties From Archive By teacher

    /// <summary>
    /// Returns every yard-duty archive row for the teacher regardless of calendar or upload date,
    /// newest first.
    /// </summary>
    public async Task<IEnumerable<TDS_YardDutiesArchive>> ListYardDutiesByTeacherFromArchiveAsync(int teacherId, int userId)
    {
        var result = new List<TDS_YardDutiesArchive>();
        using var db = new TDSContext();
        var dbResult = db.Archive_YardDuty
                .Where(x => x.TeacherId == teacherId)
                .OrderByDescending(x => x.UploadedAt);


        foreach (var item in dbResult)
        {
            result.Add(YardDutiesArchiveRepository.ConvertToDo(item));
        }

        return result;
    }

    /// <summary>
    /// Paged variant of the per-teacher list, with the same ordering applied before Skip and Take.
    /// </summary>
    public async Task<IEnumerable<TDS_YardDutiesArchive>> ListYardDutiesByTeacherFromArchiveAsync(int teacherId, int page, int pageSize, int userId)
    {
        var result = new List<TDS_YardDutiesArchive>();
        using var db = new TDSContext();
        var dbResult = db.Archive_YardDuty
                .Where(x => x.TeacherId == teacherId)
                .OrderByDescending(x => x.UploadedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize);


        foreach (var item in dbResult)
        {
            result.Add(YardDutiesArchiveRepository.ConvertToDo(item));
        }

        return result;
    }
    #endregion

    #region List Calendar Archives
    /// <summary>
    /// Resolves the archive header by id only to learn its CalendarId. It then counts
    /// TeacherTimetable rows of that calendar whose day code equals the abbreviated day name of
    /// date. It returns 0 when no archive has that id.
    /// </summary>
    public async Task<int> CalendarArchiveCountAsync(int tdArchiveId, DateTime date, int userId)
    {
        using var db = new TDSContext();
        var archive = await db.Archive_TD.FirstOrDefaultAsync(x => x.Id == tdArchiveId);
        if (archive != null)
        {
            // The "ddd" format gives the abbreviated weekday name in the current culture, for
            // example "Mon" under an English culture. Day codes must use the same form for rows to
            // be counted.
            return await db.TeacherTimetable.Where(x => x.CalendarId == archive.CalendarId && x.Day.Code == date.ToString("ddd"))
                .CountAsync();
        }
        else
        {
            return 0;
        }
    }
    #endregion



    /// <summary>
    /// AutoMapper's ProjectTo builds the select from the configured map, so only the mapped columns
    /// are read. It returns null when no timeframe archive has itemId.
    /// </summary>
    public async Task<TimeframeArchive> GetTimeframeDetailsAsync(int itemId, int userId) {
        using var db = new TDSContext();
        return await db.Archive_Timeframe
            .Where(x => x.Id == itemId)
            .ProjectTo<TimeframeArchive>(StaticMapper.Mapper.ConfigurationProvider)
            .FirstOrDefaultAsync();
    }



    /// <summary>
    /// Looks up the given archive only to find its calendar, then returns one page of timeframes
    /// drawn from every archive of that calendar, not just archiveId. An unknown archiveId gives an
    /// empty list.
    /// </summary>
    public async Task<IEnumerable<TimeframeArchive>> ListCalendarTimeframeArchivesAsync(int archiveId, int page, int pageSize, int userId) {
        var result = new List<TimeframeArchive>();
        using var db = new TDSContext();
        Archive_TD? archive = await db.Archive_TD.FirstOrDefaultAsync(x => x.Id == archiveId);
        if (archive != null) {

            // Passing page and pageSize makes the helper order by timeframe id and page. The
            // archive filter stays an IQueryable, so the whole page is built in one database
            // query.
            result = await GetTimeframedetailsAsync(db.Archive_TD.Where(x => x.CalendarId == archive.CalendarId), page, pageSize);
          
        }

        return result;
    }

    /// <summary>
    /// Keys are archive upload times; two archives with the same UploadedAt make Dictionary.Add
    /// throw. Each entry holds only the timeframes of its own archive.
    /// </summary>
    public async Task<Dictionary<DateTime, IEnumerable<TimeframeArchive>>> ListCalendarTimeframeArchivesAsync(int calendarId, int userId) {
        var datewTimeFrames = new Dictionary<DateTime, IEnumerable<TimeframeArchive>>();

            using var db = new TDSContext();
            // The archive headers are loaded first. Each one's timeframes are then fetched with a
            // separate query inside the loop, so an archive count of n means n further queries.
            IEnumerable<Archive_TD> archives = await db.Archive_TD.Where(x => x.CalendarId == calendarId).ToListAsync();
        if (archives != null && archives.Any()) {
            foreach(var archive in archives)
            {
                // No page arguments are passed, so each archive's full timeframe list is returned
                // in database order.
                var dbResult = await GetTimeframedetailsAsync(db.Archive_TD.Where(x => x.Id == archive.Id));
                datewTimeFrames.Add(archive.UploadedAt, dbResult);
            }
            
        }

        return datewTimeFrames;
    }

    /// <summary>
    /// Returns the Id of a yard-duty unavailability row or a teacher timetable row that matches the
    /// period and day codes, or -1 when nothing matches. isYardDuty chooses which table is
    /// searched.
    /// </summary>
    public async  Task<int> GetTeacherArchiveIdByCalendarAndDateAndTeacherCode(int calendarId, DateTime date, string dayCode, string periodCode, int sessionNo, bool isYardDuty) {
        using var db = new TDSContext();
        var archive = await db.Archive_TD.FirstOrDefaultAsync(x => x.CalendarId == calendarId && x.SchoolYearStartDate == date);
        if (isYardDuty == true) {
            if(sessionNo == 1)
            {
                // With sessionNo equal to 1, the lookup matches session code and day code only, so
                // the first such row is taken whatever its SessionNo.
                var yardDuty = await db.TeacherYardDutyUnavailable.Where(x => x.Session.SessionCode == periodCode && x.Session.DayCode == dayCode).FirstOrDefaultAsync();
                if (yardDuty != null)
                {
                    return yardDuty.Id;
                }
            }
            else
            {
                // For any other sessionNo, the row's SessionNo must also equal the argument.
                var yardDuty = await  db.TeacherYardDutyUnavailable
                    .Where(x => x.Session.SessionCode == periodCode && x.Session.DayCode == dayCode &&  x.SessionNo == sessionNo).FirstOrDefaultAsync();
                if (yardDuty != null)
                {
                    return yardDuty.Id;
                }
            }
            
            // -1 signals that no yard-duty row was found in either session branch.
            return -1;
        }
        else {
            // This branch is the only one that restricts by calendarId. It matches through the
            // timeframe's period and day codes and returns the first TeacherTimetable Id.
            var timetable = await db.TeacherTimetable.Where(x => x.Timeframe.Period.Code == periodCode && x.Timeframe.Day.Code == dayCode && x.CalendarId == calendarId).FirstOrDefaultAsync();
            if (timetable != null) {
                return timetable.Id;
            }
            return -1;
        }

        
    }

    /// <summary>
    /// Returns the yard-duty timetable entry for the teacher, day and timeframe order number, or
    /// null when the teacher code is not found for that school year.
    /// </summary>
    public async Task<TeacherYardDuty> GetTeacherArchiveYardDutyAsync(int calendarId, 
        DateTime date, int dayId, int timeframeOrderNo, string teacherCode, int userId) {

        using var db = new TDSContext();
        // calendarId is compared with the teacher's SchoolYearId, and only the Id of the found
        // teacher is used below.
        var teacherId = await db.Teacher.Where(x => x.TeacherCode == teacherCode && x.SchoolYearId == calendarId).FirstOrDefaultAsync();
        if(teacherId != null) {
            // Restricts to timeframes whose period is flagged IsYardDuty, then projects the first
            // match to TeacherYardDuty. The result is null if the teacher has no such entry.
            return await db.TeacherTimetable.Where(x => x.Timeframe.Period.IsYardDuty == true
                    && x.TeacherId == teacherId.Id
                    && x.Timeframe.OrderNo == timeframeOrderNo
                    && x.Timeframe.Day.Id == dayId
                    )
                    .ProjectTo<TeacherYardDuty>(StaticMapper.Mapper.ConfigurationProvider)
                    .FirstOrDefaultAsync();
        }
            else
            return null;

        
    }

    /// <summary>
    /// Flattens the timeframes of every archive in the given query into TimeframeArchive objects
    /// built inside the database query. When either paging argument is null, all rows are returned
    /// with no ordering applied.
    /// </summary>
    private async Task<List<TimeframeArchive>> GetTimeframedetailsAsync(IQueryable<Archive_TD> archives, int? pageIndex = null, int? pageSize = null) {
        var result = new List<TimeframeArchive>();
        // Timeframes are flattened across the archives given, so the same timeframe layout can
        // appear once per archive.
        IQueryable<TimeframeArchive> query = archives
                .SelectMany(x => x.TimeframeArchives.Select(x => x))
                .Select(x => new TimeframeArchive {
                    Id = x.Id,
                    DayId = x.TimeframeDay.DayId,
                    DayCode = x.TimeframeDay.Day.Code,
                    Day = x.TimeframeDay.Day.Name,
                    OrderNo = x.OrderNo,
                    TimeframeDayId = x.TimeframeDayId,
                    PeriodId = x.PeriodId,
                    PeriodCode = x.Period.Code,
                    SessionNo = x.SessionNo,
                    PeriodName = x.Period.Name,
                    DayPeriodId = x.DayPeriodId
                });

        // The flattened query is ordered by timeframe id before Skip and Take, so pages are stable.
        if (pageIndex != null && pageSize != null) {
            // The start offset is computed from a 1-based page index. For example, pageIndex 2 and
            // pageSize 10 give startNo 10, so rows 11 to 20 are taken.
            int startNo = (Convert.ToInt32(pageIndex) - 1) * Convert.ToInt32(pageSize);
            query = query.OrderBy(x => x.Id).Skip(startNo).Take(Convert.ToInt32(pageSize));
        }
        
            // The query executes only here, so callers must keep the context that produced
            // archives alive until this await completes.
            result = await query.ToListAsync();
        
        return result;
    }
}
