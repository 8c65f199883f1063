/*
 * Builds the comma-separated export texts for one calendar and date, and returns them keyed by
 * file name. GetGeneralAccessFiles picks one archive, then awaits one builder per file in a fixed
 * order. Each builder in this file opens its own context and filters one archive table by archive
 * ID. It writes a header line, then one row per record, with every value passed through
 * AddDoubleQuote. The calendar-specific builders depend on static data filled by LoadBaseData, so
 * the order of calls here must be kept. Lines end with a single "\n". Header fields are joined by
 * a comma with spaces around it, and data fields by a bare comma.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        /// <summary>
        /// Builds every export text and returns them keyed by file name. Each name can be added
        /// only once, because Dictionary.Add throws on a repeated key. The archive-based files need
        /// only archiveId. The calendar-specific files read the static fields, so they must come
        /// after LoadBaseData.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetGeneralAccessFiles(int calendarId, DateTime selectedDate, int requestorId)
        {
            // Each builder is awaited before its Add, so the builders never run at the same time
            // and each context is closed before the next one opens.
            Dictionary<string, string> filesData = new Dictionary<string, string>();
            // Only the first archive returned by GetValidArchives for this calendar and date is
            // used. Its order decides which archive feeds every archive-based file below.
            int archiveId = (await (TDArchiveData.GetValidArchives(calendarId, selectedDate, new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false), false)).FirstOrDefaultAsync()).ID;

            //archiveCommon  File
            filesData.Add("NClassCF", await GetNClassCF(archiveId));
            filesData.Add("NCorsDet", await GetNCorsDet(archiveId));
            filesData.Add("NDayNames", await GetNDayNames(archiveId));
            filesData.Add("NMeeting", await GetNMeeting(archiveId));
            filesData.Add("NParamTT", await GetNParamTT(archiveId));
            filesData.Add("NPupils", await GetNPupils(archiveId));
            filesData.Add("NRClassCF", await GetNRClassCF(archiveId));
            filesData.Add("NRoomCF", await GetNRoomCF(archiveId));
            // NSchoolName is the only file in the archive group that is built from requestorId
            // rather than archiveId.
            filesData.Add("NSchoolName", await GetNSchoolName(requestorId));
            filesData.Add("NStudClass", await GetNStudClass(archiveId));
            filesData.Add("NStudTT", await GetNStudTT(archiveId));
            filesData.Add("NTeachCF", await GetNTeachCF(archiveId));
            filesData.Add("NTRTimeT", await GetNTRTimeT(archiveId));
            filesData.Add("NUnavail", await GetNUnavail(archiveId));
            filesData.Add("NUnSched", await GetNUnSched(archiveId));
            filesData.Add("NYarDuty", await GetNYarDuty(archiveId));

            //calendarSpecific File
            await LoadBaseData(calendarId, selectedDate, requestorId);

            // The calendar-specific builders get both calendarId and archiveId. Some await
            // database work, while NETeachCF, NETRTimeT, NRoomCh, NStudCh, NTeachType and NYarddty
            // return their text synchronously.
            filesData.Add("NActivity", await GetNActivity(calendarId, archiveId));
            filesData.Add("NCanLess", await GetNCanLess(calendarId, archiveId));
            filesData.Add("NETeachCF", GetNETeachCF(calendarId, selectedDate, archiveId, requestorId));
            filesData.Add("NETRTimeT", GetNETRTimeT(calendarId, selectedDate, archiveId, requestorId));
            // GetNParams takes no arguments, so its text can only come from state already set when
            // this line runs.
            filesData.Add("NParams", GetNParams());
            filesData.Add("NRoomCh", GetNRoomCh(calendarId, selectedDate, archiveId, requestorId));
            filesData.Add("NStudAct", await GetNStudAct(calendarId, selectedDate, archiveId, requestorId));
            filesData.Add("NStudCh", GetNStudCh(calendarId, selectedDate, archiveId, requestorId));
            filesData.Add("NTeachCh", await GetNTeachCh(calendarId, selectedDate, archiveId, requestorId));
            filesData.Add("NTeachType", GetNTeachType(calendarId, archiveId));
            // "NYarddty" and "NYarDuty" are different strings, so both keys fit in the dictionary
            // without Add throwing.
            filesData.Add("NYarddty", GetNYarddty(calendarId, selectedDate, archiveId, requestorId));
            filesData.Add("NYDActivity", await GetNYDActivity(calendarId, selectedDate, archiveId, requestorId));

            // The bulletin text is built last and needs no archive ID.
            filesData.Add("NBulletn", await GetNBulletn(calendarId, selectedDate, requestorId));
            // When every step succeeds, the dictionary holds 29 entries: 16 archive-based, 12
            // calendar-specific and the bulletin.
            return filesData;
        }

        /// <summary>
        /// Writes one row per archived course: course code, course name and the code of the
        /// course's faculty.
        /// </summary>
        private static async Task<string> GetNCorsDet(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // No OrderBy is applied, so rows come out in whatever order the database returns
                // them.
                var corses = await db.Archive_Corses.Where(c => c.Archive_TDID == archiveId).ToArrayAsync();

                result.Append("\"Course Code\" , \"Course Name\" , \"Faculty Code\"");
                // Every line, the header included, ends with a bare "\n" and not "\r\n".
                result.Append("\n");
                foreach (var item in corses)
                {
                    // The faculty code comes through the course's Archive_Faculty navigation. It
                    // is read inside the using block while the context is still open.
                    result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(item.Name) + "," + AddDoubleQuote(item.Archive_Faculty.Code));
                    result.Append("\n");
                }
                // When the archive has no courses, the text is only the header line and its
                // newline.
                return result.ToString();
            }
        }

        /// <summary>
        /// Writes one row per archived meeting with nine fields, in the same order as the header.
        /// </summary>
        private static async Task<string> GetNMeeting(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                var meetings = await db.Archive_Meetings.Where(ad => ad.Archive_TDID == archiveId).ToArrayAsync();

                result.Append("\"Date\" ,\"Time\" , \"Duration\" , \"Staff\" , \"Start Time\" , \"Finish Time\" , \"Total Students\" , \"Comments\" , \"Meeting Name\" ");
                result.Append("\n");
                foreach (DBData.Primary.Model.Archive_Meeting m in meetings)
                {
                    // Note fills the Comments column and Name fills the Meeting Name column. The
                    // other properties map to the header names in order.
                    result.Append(AddDoubleQuote(m.DateMeet) + "," + AddDoubleQuote(m.Time) + "," + AddDoubleQuote(m.Duration) + "," + AddDoubleQuote(m.Staff) + "," + AddDoubleQuote(m.StartTime) + "," + AddDoubleQuote(m.FinishTime) + "," + AddDoubleQuote(m.TotalStudents) + "," + AddDoubleQuote(m.Note) + "," + AddDoubleQuote(m.Name));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Lists the archive's timeframes as number, abbreviation and title.
        /// </summary>
        private static async Task<string> GetNParamTT(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // There is no ordering, so rows are not sorted by Order unless the database
                // returns them that way.
                var timeFrames = await db.Archive_Timeframes.Where(tf => tf.Archive_TDID == archiveId).ToArrayAsync();
                result.Append("\"Time-frame No\" ,\"Time-frame Abbr\" , \"Time-frame Title\"");
                result.Append("\n");
                foreach (var item in timeFrames)
                {
                    // Order is the time-frame number column. It is turned into a string so it can
                    // go through AddDoubleQuote like the other fields.
                    result.Append(AddDoubleQuote(item.Order.ToString()) + "," + AddDoubleQuote(item.Abbreviation) + "," + AddDoubleQuote(item.Name));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Pairs each archived student with a roll class, writing student code and roll-class code
        /// under the Student Code and Room Code headers.
        /// </summary>
        private static async Task<string> GetNStudClass(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                var studentRollClasses = await db.Archive_StudentRollClasses.Where(src => src.Archive_TDID == archiveId).ToArrayAsync();

                result.Append("\"Student Code\" , \"Room Code\" , \"Room Name\"");
                result.Append("\n");
                foreach (var item in studentRollClasses)
                {
                    // The third column is appended as an empty string, so each row ends with a
                    // comma and no value after it.
                    result.Append(AddDoubleQuote(item.Archive_Student.Code) + "," + AddDoubleQuote(item.Archive_RollClass.Code) + "," + "");
                    result.Append("\n");
                }

                return result.ToString();
            }
        }

        /// <summary>
        /// Writes one row per student timeframe entry: student code, timeframe number and
        /// abbreviation, course code and name, table, and a 0/1 state.
        /// </summary>
        private static async Task<string> GetNStudTT(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // Each row reads three navigations from the same record: Archive_Student,
                // Archive_Timeframe and Archive_Course.
                var studentTimeFrames = await db.Archive_StudentTimeframes.Where(stfa => stfa.Archive_TDID == archiveId).ToArrayAsync();
                result.Append("\"Student Code\" , \"Time-frame No\" , \"Time-frame Abbr\" , \"Course Code\" , Course Name\" , \"Table\" , \"State\"");
                result.Append("\n");
                foreach (var item in studentTimeFrames)
                {
                    // State writes "1" only when it is true. Any other value gives "0".
                    result.Append(AddDoubleQuote(item.Archive_Student.Code) + "," + AddDoubleQuote(item.Archive_Timeframe.Order.ToString()) + "," + AddDoubleQuote(item.Archive_Timeframe.Abbreviation) + "," + AddDoubleQuote(item.Archive_Course.Code) + "," + AddDoubleQuote(item.Archive_Course.Name) + "," + AddDoubleQuote(item.Table) + "," + AddDoubleQuote(item.State == true ? "1" : "0"));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Writes one row per faculty role, not per teacher. A staff member with two roles in the
        /// archive gives two rows with the same teacher code.
        /// </summary>
        private static async Task<string> GetNTeachCF(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // Faculty roles are selected through their roll class's archive ID rather than a
                // field of their own.
                var facultyRoles = await db.Archive_FacultyRoles.Where(fr => fr.Archive_RollClass.Archive_TDID == archiveId).ToArrayAsync();

                result.Append("\"Teacher Code\" , \"Teacher Name\" , \"Room Code\" , \"Faculty Code\" , \"FTE\"");
                result.Append("\n");
                foreach (var item in facultyRoles)
                {
                    // Teacher Name is family name, a space, then first name, the same order as the
                    // student file.
                    result.Append(AddDoubleQuote(item.Archive_Staff.Code) + "," + AddDoubleQuote(item.Archive_Staff.FamilyName + " " + item.Archive_Staff.FirstName) + "," + AddDoubleQuote(item.Archive_RollClass.Code) + "," + AddDoubleQuote(item.Code) + "," + AddDoubleQuote(item.FTE.ToString()));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// The output matches NParamTT except for the header. Here the first separator is " , ",
        /// while NParamTT has " ," after Time-frame No.
        /// </summary>
        private static async Task<string> GetNTRTimeT(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // This reads the same timeframe rows and columns as GetNParamTT, written under a
                // different file name.
                var timeFrames = await db.Archive_Timeframes.Where(tf => tf.Archive_TDID == archiveId).ToArrayAsync();
                result.Append("\"Time-frame No\" , \"Time-frame Abbr\" , \"Time-frame Title\"");
                result.Append("\n");
                foreach (var item in timeFrames)
                {
                    result.Append(AddDoubleQuote(item.Order.ToString()) + "," + AddDoubleQuote(item.Abbreviation) + "," + AddDoubleQuote(item.Name));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Writes one row per staff unavailability in this archive: teacher code, timeframe number
        /// and timeframe abbreviation.
        /// </summary>
        private static async Task<string> GetNUnavail(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // The join limits unavailabilities to timeframes that belong to this archive.
                var timeFrames = await (from u in db.Archive_Unavailabilities
                                        join tf in db.Archive_Timeframes
                                        on u.Archive_TimeframeID equals tf.ID
                                        where tf.Archive_TDID == archiveId
                                        select u).ToListAsync();

                result.Append("\"Teacher Code\" , \"Time-frame No\" , \"Time-frame Abbr\"");
                result.Append("\n");
                foreach (var item in timeFrames)
                {
                    result.Append(AddDoubleQuote(item.Archive_Staff.Code) + "," + AddDoubleQuote(item.Archive_Timeframe.Order.ToString()) + "," + AddDoubleQuote(item.Archive_Timeframe.Abbreviation));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Uses the same three columns as the unavailability file, filled from unscheduled entries
        /// instead.
        /// </summary>
        private static async Task<string> GetNUnSched(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {

                // The join limits unscheduled entries to this archive's timeframes, in the same
                // way as the unavailability file.
                var timeFrames = await (from u in db.Archive_Unscheduleds
                                        join tf in db.Archive_Timeframes
                                        on u.Archive_TimeframeID equals tf.ID
                                        where tf.Archive_TDID == archiveId
                                        select u).ToListAsync();

                result.Append("\"Teacher Code\" , \"Time-frame No\" , \"Time-frame Abbr\"");
                result.Append("\n");
                foreach (var item in timeFrames)
                {
                    result.Append(AddDoubleQuote(item.Archive_Staff.Code) + "," + AddDoubleQuote(item.Archive_Timeframe.Order.ToString()) + "," + AddDoubleQuote(item.Archive_Timeframe.Abbreviation));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Writes the archive's yard duties as the duty's Code under Staff Code, followed by unit
        /// code and shift.
        /// </summary>
        private static async Task<string> GetNYarDuty(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // Despite its name, timeFrames holds yard-duty rows and not timeframes.
                var timeFrames = await db.Archive_YardDuties.Where(yd => yd.Archive_TDID == archiveId).ToListAsync();

                result.Append("\"Staff Code\" , \"Unit Code\" , \"Shift\"");
                result.Append("\n");
                foreach (var item in timeFrames)
                {
                    result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(item.UnitCode) + "," + AddDoubleQuote(item.Shift));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Returns the helper's text as it is. No header or newline is added here.
        /// </summary>
        private static async Task<string> GetNActivity(int calenderID, int archiveId)
        {
            // Reads CalActivities, which LoadBaseData sets for this calendar.
            return await CalActivities.TeacherActivities.GetTeacherActivitiesCodeNumbersAsGeneralAccess(calenderID, archiveId);
        }

        /// <summary>
        /// Select(i =&gt; i) keeps every item in its order, and Where then filters on TimeframeID.
        /// For example, entries with TimeframeIDs 4, null and 9 leave two entries.
        /// </summary>
        private static async Task<string> GetNCanLess(int calenderID, int archiveId)
        {
            // The selector keeps only cannot-teach entries that have a TimeframeID. Entries
            // without one are left out of the file.
            return await TeacherData.TeacherCannotTeaches.GetTeacherCannotTeachCodeNumbersAsGeneralAccess(calenderID, am => am.Select(i => i).Where(i => i.item.TimeframeID.HasValue).ToList(), archiveId);
        }

    }
}
