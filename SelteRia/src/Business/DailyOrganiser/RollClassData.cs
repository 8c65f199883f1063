/*
 * Reads the roll class changes recorded for one calendar's class on a given day from a historical
 * database. It first uses the main context to resolve the calendar within the requestor's school
 * and to find the archive id for that class and date. That id then selects which dated tables the
 * SQL query reads. Each result row is copied onto a new RollClassChanges object by matching column
 * names to its writable properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Data;
using Microsoft.Data.SqlClient;
using SelteRia.Model.Daily;

namespace SelteRia.Business.DailyOrganiser
{
    public class RollClassData
    {
        /// <summary>
        /// Returns a list that is empty when no rows match. The requestor must have a School_DBID
        /// and the calendar a Class_DBID, because both are read through .Value, which throws when
        /// they are null.
        /// </summary>
        public static async Task<IEnumerable<RollClassChanges>> GetRollClassChangesForDate(int calendarId, DateTime date, int requestorId)
        {
            using (var db = new TDSContext(Configuration.ConnectionOrganiser, Configuration.DebugSql))
            {
                var calendar = await DBData.Primary.Data.Calendar.GetCalendarById(db, calendarId, UserData.GetUserByID(db, requestorId).School_DBID.Value);

                // The archive id is joined into the two table names in the query text, because SQL
                // parameters cannot stand in for table names.
                var archive_TDID = await db.FETCH_ARCHIVE_TD(calendar.Class_DBID.Value, date);

                // The query runs on its own connection, built from the TDSHISTORICALContext
                // connection string; this connection is disposed together with the command.
                using (SqlConnection sqlconnection1 = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["TDSHISTORICALContext"].ConnectionString))
                using (SqlCommand command = new SqlCommand(
                        @"Select m.Code + '-' + r.Code + ' to ' + m2.Code + '-' + r2.Code AS SubText
                          , CASE WHEN rcs.AUTHORISIED_AT IS NULL THEN 'False' ELSE 'True' END AS Authorised
                          , rcs.Id
                          , rcsu.STUDENT_DBID AS StudentDBID
                          , rcs.Score AS OverallStatusValue
                          , CASE WHEN rcs.SCORE <> 0 THEN SelteRia.Utilities.ScoreCodeToDescriptionUtility.ScoreCodeToDescription(rcs.Score, rcs.SOURCE_DBID) ELSE '' END AS OverallStatusText
                          , 'rollclass' AS SubjectType
                          , '' AS Source_Icon_Url
                          , rcsu.FORENAME + rcsu.SURNAME AS SubjectName
                          , 'Change to Roll Class' AS Subject
                        FROM CALLANIX_DATA_WAREHOUSE.dbo.ROLL_CLASS_STATUS_" + archive_TDID + @" rcs
                        JOIN CALLANIX_DATA_WAREHOUSE.dbo.REG_CLASSES r on rcs.PREV_ROLL_CLASS_DBID = r.REG_CLASS_DBID
                        JOIN CALLANIX_DATA_WAREHOUSE.dbo.REG_CLASSES r2 on r2.REG_CLASS_DBID = rcs.ROLL_CLASS_DBID
                        JOIN CALLANIX_DATA_WAREHOUSE.dbo.MARKLISTS m on m.Marklist_DBID = r.Marklist_DBID
                        JOIN CALLANIX_DATA_WAREHOUSE.dbo.MARKLISTS m2 on m2.Marklist_DBID = r2.Marklist_DBID
                        JOIN CALLANIX_DATA_WAREHOUSE.dbo.REG_CLASSES_USERS_" + archive_TDID + @" rcsu on rcsu.REG_CLASS_DBID = rcs.REG_CLASS_DBID
                        WHERE rcsu.REG_CLASS_DBID = @classId AND rcs.DATE_CHANGE_EFFECTIVE = @date
                        AND CAST(rcs.DATE_PROCESSED as date) = CAST(rcs.DATE_CHANGE_EFFECTIVE as date)"
                        , sqlconnection1))
                {
                    command.CommandTimeout = 30;
                    command.CommandType = CommandType.Text;
                    // The calendar's class id filters on rcsu.REG_CLASS_DBID, so only members of
                    // that class are returned.
                    command.Parameters.Add("@classId", SqlDbType.Int).Value = calendar.Class_DBID.Value;
                    // @date is compared exactly with DATE_CHANGE_EFFECTIVE, so a time part on date
                    // has to match the stored value as well. The query's last condition compares
                    // dates only, keeping changes processed on the same day they took effect.
                    command.Parameters.Add("@date", SqlDbType.DateTime).Value = date;

                    await sqlconnection1.OpenAsync();

                    var results = new List<RollClassChanges>();
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        // This lookup is built once per query and ignores case, so a column named
                        // "id" still fills a property named "Id".
                        var properties = typeof(RollClassChanges).GetProperties()
                            .Where(p => p.CanWrite)
                            .ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

                        while (await reader.ReadAsync())
                        {
                            var item = new RollClassChanges();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // Null columns, and columns with no matching property, are
                                // skipped, so those properties keep their defaults.
                                if (reader.IsDBNull(i) || !properties.TryGetValue(reader.GetName(i), out var property))
                                    continue;

                                // Convert.ChangeType cannot target a Nullable type, so the code
                                // converts to its underlying type instead. For example, an int?
                                // property receives the value converted to int.
                                var targetType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                                property.SetValue(item, Convert.ChangeType(reader.GetValue(i), targetType));
                            }
                            results.Add(item);
                        }
                    }
                    return results;
                }
            }
        }
    }
}
