/*
 * Builds comma-separated text files from the archive tables and the daily data, with one method
 * per file. Each archive method opens its own TDSContext, loads every row whose Archive_TDID
 * matches the archive, and writes a header line followed by one row per record. GetNSchoolName
 * works differently: it takes the school from the requesting user. GetNETeachCF runs no query of
 * its own. It joins the shared static fields, so they must be set before it is called.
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
        /// These fields are filled by LoadBaseData and read by the calendar-specific builders. They
        /// are static, so every call through this class shares them.
        /// </summary>
        private static IEnumerable<SelteRia.Model.TDArchive.TimeframeArchive> Timeframes;
        private static SelteRia.Model.Daily.BaseTeacherDOData TeacherData;
        private static SelteRia.Model.Daily.BaseEmergencyTeacherDOData EmergencyTeacherData;
        private static SelteRia.Model.TDArchive.BaseArchiveData BaseData;
        private static SelteRia.Model.TDArchive.BaseTeacherArchiveData TeacherArchiveData;
        private static SelteRia.Model.Daily.BaseRoomDOData RoomData;
        private static IEnumerable<SelteRia.Model.Daily.TeacherDetail> TeacherList;
        private static SelteRia.Model.Daily.BaseStudentDOData StudentData;
        private static IEnumerable<SelteRia.Model.TDArchive.TDS_StudentsArchive> StudentsList;
        private static SelteRia.Model.Daily.BaseReasonData ReasonData;
        private static SelteRia.Model.Daily.CalendarActivityBundle CalActivities;
        private static IEnumerable<SelteRia.Model.Daily.EmergencyTeacher> EmergencyTeacherList;
        
        /// <summary>
        /// Every archive file follows the same layout: one header line, then one row per record in
        /// query order, each row ending in "\n". An archive with no records gives the header line
        /// alone.
        /// </summary>
        private static async Task<string> GetNClassCF(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            // The context is created and disposed inside each call. The result is built from the
            // loaded array, so it no longer needs the context once it is returned.
            using (var db = new DBData.Primary.TDSContext())
            {
                // No OrderBy is applied, so rows come out in whatever order the database returns
                // them.
                var rollClasses = await db.Archive_RollClasses.Where(rc => rc.Archive_TDID == archiveId).ToArrayAsync();
                // The header puts spaces around its comma, but data rows use a bare comma. A
                // consumer that splits the header must allow for the spaces.
                result.Append("\"Roll Class Code\" , \"Roll Class Name\"");
                result.Append("\n");
                foreach (var item in rollClasses)
                {
                    // Every value passes through AddDoubleQuote, including the codes, so each data
                    // field is written in the same form.
                    result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(item.Name));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }
        private static async Task<string> GetNDayNames(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // This follows the same load-then-write pattern as roll classes, reading
                // Archive_Days for the archive.
                var nDayNames = await db.Archive_Days.Where(ad => ad.Archive_TDID == archiveId).ToArrayAsync();
                result.Append("\"Day Code\" , \"Day Name\"");
                result.Append("\n");
                foreach (var item in nDayNames)
                {
                    result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(item.Name));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }
        private static async Task<string> GetNPupils(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                var studentsList = await db.Archive_Students.Where(s => s.Archive_TDID == archiveId).ToArrayAsync();
                // The header has ten columns, and each row below writes ten values in the same
                // order, so the columns line up.
                result.Append("\"Student Name\", \"Student Code\",\"Gender\", \"House\", \"Home Group\", \"Year Level\", \"Roll Class Code\", \"Last Name\", \"First Name\", \"Middle Name\"");
                result.Append("\n");
                foreach (var item in studentsList)
                {
                    // Student Name joins family name and first name with one space, so "Lee" and
                    // "Sam" give "Lee Sam". The parts are also written separately in the last
                    // three columns.
                    result.Append(AddDoubleQuote(item.FamilyName + " " + item.FirstName) + "," + AddDoubleQuote(item.Code) + "," + AddDoubleQuote(item.Gender) + "," + AddDoubleQuote(item.House) + "," + AddDoubleQuote(item.HomeGroup) + "," + AddDoubleQuote(item.YearLevel) + "," + AddDoubleQuote(item.RollClass) + "," + AddDoubleQuote(item.FamilyName)
                        + "," + AddDoubleQuote(item.FirstName) + "," + AddDoubleQuote(item.MiddleName));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }
        private static async Task<string> GetNRClassCF(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                // This gives the same content as GetNClassCF, stored under its own file name.
                var rollClasses = await db.Archive_RollClasses.Where(rc => rc.Archive_TDID == archiveId).ToArrayAsync();
                result.Append("\"Roll Class Code\" , \"Roll Class Name\"");
                result.Append("\n");
                foreach (var item in rollClasses)
                {
                    result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(item.Name));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }
        private static async Task<string> GetNRoomCF(int archiveId)
        {
            StringBuilder result = new StringBuilder();
            using (var db = new DBData.Primary.TDSContext())
            {
                var rooms = await db.Archive_Rooms.Where(r => r.Archive_TDID == archiveId).ToArrayAsync();
                // Each header name contains a double space between "Room" and its second word.
                // Anything that matches these headers by name needs the exact text.
                result.Append("\"Room  Code\" , \"Room  Name\"");
                result.Append("\n");
                foreach (var item in rooms)
                {
                    result.Append(AddDoubleQuote(item.Code) + "," + AddDoubleQuote(item.Name));
                    result.Append("\n");
                }
                return result.ToString();
            }
        }
        /// <summary>
        /// The school comes from the requesting user, not from the archive. The user ID is passed
        /// for both arguments.
        /// </summary>
        private static async Task<string> GetNSchoolName(int userID)
        {
            StringBuilder result = new StringBuilder();
            // The user ID is used both as the user being looked up and as the requester.
            Model.TDS_School school = await UserData.GetUserSchool(userID, userID);
            // Unlike the other files, this header is not quoted.
            result.Append("School Name");
            result.Append("\n");
            result.Append(AddDoubleQuote(school.Name));
            // No newline follows the single school row.
            return result.ToString();
        }
        //calendar Specific Files

        private static string GetNETeachCF(int calenderID, DateTime date, int archiveId,
int requestorId)
        {
            // The query follows a chain from a timeframe to each absence with that timeframe
            // order, then to its replacement, then to the emergency teacher whose Code matches the
            // replacement code. A timeframe, absence or replacement with no match at the next step
            // drops out of the results.
            StringBuilder result = new StringBuilder();
            // results
            var generalAccessPairs = (from tf in Timeframes
                                      join foobar in TeacherData.TeacherAbsences on tf.Order equals foobar.TimeframeOrderNo
                                      join replacementTeacher in TeacherData.TeacherReplacements on foobar.ID equals replacementTeacher.TeacherAbsenceID
                                      join emergencyTeacher in EmergencyTeacherData.EmergencyTeachers on replacementTeacher.ReplacementTeacherCode equals emergencyTeacher.Code
                                      select new
                                      {
                                          // Distinct on the anonymous type compares both Code and
                                          // Name. For example, teacher E1 covering absences in two
                                          // timeframes gives two joined rows, but only one output
                                          // row.
                                          TeacherCode = emergencyTeacher.Code,
                                          TeacherName = emergencyTeacher.LastName + " " + emergencyTeacher.FirstName,
                                      }).Distinct();

            // csv construction

            result.Append("\"Teacher Code\",\"Teacher Name\",\"0\", \"0\"");
            // The last two columns hold the literal text "0" in both the header and every data
            // row.
            result.Append("\n");

            // The query is deferred, so the static fields are read here, when the loop enumerates
            // it, and not where the query is declared.
            foreach (var item in generalAccessPairs)
            {
                result.Append(AddDoubleQuote(item.TeacherCode) + "," + AddDoubleQuote(item.TeacherName) + "," + AddDoubleQuote("0") + "," + AddDoubleQuote("0"));
                result.Append("\n");
            }
            // If nothing matches, only the header line is returned.
            return result.ToString();
        }
    }
}
