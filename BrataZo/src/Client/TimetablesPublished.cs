/*
 * Exposes the published-timetable service as static async calls, grouped by timetable entity. For
 * most entities there is a Count and a paged List keyed by archive id, a paged ListForCalendar
 * keyed by calendar and date, and often a Get by item id. A second group works on the archives
 * themselves: listing them, resolving the current one, checking overlaps or blocks, and adding,
 * updating or publishing timetable files. The publish calls wrap their inputs in a
 * PublishedTimetableInfo and hand back only the new record's ID. Control runs straight from caller
 * to proxy and back with nothing cached between calls, and no method depends on an earlier call
 * having been made. Arguments pass through unchanged except where a method builds a
 * PublishedTimetableInfo, copies items to an array, converts start dates to DateTimeOffset or
 * reads file.ID, and GetArchiveRanges also reshapes its result; proxy exceptions are never caught
 * here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// Static facade over the published-timetables service. It keeps no state: every method opens
    /// its own ServicesClient, makes one service call and disposes the client, so calls can run
    /// concurrently without sharing a channel. Methods keyed by tdArchiveId read one specific
    /// archive. Methods keyed by calendarId and date leave the service to choose the archive in
    /// force on that date.
    /// </summary>
    public class TimetablesPublished
    {
        /// <summary>
        /// Count of allocation rows for one archive. tdArchiveId is forwarded without a range
        /// check, so zero or a negative id reaches the service, and its answer or its exception is
        /// what the caller gets.
        /// </summary>
        public static async Task<int> Allocations_Count(int tdArchiveId)
        {
            int result = 0;
            // The await sits inside the using, so the client is disposed only after the call has
            // completed. Moving the await outside would dispose the client while the request is
            // still in flight. The initial 0 is always overwritten, so an exception from the
            // service propagates and never surfaces as a count of zero.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Allocations_CountAsync(tdArchiveId);
            // Reached only after the proxy call completed and the using block disposed the client;
            // an exception from either skips this return.
            return result;
        }

        /// <summary>
        /// Looks up one allocation row by its own item id. No archive or calendar id is sent with
        /// it, so the id alone must identify the row to the service.
        /// </summary>
        public static async Task<TDS_AllocationsArchive> Allocations_Get(int itemId)
        {
            // No initializer is needed: every path to the return passes through the awaited
            // assignment, and the compiler's definite-assignment check would flag any new branch
            // that skipped it.
            TDS_AllocationsArchive result;
            // The using statement's body is the single awaited assignment, so disposal happens
            // after the result arrives, or while an exception from the call unwinds out of the
            // method.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Allocations_GetAsync(itemId);
            // Whatever the proxy produced, null included, goes back unchanged; this wrapper adds
            // no not-found handling of its own.
            return result;
        }

        /// <summary>
        /// Calendar variant: the caller passes a calendar and a date instead of an archive id, and
        /// page and pageSize go to the service unchanged.
        /// </summary>
        public static async Task<ICollection<TDS_AllocationsArchive>> Allocations_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            // The date travels as the DateTime the caller passed, Kind included; no conversion to
            // UTC or to a date-only value happens in this wrapper.
            ICollection<TDS_AllocationsArchive> result;
            // calendarId and date come before page and pageSize in the proxy call, matching the
            // method's own parameter order, which every ListForCalendar wrapper in this class
            // keeps.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Allocations_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Archive-keyed page read. page and pageSize are not validated or adjusted here, so where
        /// numbering starts and how a zero or negative size behaves are decided by the service.
        /// </summary>
        public static async Task<ICollection<TDS_AllocationsArchive>> Allocations_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_AllocationsArchive> result;
            // One request is made per page, so reading a whole archive means calling this once per
            // page, with a fresh client created and disposed each time.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Allocations_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Class count for one archive. It and Classes_List each open their own client, so a count
        /// and a later page are two independent requests, and nothing here ties them to one
        /// snapshot.
        /// </summary>
        public static async Task<int> Classes_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Classes_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Fetches a single class row by item id. Unlike Classes_ListForRollClass, it needs no
        /// calendar, date or roll class.
        /// </summary>
        public static async Task<TDS_ClassesArchive> Classes_Get(int itemId)
        {
            // Left unassigned until the await returns, which satisfies the compiler because the
            // return follows the only assignment.
            TDS_ClassesArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Classes_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Same page pass-through as Allocations_List, applied to the class rows of the given
        /// archive.
        /// </summary>
        public static async Task<ICollection<TDS_ClassesArchive>> Classes_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_ClassesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Classes_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Class rows for whichever archive the service resolves from calendarId and date, one page
        /// at a time; the chosen archive itself is not reported back.
        /// </summary>
        public static async Task<ICollection<TDS_ClassesArchive>> Classes_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_ClassesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Classes_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Only this one of the Classes reads filters by roll class. It takes no page or pageSize,
        /// so the service returns every match in one call.
        /// </summary>
        public static async Task<ICollection<TDS_ClassesArchive>> Classes_ListForRollClass(int calendarId, System.DateTime date, string rollClass)
        {
            // rollClass goes over as the caller's string with no trimming, case change or null
            // check, so any matching rules, such as case sensitivity, belong to the service.
            ICollection<TDS_ClassesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Classes_ListForRollClassAsync(calendarId, date, rollClass);
            return result;
        }

        /// <summary>
        /// Class-group count for one archive, following the same zero-initialized pattern as
        /// Allocations_Count.
        /// </summary>
        public static async Task<int> ClassGroups_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_ClassGroups_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One class-group row by item id. itemId is not checked against any archive, so the
        /// service alone resolves it.
        /// </summary>
        public static async Task<TDS_ClassGroupsArchive> ClassGroups_Get(int itemId)
        {
            TDS_ClassGroupsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_ClassGroups_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of class groups; page and pageSize pass through unchanged.
        /// </summary>
        public static async Task<ICollection<TDS_ClassGroupsArchive>> ClassGroups_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_ClassGroupsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_ClassGroups_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of class groups. Only the rows come back; which archive supplied
        /// them is not part of the result type.
        /// </summary>
        public static async Task<ICollection<TDS_ClassGroupsArchive>> ClassGroups_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_ClassGroupsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_ClassGroups_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Course count for one archive. The returned Task completes only after the client is
        /// disposed, because disposal runs before the return statement is reached.
        /// </summary>
        public static async Task<int> Courses_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Courses_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One course row by item id, returned exactly as the proxy gave it.
        /// </summary>
        public static async Task<TDS_CoursesArchive> Courses_Get(int itemId)
        {
            TDS_CoursesArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Courses_GetAsync(itemId);
            return result;
        }
    
        /// <summary>
        /// Course page for an archive; each call opens and disposes its own client, so successive
        /// pages share no connection state here.
        /// </summary>
        public static async Task<ICollection<TDS_CoursesArchive>> Courses_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_CoursesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Courses_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }
    
        /// <summary>
        /// Course page for the archive the service picks from calendarId and date.
        /// </summary>
        public static async Task<ICollection<TDS_CoursesArchive>> Courses_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_CoursesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Courses_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }
        
        /// <summary>
        /// Day count for one archive; tdArchiveId is the only input and is sent unchanged.
        /// </summary>
        public static async Task<int> Days_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Days_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Single day row looked up by item id alone.
        /// </summary>
        public static async Task<TDS_DaysArchive> Days_Get(int itemId)
        {
            TDS_DaysArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Days_GetAsync(itemId);
            return result;
        }
    
        /// <summary>
        /// Day page for one archive, with page and pageSize passed straight through.
        /// </summary>
        public static async Task<ICollection<TDS_DaysArchive>> Days_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_DaysArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Days_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Day page selected by calendar and date rather than by an archive id.
        /// </summary>
        public static async Task<ICollection<TDS_DaysArchive>> Days_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_DaysArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Days_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Keyed by groupId rather than by archive or calendar.
        /// </summary>
        public static async Task<ICollection<TDS_DaysArchive>> Days_ListForGroup(int groupId, int page, int pageSize)
        {
            // groupId is forwarded without checks, followed by the page values in the same order
            // as the method's parameters.
            ICollection<TDS_DaysArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Days_ListForGroupAsync(groupId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Faculty count for one archive, with no filtering beyond tdArchiveId.
        /// </summary>
        public static async Task<int> Faculties_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Faculties_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One faculty row by item id; there is no code-based lookup for faculties here, unlike
        /// Rooms_FromCode_FromCalendar for rooms.
        /// </summary>
        public static async Task<TDS_FacultiesArchive> Faculties_Get(int itemId)
        {
            TDS_FacultiesArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Faculties_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of faculty rows.
        /// </summary>
        public static async Task<ICollection<TDS_FacultiesArchive>> Faculties_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_FacultiesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Faculties_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-keyed page of faculty rows; the DateTime is sent unconverted.
        /// </summary>
        public static async Task<ICollection<TDS_FacultiesArchive>> Faculties_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_FacultiesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Faculties_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Faculty-group count for one archive.
        /// </summary>
        public static async Task<int> FacultyGroups_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_FacultyGroups_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One faculty-group row by item id.
        /// </summary>
        public static async Task<TDS_FacultyGroupsArchive> FacultyGroups_Get(int itemId)
        {
            TDS_FacultyGroupsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_FacultyGroups_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of faculty groups, page values unvalidated.
        /// </summary>
        public static async Task<ICollection<TDS_FacultyGroupsArchive>> FacultyGroups_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_FacultyGroupsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_FacultyGroups_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of faculty groups.
        /// </summary>
        public static async Task<ICollection<TDS_FacultyGroupsArchive>> FacultyGroups_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_FacultyGroupsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_FacultyGroups_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Faculty teachers have a Count and the two List forms but no Get by item id in this
        /// class, so single rows are only reachable through a list page.
        /// </summary>
        public static async Task<int> FacultyTeachers_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_FacultyTeachers_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of faculty-teacher rows.
        /// </summary>
        public static async Task<ICollection<TDS_FacultyTeachersArchive>> FacultyTeachers_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_FacultyTeachersArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_FacultyTeachers_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of faculty-teacher rows.
        /// </summary>
        public static async Task<ICollection<TDS_FacultyTeachersArchive>> FacultyTeachers_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_FacultyTeachersArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_FacultyTeachers_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Count of group unavailability rows for one archive. Like FacultyTeachers, this family
        /// has no item-level Get here.
        /// </summary>
        public static async Task<int> GroupUnavailables_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GroupUnavailables_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of group unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_GroupUnavailablesArchive>> GroupUnavailables_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_GroupUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GroupUnavailables_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of group unavailability rows; the service picks the archive.
        /// </summary>
        public static async Task<ICollection<TDS_GroupUnavailablesArchive>> GroupUnavailables_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_GroupUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GroupUnavailables_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Meeting-allocation count for one archive.
        /// </summary>
        public static async Task<int> MeetingAllocations_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingAllocations_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One meeting-allocation row by item id, with no archive context sent.
        /// </summary>
        public static async Task<TDS_MeetingAllocationsArchive> MeetingAllocations_Get(int itemId)
        {
            TDS_MeetingAllocationsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingAllocations_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of meeting allocations.
        /// </summary>
        public static async Task<ICollection<TDS_MeetingAllocationsArchive>> MeetingAllocations_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_MeetingAllocationsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingAllocations_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of meeting allocations.
        /// </summary>
        public static async Task<ICollection<TDS_MeetingAllocationsArchive>> MeetingAllocations_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_MeetingAllocationsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingAllocations_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Meeting count for one archive. A service failure surfaces as an exception from the
        /// await, never as a zero.
        /// </summary>
        public static async Task<int> Meetings_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Meetings_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One meeting row by item id.
        /// </summary>
        public static async Task<TDS_MeetingsArchive> Meetings_Get(int itemId)
        {
            TDS_MeetingsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Meetings_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of meetings; page and pageSize are whatever the caller supplies.
        /// </summary>
        public static async Task<ICollection<TDS_MeetingsArchive>> Meetings_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_MeetingsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Meetings_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of meetings.
        /// </summary>
        public static async Task<ICollection<TDS_MeetingsArchive>> Meetings_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_MeetingsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Meetings_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Meeting-teacher count for one archive. This family has no Get by item id in this class.
        /// </summary>
        public static async Task<int> MeetingTeachers_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingTeachers_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of meeting-teacher rows.
        /// </summary>
        public static async Task<ICollection<TDS_MeetingTeachersArchive>> MeetingTeachers_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_MeetingTeachersArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingTeachers_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of meeting-teacher rows.
        /// </summary>
        public static async Task<ICollection<TDS_MeetingTeachersArchive>> MeetingTeachers_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_MeetingTeachersArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingTeachers_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Count of meeting unavailability rows for one archive; there is no item-level Get for
        /// this family.
        /// </summary>
        public static async Task<int> MeetingUnavailables_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingUnavailables_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of meeting unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_MeetingUnavailablesArchive>> MeetingUnavailables_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_MeetingUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingUnavailables_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of meeting unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_MeetingUnavailablesArchive>> MeetingUnavailables_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_MeetingUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MeetingUnavailables_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Count for the MRCGClassGroups rows of one archive. Only Count and the two List forms
        /// exist for this family.
        /// </summary>
        public static async Task<int> MRCGClassGroups_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MRCGClassGroups_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of MRCGClassGroups rows.
        /// </summary>
        public static async Task<ICollection<TDS_MRCGClassGroupsArchive>> MRCGClassGroups_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_MRCGClassGroupsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MRCGClassGroups_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of MRCGClassGroups rows.
        /// </summary>
        public static async Task<ICollection<TDS_MRCGClassGroupsArchive>> MRCGClassGroups_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_MRCGClassGroupsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MRCGClassGroups_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Count for the MRCGs rows of one archive.
        /// </summary>
        public static async Task<int> MRCGs_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MRCGs_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Returns a TDS_MRCGArchive, whose type name is singular although the method and service
        /// operation use the plural MRCGs.
        /// </summary>
        public static async Task<TDS_MRCGArchive> MRCGs_Get(int itemId)
        {
            TDS_MRCGArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MRCGs_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of MRCGs rows.
        /// </summary>
        public static async Task<ICollection<TDS_MRCGArchive>> MRCGs_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_MRCGArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MRCGs_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of MRCGs rows.
        /// </summary>
        public static async Task<ICollection<TDS_MRCGArchive>> MRCGs_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_MRCGArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_MRCGs_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Period count for one archive.
        /// </summary>
        public static async Task<int> Periods_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Periods_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One period row by item id.
        /// </summary>
        public static async Task<TDS_PeriodsArchive> Periods_Get(int itemId)
        {
            TDS_PeriodsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Periods_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of periods.
        /// </summary>
        public static async Task<ICollection<TDS_PeriodsArchive>> Periods_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_PeriodsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Periods_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of periods.
        /// </summary>
        public static async Task<ICollection<TDS_PeriodsArchive>> Periods_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_PeriodsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Periods_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Scoped to one archive and one day, and returns the full list unpaged.
        /// </summary>
        public static async Task<ICollection<TDS_PeriodsArchive>> Periods_ListForDay(int tdArchiveId, int dayId)
        {
            // Both ids are sent as given. The wrapper does not check that dayId belongs to
            // tdArchiveId, so a mismatched pair is for the service to resolve or reject.
            ICollection<TDS_PeriodsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Periods_ListForDayAsync(tdArchiveId, dayId);
            return result;
        }

        /// <summary>
        /// Roll-class count for one archive.
        /// </summary>
        public static async Task<int> RollClasses_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_RollClasses_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One roll-class row by item id.
        /// </summary>
        public static async Task<TDS_RollClassesArchive> RollClasses_Get(int itemId)
        {
            TDS_RollClassesArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_RollClasses_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of roll classes.
        /// </summary>
        public static async Task<ICollection<TDS_RollClassesArchive>> RollClasses_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_RollClassesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_RollClasses_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of roll classes.
        /// </summary>
        public static async Task<ICollection<TDS_RollClassesArchive>> RollClasses_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_RollClassesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_RollClasses_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Keyed by groupId rather than by archive or calendar, and paged like the other list
        /// methods.
        /// </summary>
        public static async Task<ICollection<TDS_RollClassesArchive>> RollClasses_ListForGroup(int groupId, int page, int pageSize)
        {
            // groupId and the page values reach the proxy in signature order, with no archive or
            // calendar argument anywhere in the call.
            ICollection<TDS_RollClassesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_RollClasses_ListForGroupAsync(groupId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Room count for one archive.
        /// </summary>
        public static async Task<int> Rooms_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Rooms_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One room row by numeric item id; Rooms_FromCode_FromCalendar is the lookup by string
        /// code.
        /// </summary>
        public static async Task<TDS_RoomsArchive> Rooms_Get(int itemId)
        {
            TDS_RoomsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Rooms_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// The public name differs from the service operation it wraps
        /// (TimetablesPublished_Room_Get_FromCodeAsync). The room is looked up by code within the
        /// archive that applies to the calendar on the given date.
        /// </summary>
        public static async Task<TDS_RoomsArchive> Rooms_FromCode_FromCalendar(int calendarId, System.DateTime date, string code)
        {
            // The proxy takes calendarId, date and code in that order, matching the parameters. A
            // null or empty code is not intercepted here.
            TDS_RoomsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Room_Get_FromCodeAsync(calendarId, date, code);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of rooms.
        /// </summary>
        public static async Task<ICollection<TDS_RoomsArchive>> Rooms_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_RoomsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Rooms_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of rooms.
        /// </summary>
        public static async Task<ICollection<TDS_RoomsArchive>> Rooms_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_RoomsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Rooms_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Returns timetable entries, not rooms, for the room on that calendar date. Unlike the
        /// string codes used elsewhere, roomCode is an int here, and it is passed through
        /// unchanged.
        /// </summary>
        public static async Task<ICollection<TDS_TimetablesArchive>> Rooms_ClassListForCalendar(int calendarId, System.DateTime date, int roomCode)
        {
            // The element type is TDS_TimetablesArchive, the same as Timetables_List, so callers
            // handle these results like timetable rows rather than room rows.
            ICollection<TDS_TimetablesArchive> result;
            // There is no page or pageSize, so every matching entry for that room and date comes
            // back in one response.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Rooms_ClassListForCalendarAsync(calendarId, date, roomCode);
            return result;
        }

        /// <summary>
        /// Count of room unavailability rows for one archive. This family has no Get by item id
        /// here.
        /// </summary>
        public static async Task<int> RoomUnavailables_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_RoomUnavailables_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of room unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_RoomUnavailablesArchive>> RoomUnavailables_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_RoomUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_RoomUnavailables_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of room unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_RoomUnavailablesArchive>> RoomUnavailables_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_RoomUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_RoomUnavailables_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Student-lesson count for one archive.
        /// </summary>
        public static async Task<int> StudentLessons_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_StudentLessons_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One student-lesson row by item id.
        /// </summary>
        public static async Task<TDS_StudentLessonsArchive> StudentLessons_Get(int itemId)
        {
            TDS_StudentLessonsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_StudentLessons_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of student lessons.
        /// </summary>
        public static async Task<ICollection<TDS_StudentLessonsArchive>> StudentLessons_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_StudentLessonsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_StudentLessons_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of student lessons.
        /// </summary>
        public static async Task<ICollection<TDS_StudentLessonsArchive>> StudentLessons_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_StudentLessonsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_StudentLessons_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Student count for one archive. Students_CountForCalendar is the calendar-keyed
        /// counterpart.
        /// </summary>
        public static async Task<int> Students_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Students_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One student row by item id.
        /// </summary>
        public static async Task<TDS_StudentsArchive> Students_Get(int itemId)
        {
            TDS_StudentsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Students_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of students.
        /// </summary>
        public static async Task<ICollection<TDS_StudentsArchive>> Students_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_StudentsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Students_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Counts by calendar and date instead of by archive, so it pairs with
        /// Students_ListForCalendar for paging through that date.
        /// </summary>
        public static async Task<int> Students_CountForCalendar(int calendarId, System.DateTime date)
        {
            // Students is the only entity in this class with a calendar-keyed count; every other
            // Count takes a tdArchiveId, or nothing in the case of TD_Count.
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Students_CountForCalendarAsync(calendarId, date);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of students, the list that Students_CountForCalendar sizes.
        /// </summary>
        public static async Task<ICollection<TDS_StudentsArchive>> Students_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_StudentsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Students_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Sends all order changes in a single call and returns the service's result. items must
        /// not be null, because ToArray runs before the request is built. The empty-array
        /// initializer is replaced by whatever the service returns.
        /// </summary>
        public static async Task<ICollection<TDS_StudentsArchive>> Students_UpdateOrders(ICollection<TDS_StudentsArchiveOrder> items)
        {
            // If the awaited call throws, this initializer never reaches the caller because the
            // exception propagates, so it does not act as a fallback value.
            ICollection<TDS_StudentsArchive> result = new TDS_StudentsArchive[] { };
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Students_UpdateOrdersAsync(items.ToArray());
            return result;
        }

        /// <summary>
        /// Counts all archives. It takes no filter, unlike every other Count method here.
        /// </summary>
        public static async Task<int> TD_Count()
        {
            // Takes no arguments at all, so the result does not depend on any calendar, group or
            // date.
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TDArchive_CountAsync();
            return result;
        }

        /// <summary>
        /// Fetches one archive record by its id.
        /// </summary>
        public static async Task<TDArchive> TD_Get(int itemId)
        {
            // Declared without an initializer and assigned only by the awaited call, like the
            // other Get wrappers.
            TDArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TDArchive_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Pages through archives with only page and pageSize; no group or calendar narrows the
        /// set.
        /// </summary>
        public static async Task<ICollection<TDArchive>> TD_List(int page, int pageSize)
        {
            ICollection<TDArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TDArchive_ListAsync(page, pageSize);
            return result;
        }

        /// <summary>
        /// Returns file details for all published archives, unpaged. Its element type differs from
        /// the TDArchive returned by TD_List.
        /// </summary>
        public static async Task<ICollection<TDS_SystemPublishedFileDetails>> TD_ListAll()
        {
            // No paging arguments, so the whole set comes back in one response.
            ICollection<TDS_SystemPublishedFileDetails> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TDArchive_ListAllAsync();
            return result;
        }

        /// <summary>
        /// Archives for one group, paged. The same parameter name appears in Days_ListForGroup and
        /// RollClasses_ListForGroup, but each calls a different service operation.
        /// </summary>
        public static async Task<ICollection<TDArchive>> TD_ListForGroup(int groupId, int page, int pageSize)
        {
            ICollection<TDArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TDArchive_ListForGroupAsync(groupId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Keyed by tdfId rather than by archive group or calendar.
        /// </summary>
        public static async Task<ICollection<TDArchive>> TD_ListForTDF(int tdfId, int page, int pageSize)
        {
            // tdfId and the page values go to the proxy unchanged.
            ICollection<TDArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TDArchive_ListForTDFAsync(tdfId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Returns the service's message as a string; the "" initializer is always overwritten by
        /// the call result.
        /// </summary>
        public static async Task<string> TD_CheckOverlap(int archiveGroupId, ICollection<System.DateTime> startDates) 
        {
            // startDates is needed before the request is built. A null collection makes Select
            // throw ArgumentNullException after the client was created, and the using still
            // disposes it.
            string result = "";
            // Each DateTime becomes a DateTimeOffset through its constructor. A Utc value gets
            // offset +00:00, while Local or Unspecified values take the machine's local offset, so
            // 08:00 Unspecified on a machine at +10:00 is sent as 08:00 +10:00; DateTime.MinValue
            // east of UTC throws ArgumentOutOfRangeException. The projection is lazy, so it runs
            // when the proxy enumerates it. No other method in this class converts dates.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TD_CheckOverlapAsync(archiveGroupId, startDates.Select(a => new System.DateTimeOffset(a)));
            return result;
        }

        /// <summary>
        /// The return is inside the using, so the client is disposed only after the awaited call
        /// finishes.
        /// </summary>
        public static async Task<bool> TD_Blocked(int archiveGroupId, System.DateTime startDate)
        {
            // startDate is sent as a plain DateTime, unlike TD_CheckOverlap, which converts its
            // dates to DateTimeOffset. The flag comes back exactly as the service returned it.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                return await client.GetClient().TimetablesPublished_TDArchive_BlockedAsync(archiveGroupId, startDate);            
        }

        /// <summary>
        /// Builds the publish info from only StartDate and Comment, with no file data, and returns
        /// just the Id of the record the service returns.
        /// </summary>
        public static async Task<int> TD_Add(int tdArchiveId, int archiveGroupId, System.DateTime startDate, string comment)
        {
            // tdArchiveId is sent alongside archiveGroupId, unlike TD_Publish, which takes only
            // the group. Version and Data stay at their defaults on the info object. Reading ID
            // from the awaited record means a null record would throw NullReferenceException after
            // the call itself succeeded.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                return (await client.GetClient().TimetablesPublished_TDArchive_AddAsync(tdArchiveId, archiveGroupId, new PublishedTimetableInfo() { StartDate = startDate, Comment = comment })).ID;
        }

        /// <summary>
        /// Sends the whole TDArchive object. There is no return value, so failures surface only as
        /// exceptions.
        /// </summary>
        public static async Task TD_Update(TDArchive tdArchive)
        {
            // The object is handed to the proxy as is, without copying or validation, so a null
            // tdArchive is forwarded rather than rejected here.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                await client.GetClient().TimetablesPublished_TDArchive_UpdateAsync(tdArchive);
        }

        /// <summary>
        /// Uploads a new file. The bytes and name travel together in a DataPackage inside the
        /// publish info, along with fileVersion. Only the new record's Id is returned.
        /// </summary>
        public static async Task<int> TD_Publish(int archiveGroupId, byte[] fileData, string fileName, FileVersion fileVersion, System.DateTime startDate, string comment)
        {
            // fileData, fileName and fileVersion are placed into the info object without null or
            // length checks, leaving rejection to the service. As in TD_Add, ID is read from the
            // awaited record, so a null record throws NullReferenceException.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                return (await client.GetClient().TimetablesPublished_TDArchive_PublishAsync(archiveGroupId, new PublishedTimetableInfo()
                {
                    StartDate = startDate,
                    Comment = comment,
                    Data = new DataPackage
                    {                        
                        Name = fileName,
                        Data = fileData
                    },
                    Version = fileVersion
                })).ID;
        }

        /// <summary>
        /// Publishes a file already held by the service. Only file.Id is sent, so the other fields
        /// of file are ignored. file must not be null.
        /// </summary>
        public static async Task<int> TD_PublishExisting(int archiveGroupId, TDS_SystemFileDetails file, System.DateTime startDate, string comment)
        {
            // file.ID is read while the arguments are built, after the client has been created, so
            // a null file throws NullReferenceException and the using still disposes the client.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                return (await client.GetClient().TimetablesPublished_TDArchive_PublishExistingAsync(archiveGroupId, file.ID, new PublishedTimetableInfo()
                {
                    StartDate = startDate,
                    Comment = comment
                })).ID;
        }

        /// <summary>
        /// Same payload as TD_Publish plus overwriteName. That name is passed separately from
        /// fileName, so the stored name and the name being replaced can differ.
        /// </summary>
        public static async Task<int> TD_PublishOverwrite(int archiveGroupId, string overwriteName, byte[] fileData, string fileName, FileVersion fileVersion, System.DateTime startDate, string comment)
        {
            // overwriteName sits between archiveGroupId and the info object in the proxy call,
            // mirroring its second position in this method's parameters. fileName and
            // overwriteName are both strings, so the compiler cannot catch them swapped at a call
            // site.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                return (await client.GetClient().TimetablesPublished_TDArchive_PublishOverwriteAsync(archiveGroupId, overwriteName, new PublishedTimetableInfo()
                {
                    StartDate = startDate,
                    Comment = comment,
                    Data = new DataPackage
                    {
                        Name = fileName,
                        Data = fileData
                    },
                    Version = fileVersion
                })).ID;
        }

        /// <summary>
        /// Combines the existing-file and overwrite forms: it sends file.Id and overwriteName with
        /// no file bytes.
        /// </summary>
        public static async Task<int> TD_PublishExistingOverwrite(int archiveGroupId, string overwriteName, TDS_SystemFileDetails file, System.DateTime startDate, string comment)
        {
            // The proxy takes archiveGroupId, file ID, overwriteName and then the info object.
            // overwriteName and comment are both strings, so passing them in each other's places
            // would still compile.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                return (await client.GetClient().TimetablesPublished_TDArchive_PublishExistingOverwriteAsync(archiveGroupId, file.ID, overwriteName, new PublishedTimetableInfo()
                {
                    StartDate = startDate,
                    Comment = comment
                })).ID;
        }

        /// <summary>
        /// Resolves the archive current for an archive group on the date. CurrentArchiveTD does the
        /// same by calendar instead of by group.
        /// </summary>
        public static async Task<TDArchive> TD_Current(int archiveGroupId, System.DateTime date)
        {
            // The archive comes straight back from the proxy; whether a date with no archive in
            // force yields null or an exception is left to the service.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                return await client.GetClient().TimetablesPublished_TDArchive_CurrentAsync(archiveGroupId, date);
        }

        /// <summary>
        /// Calendar-based counterpart of TD_Current.
        /// </summary>
        public static async Task<TDArchive> CurrentArchiveTD(int calendarId, System.DateTime date)
        {
            // Wraps the CurrentTimetableArchive operation, whose name does not follow the
            // TDArchive_ prefix used by the other archive calls.
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                return await client.GetClient().TimetablesPublished_CurrentTimetableArchiveAsync(calendarId, date);
        }

        /// <summary>
        /// Teacher count for one archive.
        /// </summary>
        public static async Task<int> Teachers_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Teachers_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One teacher row by item id. GetSingleTeacherArchiveData takes a teacherId and returns a
        /// different type.
        /// </summary>
        public static async Task<TDS_TeachersArchive> Teachers_Get(int itemId)
        {
            TDS_TeachersArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Teachers_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of teachers.
        /// </summary>
        public static async Task<ICollection<TDS_TeachersArchive>> Teachers_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_TeachersArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Teachers_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of teachers.
        /// </summary>
        public static async Task<ICollection<TDS_TeachersArchive>> Teachers_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_TeachersArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Teachers_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Count of teacher unavailability rows for one archive. This family has no item-level Get
        /// here.
        /// </summary>
        public static async Task<int> TeacherUnavailables_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TeacherUnavailables_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of teacher unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_TeacherUnavailablesArchive>> TeacherUnavailables_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_TeacherUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TeacherUnavailables_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of teacher unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_TeacherUnavailablesArchive>> TeacherUnavailables_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_TeacherUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TeacherUnavailables_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Count of teacher yard-duty unavailability rows for one archive, again without an
        /// item-level Get.
        /// </summary>
        public static async Task<int> TeacherYardDutyUnavailables_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TeacherYardDutyUnavailables_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of teacher yard-duty unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_TeacherYardDutyUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TeacherYardDutyUnavailables_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of teacher yard-duty unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_TeacherYardDutyUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TeacherYardDutyUnavailables_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Timeframe count for one archive. The element type for this family is TimeframeArchive,
        /// without the TDS_ prefix used elsewhere.
        /// </summary>
        public static async Task<int> Timeframes_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timeframes_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// The singular name matches the service operation (Timeframe_GetAsync), unlike the plural
        /// Count and List methods beside it.
        /// </summary>
        public static async Task<TimeframeArchive> Timeframe_Get(int itemId)
        {
            TimeframeArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timeframe_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of timeframes.
        /// </summary>
        public static async Task<ICollection<TimeframeArchive>> Timeframes_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TimeframeArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timeframes_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of timeframes.
        /// </summary>
        public static async Task<ICollection<TimeframeArchive>> Timeframes_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TimeframeArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timeframes_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Timetable-edit count for one archive.
        /// </summary>
        public static async Task<int> TimetableEdits_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TimetableEdits_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One timetable-edit row by item id.
        /// </summary>
        public static async Task<TDS_TimetableEditsArchive> TimetableEdits_Get(int itemId)
        {
            TDS_TimetableEditsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TimetableEdits_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of timetable edits.
        /// </summary>
        public static async Task<ICollection<TDS_TimetableEditsArchive>> TimetableEdits_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_TimetableEditsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TimetableEdits_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of timetable edits.
        /// </summary>
        public static async Task<ICollection<TDS_TimetableEditsArchive>> TimetableEdits_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_TimetableEditsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_TimetableEdits_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Count of unscheduled-duty rows for one archive.
        /// </summary>
        public static async Task<int> UnscheduledDuties_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_UnscheduledDuties_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One unscheduled-duty row by item id.
        /// </summary>
        public static async Task<TDS_UnscheduledDutiesArchive> UnscheduledDuties_Get(int itemId)
        {
            TDS_UnscheduledDutiesArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_UnscheduledDuties_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of unscheduled duties.
        /// </summary>
        public static async Task<ICollection<TDS_UnscheduledDutiesArchive>> UnscheduledDuties_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_UnscheduledDutiesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_UnscheduledDuties_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of unscheduled duties.
        /// </summary>
        public static async Task<ICollection<TDS_UnscheduledDutiesArchive>> UnscheduledDuties_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_UnscheduledDutiesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_UnscheduledDuties_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Yard-duty count for one archive.
        /// </summary>
        public static async Task<int> YardDuties_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDuties_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One yard-duty row by item id.
        /// </summary>
        public static async Task<TDS_YardDutiesArchive> YardDuties_Get(int itemId)
        {
            TDS_YardDutiesArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDuties_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of yard duties.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutiesArchive>> YardDuties_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_YardDutiesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDuties_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of yard duties.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutiesArchive>> YardDuties_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_YardDutiesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDuties_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Yard-duty-area count for one archive.
        /// </summary>
        public static async Task<int> YardDutyAreas_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutyAreas_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One yard-duty-area row by item id.
        /// </summary>
        public static async Task<TDS_YardDutyAreasArchive> YardDutyAreas_Get(int itemId)
        {
            TDS_YardDutyAreasArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutyAreas_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of yard-duty areas.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutyAreasArchive>> YardDutyAreas_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_YardDutyAreasArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutyAreas_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of yard-duty areas.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutyAreasArchive>> YardDutyAreas_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_YardDutyAreasArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutyAreas_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Count of yard-duty-area unavailability rows for one archive. No item-level Get exists
        /// for this family here.
        /// </summary>
        public static async Task<int> YardDutyAreaUnavailables_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutyAreaUnavailables_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of yard-duty-area unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutyAreaUnavailablesArchive>> YardDutyAreaUnavailables_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_YardDutyAreaUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutyAreaUnavailables_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of yard-duty-area unavailability rows.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutyAreaUnavailablesArchive>> YardDutyAreaUnavailables_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_YardDutyAreaUnavailablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutyAreaUnavailables_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Yard-duty-session count for one archive.
        /// </summary>
        public static async Task<int> YardDutySessions_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutySessions_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One yard-duty-session row by item id.
        /// </summary>
        public static async Task<TDS_YardDutySessionsArchive> YardDutySessions_Get(int itemId)
        {
            TDS_YardDutySessionsArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutySessions_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of yard-duty sessions.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutySessionsArchive>> YardDutySessions_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_YardDutySessionsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutySessions_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of yard-duty sessions.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutySessionsArchive>> YardDutySessions_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_YardDutySessionsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutySessions_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Unlike Periods_ListForDay, this takes calendarId and date rather than an archive id. It
        /// returns the full list unpaged.
        /// </summary>
        public static async Task<ICollection<TDS_YardDutySessionsArchive>> YardDutySessions_ListForDay(int calendarId, System.DateTime date, int dayId)
        {
            // calendarId and date select the archive on the service side, and dayId narrows the
            // result within it; all three pass through unchanged.
            ICollection<TDS_YardDutySessionsArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YardDutySessions_ListForDayAsync(calendarId, date, dayId);
            return result;
        }

        /// <summary>
        /// Year-level count for one archive. Its element type is the singular TDS_YearLevelArchive.
        /// </summary>
        public static async Task<int> YearLevels_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YearLevels_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One year-level row by item id.
        /// </summary>
        public static async Task<TDS_YearLevelArchive> YearLevels_Get(int itemId)
        {
            TDS_YearLevelArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YearLevels_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of year levels.
        /// </summary>
        public static async Task<ICollection<TDS_YearLevelArchive>> YearLevels_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_YearLevelArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YearLevels_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// Calendar-and-date page of year levels.
        /// </summary>
        public static async Task<ICollection<TDS_YearLevelArchive>> YearLevels_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize)
        {
            ICollection<TDS_YearLevelArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_YearLevels_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Timetable-entry count for one archive.
        /// </summary>
        public static async Task<int> Timetables_Count(int tdArchiveId)
        {
            int result = 0;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timetables_CountAsync(tdArchiveId);
            return result;
        }

        /// <summary>
        /// One timetable entry by item id.
        /// </summary>
        public static async Task<TDS_TimetablesArchive> Timetables_Get(int itemId)
        {
            TDS_TimetablesArchive result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timetables_GetAsync(itemId);
            return result;
        }

        /// <summary>
        /// Archive-keyed page of timetable entries, with no day filter; Timetables_List_ForDay adds
        /// one.
        /// </summary>
        public static async Task<ICollection<TDS_TimetablesArchive>> Timetables_List(int tdArchiveId, int page, int pageSize)
        {
            ICollection<TDS_TimetablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timetables_ListAsync(tdArchiveId, page, pageSize);
            return result;
        }

        /// <summary>
        /// dayCode is a string code here, whereas Periods_ListForDay takes an int dayId.
        /// </summary>
        public static async Task<ICollection<TDS_TimetablesArchive>> Timetables_List_ForDay(int tdArchiveId, string dayCode, int page, int pageSize)
        {
            // dayCode goes to the service as is; a null or empty code is not intercepted, so its
            // effect is the service's decision.
            ICollection<TDS_TimetablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timetables_List_ForDayAsync(tdArchiveId, dayCode, page, pageSize);
            return result;
        }

        public static async Task<ICollection<TDS_TimetablesArchive>> Timetables_ListForCalendar(int calendarId, System.DateTime date, int page, int pageSize) 
        {
            // Calendar-and-date page of timetable entries with no day filter.
            ICollection<TDS_TimetablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timetables_ListForCalendarAsync(calendarId, date, page, pageSize);
            return result;
        }

        /// <summary>
        /// Combines the calendar-date lookup with a day code filter, and is paged.
        /// </summary>
        public static async Task<ICollection<TDS_TimetablesArchive>> Timetables_ListForCalendarAndDay(int calendarId, System.DateTime date, string dayCode, int page, int pageSize)
        {
            // The proxy receives calendarId, date, dayCode, page and pageSize in that order,
            // matching the parameters.
            ICollection<TDS_TimetablesArchive> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_Timetables_ListForCalendarAndDayAsync(calendarId, date, dayCode, page, pageSize);
            return result;
        }        

        /// <summary>
        /// The service returns string keys, which are converted to int archive keys here. A key
        /// that is not an integer makes int.Parse throw FormatException. Two keys that parse to the
        /// same number, such as "01" and "1", make ToDictionary throw ArgumentException.
        /// </summary>
        public static async Task<IDictionary<int, DateTimeDateTimeNullableTuple>> GetArchiveRanges(int calendarId)
        {
            // The dictionary returned is the one built by ToDictionary, not the proxy's own
            // object, so changes the caller makes do not touch the proxy's result.
            IDictionary<int, DateTimeDateTimeNullableTuple> result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = (await client.GetClient().TimetablesPublished_GetArchiveRangesAsync(calendarId)).ToDictionary(a => int.Parse(a.Key), b => b.Value);
            return result;
        }

        /// <summary>
        /// GetBaseArchiveData and GetBaseArchiveDataAll call different service operations with
        /// identical arguments. Any difference between their results is decided by the service.
        /// </summary>
        public static async Task<BaseArchiveData> GetBaseArchiveData(int calendarId, System.DateTime selectedDate)
        {
            // Same result type as the teacher, student and replacement variants below, which
            // differ only in the service operation called and the extra code argument.
            BaseArchiveData result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GetBaseArchiveDataAsync(calendarId, selectedDate);
            return result;
        }

        public static async Task<BaseArchiveData> GetBaseArchiveDataAll(int calendarId, System.DateTime selectedDate)
        {
            // Same arguments as GetBaseArchiveData, in the same order, sent to the All operation
            // instead.
            BaseArchiveData result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GetBaseArchiveDataAllAsync(calendarId, selectedDate);
            return result;
        }

        /// <summary>
        /// Teacher-scoped form, filtered by teacherCode. The Student and Replacement variants below
        /// follow the same shape with their own service operations.
        /// </summary>
        public static async Task<BaseArchiveData> GetBaseArchiveDataForTeacher(int calendarId, System.DateTime selectedDate, string teacherCode)
        {
            // teacherCode is forwarded as given, with no trimming or null check.
            BaseArchiveData result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GetBaseArchiveDataForTeacherAsync(calendarId, selectedDate, teacherCode);
            return result;
        }

        /// <summary>
        /// Student-scoped counterpart of GetBaseArchiveDataForTeacher; studentCode is forwarded
        /// unchanged.
        /// </summary>
        public static async Task<BaseArchiveData> GetBaseArchiveDataForStudent(int calendarId, System.DateTime selectedDate, string studentCode)
        {
            BaseArchiveData result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GetBaseArchiveDataForStudentAsync(calendarId, selectedDate, studentCode);
            return result;
        }

        /// <summary>
        /// Same signature as GetBaseArchiveDataForTeacher but calls the replacement operation.
        /// Swapping the two would silently return different data.
        /// </summary>
        public static async Task<BaseArchiveData> GetReplacementArchiveDataForTeacher(int calendarId, System.DateTime selectedDate, string teacherCode)
        {
            // Both codes and dates pass straight through; this wrapper does not merge or compare
            // its result with the base data.
            BaseArchiveData result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GetReplacementArchiveDataForTeacherAsync(calendarId, selectedDate, teacherCode);
            return result;
        }

        /// <summary>
        /// Student-scoped replacement read with the same signature as GetBaseArchiveDataForStudent,
        /// so the two differ only in which service operation is called.
        /// </summary>
        public static async Task<BaseArchiveData> GetReplacementArchiveDataForStudent(int calendarId, System.DateTime selectedDate, string studentCode)
        {
            BaseArchiveData result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GetReplacementArchiveDataForStudentAsync(calendarId, selectedDate, studentCode);
            return result;
        }

        /// <summary>
        /// Returns BaseTeacherArchiveData, a different type from BaseArchiveData, selected by
        /// calendar and date with no teacher code.
        /// </summary>
        public static async Task<BaseTeacherArchiveData> GetBaseTeacherArchiveData(int calendarId, System.DateTime selectedDate)
        {
            BaseTeacherArchiveData result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GetBaseTeacherArchiveDataAsync(calendarId, selectedDate);
            return result;
        }

        /// <summary>
        /// Keyed by teacherId alone, with no calendar or date.
        /// </summary>
        public static async Task<SingleTeacherArchiveData> GetSingleTeacherArchiveData(int teacherId)
        {
            // The single teacherId is the only input, so no date picks the archive; which archive
            // the data comes from is up to the service.
            SingleTeacherArchiveData result;
            using (ServicesClient<BrataZo.Services.TimetablesPublishedClient> client = new ServicesClient<TimetablesPublishedClient>())
                result = await client.GetClient().TimetablesPublished_GetSingleTeacherArchiveDataAsync(teacherId);
            return result;
        }
    }
}
