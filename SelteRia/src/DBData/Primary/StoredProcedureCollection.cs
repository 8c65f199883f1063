/*
 * Exposes the database's stored procedures as typed async methods over one EF Core DbContext; when
 * that context uses the Npgsql provider, the positional helpers run the same names as SELECT
 * functions instead. Each public method goes through one of four shapes: a positional EXEC that
 * captures the RETURN status (execSPNoReturn, execSPReturn), a positional EXEC that reads a
 * trailing OUTPUT parameter (execSPOutput), named parameters mapped to one result set
 * (execSPSelect), or named parameters with an ordered list of row types passed to
 * MultipleResultStoredProcedure, returning the ProcedureResultSet. CORE_CreateUserSession alone
 * reads input-output and output parameters back after calling NoResultStoredProcedure. The context
 * and the dbTypes map are the only shared state, and no call depends on an earlier one, but EF
 * Core does not support overlapping operations on one DbContext, so each call should be awaited
 * before the next.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen.Extensions;

namespace SelteRia.DBData.Primary
{
    /// <summary>
    /// Thin wrapper that maps each stored procedure to a typed call. Positional helpers depend on
    /// argument order; named-parameter calls depend on names matching the procedure.
    /// </summary>
    public class StoredProcedureCollection
    {
        /// <summary>
        /// Every call goes through this context; the positional helpers check its provider on each
        /// call with IsNpgsql to choose between EXEC text and a SELECT over a function.
        /// </summary>
        private readonly DbContext context;
        /// <summary>
        /// Maps CLR types to SQL types for the output parameter of execSPReturn and execSPOutput;
        /// only these five can be requested as T.
        /// </summary>
        private Dictionary<Type, SqlDbType> dbTypes = new()
        {
            [typeof(int)] = SqlDbType.Int,
            [typeof(string)] = SqlDbType.NVarChar,
            [typeof(bool)] = SqlDbType.Bit,
            [typeof(DateTime)] = SqlDbType.DateTime,
            [typeof(Guid)] = SqlDbType.UniqueIdentifier,
        };

        /// <summary>
        /// The context is stored without a check; a null context surfaces as a
        /// NullReferenceException on the first call, not here.
        /// </summary>
        public StoredProcedureCollection(DbContext context)
        {
            this.context = context;
        }

        private async Task<int?> execSPNoReturn(string procName, params object[] parameters)
        {
            // Builds positional placeholders from the argument count, e.g. three arguments give
            // "Proc @p0, @p1, @p2". ExecuteSqlRawAsync binds plain values to @p0, @p1, … by
            // position, so argument order must match the procedure's parameter order exactly.
            var nameWithParams = procName + " " + string.Join(", ", Enumerable.Range(0, parameters.Length).Select(x => "@p" + x));
            // The provider check comes after the placeholder text is built but before @returnVal
            // is appended, so the function path receives only the caller's own values and the
            // SELECT has no output argument.
            if (context.Database.IsNpgsql())
                return await execFunction<int?>(procName, parameters);

            // The output parameter is appended after the positional values so that their @pN
            // indexes stay unchanged; Last() below relies on it staying at the end.
            parameters = parameters.Concat(new object[]
            {
                new SqlParameter("@returnVal", SqlDbType.Int)
                {
                    // The direction is Output rather than ReturnValue because the EXEC text itself
                    // assigns the status into @returnVal with "EXEC @returnVal=", so the parameter
                    // is an ordinary output variable of the batch.
                    Direction = ParameterDirection.Output,
                    IsNullable = true,
                }
            }).ToArray();

            // "EXEC @returnVal=Proc …" captures the procedure's RETURN status, not a result set or
            // an OUTPUT parameter.
            await context.Database.ExecuteSqlRawAsync("EXEC @returnVal=" + nameWithParams, parameters);

            // Reads the value SQL Server put in @returnVal; the cast to int? yields null only if
            // the provider left it as a null reference, so a DBNull value here makes the cast
            // throw rather than return null.
            return (int?)(parameters.Last() as SqlParameter).Value;
        }

        private async Task<T> execSPReturn<T>(string procName, params object[] parameters)
        {
            // Only types listed in dbTypes can be mapped to a SQL output parameter; any other T
            // fails before the database is called.
            if (!dbTypes.TryGetValue(typeof(T), out var dbType))
            {
                // This check runs before the Npgsql branch, so the function path also rejects any
                // T outside dbTypes, even though it never uses the SqlDbType.
                throw new Exception($"Invalid return type \"{typeof(T).Name}\"");
            }

            // Same @p0, @p1, … list as execSPNoReturn; it is built before the branch, but only the
            // SQL Server path below puts it into EXEC text.
            var nameWithParams = procName + " " + string.Join(", ", Enumerable.Range(0, parameters.Length).Select(x => "@p" + x));
            // On Npgsql the value comes straight from SqlQueryRaw<T>, so dbType and the output
            // parameter built below play no part there.
            if (context.Database.IsNpgsql())
                return await execFunction<T>(procName, parameters);

            // Strings need an explicit size on an output parameter or SqlClient rejects it;
            // int.MaxValue lets nvarchar(max) text come back whole.
            parameters = parameters.Concat(new object[]
            {
                typeof(T) == typeof(string)
                    ? new SqlParameter("@returnVal", dbType, int.MaxValue)
                    {
                        Direction = ParameterDirection.Output,
                    }
                    : new SqlParameter("@returnVal", dbType)
                    {
                        Direction = ParameterDirection.Output,
                    }
            }).ToArray();

            // ExecuteSqlRawAsync fills the output parameter's Value once the command completes;
            // its row count is not used to form the result.
            var rowAffected = await context.Database.ExecuteSqlRawAsync("EXEC @returnVal=" + nameWithParams, parameters);

            // No DBNull check here: the procedure's RETURN value is cast directly, so this only
            // suits procedures whose return status is the wanted integer.
            return (T)((parameters.Last() as SqlParameter).Value);
        }

        /// <summary>
        /// The EXEC forms on the PostgreSQL stand-in: "SELECT Proc(@p0, @p1, …)" on the same positional values, the
        /// function's one value standing for the RETURN status or the OUTPUT value (see StoredProcedureExtensions).
        /// </summary>
        private Task<T> execFunction<T>(string procName, object[] parameters) =>
            context.Database.SqlQueryRaw<T>("SELECT " + procName + "(" + string.Join(", ", Enumerable.Range(0, parameters.Length).Select(x => "@p" + x)) + ") AS \"Value\"", parameters).SingleAsync();

        /// <summary>
        /// Named-parameter counterpart of execSPNoReturn that passes the array to the context's
        /// NoResultStoredProcedure extension. Because the same SqlParameter objects are passed, a
        /// caller can read output and input-output values from them after the await, as
        /// CORE_CreateUserSession does.
        /// </summary>
        private async Task<int?> execSPNoReturnNamedParameters(string procName, params SqlParameter[] parameters)
        {
            return await context.NoResultStoredProcedure(procName, parameters);
        }

        /// <summary>
        /// Runs a procedure that yields one result set and maps it to T; reuses the multi-result
        /// path with a single type.
        /// </summary>
        private async Task<T[]> execSPSelect<T>(string procName, params DbParameter[] parameters)
        {
            // A one-element type list describes a single result set mapped to T; the procedure
            // name and the parameter names must match the database, while their order in the array
            // does not.
            var resultSet = await context.MultipleResultStoredProcedure(procName, parameters, new Type[]
            {
                typeof(T),
            });

            // GetResult<T> selects the set mapped to T, and ToArray materialises it so the caller
            // gets a fixed array; a procedure that returns no rows gives an empty array.
            return resultSet.GetResult<T>().ToArray();
        }

        /// <summary>
        /// Like execSPReturn, but reads a trailing OUTPUT parameter instead of the RETURN status.
        /// </summary>
        private async Task<T> execSPOutput<T>(string procName, params object[] parameters)
        {
            // Same type gate as execSPReturn, and likewise checked before the provider branch, so
            // the Npgsql path also accepts only the mapped types.
            if (!dbTypes.TryGetValue(typeof(T), out var dbType))
            {
                throw new Exception($"Invalid return type \"{typeof(T).Name}\"");
            }

            // Builds the caller's placeholders only; the OUTPUT argument is written separately
            // into the EXEC text below, after every @pN.
            var nameWithParams = procName + " " + string.Join(", ", Enumerable.Range(0, parameters.Length).Select(x => "@p" + x));
            // On Npgsql the function's one returned value is taken as the result, so no trailing
            // parameter is added and the function takes exactly the caller's arguments.
            if (context.Database.IsNpgsql())
                return await execFunction<T>(procName, parameters);

            // The string sizing rule from execSPReturn applies here too; the appended parameter's
            // name must match the "@returnVal OUT" text below, because SqlClient binds it by name.
            parameters = parameters.Concat(new object[]
            {
                typeof(T) == typeof(string)
                    ? new SqlParameter("@returnVal", dbType, int.MaxValue)
                    {
                        Direction = ParameterDirection.Output,
                    }
                    : new SqlParameter("@returnVal", dbType)
                    {
                        Direction = ParameterDirection.Output,
                    }
            }).ToArray();

            // Unlike execSPReturn, the value comes from an OUTPUT parameter passed as the last
            // argument, so the procedure must declare one more parameter than the callers supply,
            // and it must be last in its signature.
            await context.Database.ExecuteSqlRawAsync("EXEC " + nameWithParams + ", @returnVal OUT", parameters);

            // The null-forgiving operator only affects nullable analysis; a SQL NULL arrives as
            // DBNull.Value rather than null and is handled on the next statement.
            var result = (parameters.Last() as SqlParameter).Value!;

            // A NULL in the OUTPUT parameter arrives as DBNull.Value, which is mapped to
            // default(T): null for string, 0 for int, false for bool.
            return result != DBNull.Value ? (T)result : default(T)!;
        }

        public Task<CM_GetFileChanges[]> CM_GetFileChanges(
            int wpFileId,
            DateTime from,
            DateTime to,
            string studentCode = null)
        {
            // Parameters are named, so their order here need not match the procedure. StudentCode
            // may be null to leave the filter unset.
            return execSPSelect<CM_GetFileChanges>("CM_GetFileChanges",
                new SqlParameter("@FileID", wpFileId) { SqlDbType = SqlDbType.Int },
                new SqlParameter("@StudentCode", studentCode) { SqlDbType = SqlDbType.NVarChar, Size = 50 },
                new SqlParameter("@From", from) { SqlDbType = SqlDbType.DateTime },
                new SqlParameter("@To", to) { SqlDbType = SqlDbType.DateTime }
           );
        }

        public Task<int> CORE_ArchiveCleanup(int SchoolID, int UserID)
        {
            return execSPReturn<int>("CORE_ArchiveCleanup", SchoolID, UserID);
        }

        /// <summary>
        /// Returns the session ID and authentication token that the procedure writes back into two
        /// parameters. The six long permission values are sent as bigint, the type SqlClient infers
        /// from a long value.
        /// </summary>
        public async Task<Tuple<Guid, Guid>> CORE_CreateUserSession(Guid? sessionId, int clientSystemId, int userId, long readSinglePermission, long readMultiPermission, long readAdminPermission, long writeSinglePermission, long writeMultiPermission, long writeAdminPermission, int schoolId)
        {
            // InputOutput carries the caller's session ID in and the procedure's value back out in
            // the same parameter. A null sessionId is converted to DBNull.Value, so the procedure
            // receives SQL NULL.
            var sessionToken = new SqlParameter()
            {
                ParameterName = "@SessionID",
                SqlDbType = SqlDbType.UniqueIdentifier,
                Direction = ParameterDirection.InputOutput,
                IsNullable = true,
                Value = (object)sessionId ?? DBNull.Value,
            };
            // Output-only with no Value set; the procedure must assign it, and it is read only
            // after the helper's await completes.
            var authToken = new SqlParameter()
            {
                ParameterName = "@AuthenticationToken",
                SqlDbType = SqlDbType.UniqueIdentifier,
                Direction = ParameterDirection.Output,
            };

            // The helper's int? result is discarded here; the useful outputs are the Values of
            // sessionToken and authToken, which NoResultStoredProcedure receives as the same
            // objects.
            await execSPNoReturnNamedParameters("CORE_CreateUserSession",
                sessionToken,
                new SqlParameter("@ClientSystemID", clientSystemId),
                new SqlParameter("@UserID", userId),
                new SqlParameter("@ReadSinglePermission", readSinglePermission),
                new SqlParameter("@ReadMultiPermission", readMultiPermission),
                new SqlParameter("@ReadAdminPermission", readAdminPermission),
                new SqlParameter("@WriteSinglePermission", writeSinglePermission),
                new SqlParameter("@WriteMultiPermission", writeMultiPermission),
                new SqlParameter("@WriteAdminPermission", writeAdminPermission),
                new SqlParameter("@SchoolID", schoolId),
                authToken
            );

            // The unboxing casts throw if the procedure leaves either output NULL.
            return Tuple.Create((Guid)sessionToken.Value, (Guid)authToken.Value);
        }

        /// <summary>
        /// Maps the single result set for SchoolID to GetSystemActivityResult rows through
        /// execSPSelect.
        /// </summary>
        public Task<GetSystemActivityResult[]> CORE_GetSystemActivity(
            int SchoolID)
        {
            return execSPSelect<GetSystemActivityResult>("CORE_GetSystemActivity",
                new SqlParameter("@SchoolID", SchoolID)
           );
        }

        /// <summary>
        /// No parameters are passed, so execSPSelect receives an empty params array.
        /// </summary>
        public Task<GetSystemActivity_AdminResult[]> CORE_GetSystemActivity_Admin(
        )
        {
            return execSPSelect<GetSystemActivity_AdminResult>("CORE_GetSystemActivity_Admin"
           );
        }

        public Task<GetSystemActivity_LoginsResult[]> CORE_GetSystemActivity_Logins(
            int? SchoolID = null)
        {
            // A null SchoolID is passed as the parameter value.
            return execSPSelect<GetSystemActivity_LoginsResult>("CORE_GetSystemActivity_Logins",
                new SqlParameter("@SchoolID", SchoolID)
           );
        }

        /// <summary>
        /// Parameterless like CORE_GetSystemActivity_Admin, mapped to its own publishing row type.
        /// </summary>
        public Task<GetSystemActivity_PublishingResult[]> CORE_GetSystemActivity_Publishing(
        )
        {
            return execSPSelect<GetSystemActivity_PublishingResult>("CORE_GetSystemActivity_Publishing"
           );
        }

        /// <summary>
        /// Reuses GetSystemActivity_AdminResult as its row type, so this procedure's columns must
        /// fit the same shape as those of CORE_GetSystemActivity_Admin.
        /// </summary>
        public Task<GetSystemActivity_AdminResult[]> CORE_GetSystemActivity_Standard(
            int SchoolID)
        {
            return execSPSelect<GetSystemActivity_AdminResult>("CORE_GetSystemActivity_Standard",
                new SqlParameter("@SchoolID", SchoolID)
           );
        }

        /// <summary>
        /// Paging is left to the procedure: Page and PageSize are passed through without a range
        /// check, and the rows map to the same Model.SystemLog type that DO_GetSystemLogs uses.
        /// </summary>
        public Task<Model.SystemLog[]> CORE_GetSystemLogSummary(
            int FileType,
            int FileID,
            int Page,
            int PageSize)
        {
            return execSPSelect<Model.SystemLog>("CORE_GetSystemLogSummary",
                new SqlParameter("@FileType", FileType),
                new SqlParameter("@FileID", FileID),
                new SqlParameter("@Page", Page),
                new SqlParameter("@PageSize", PageSize)
           );
        }

        /// <summary>
        /// Both flags default to true, so an omitted argument sends a bit value of 1 for teachers
        /// and for students.
        /// </summary>
        public Task<CORE_GetUserDetailsResult[]> CORE_GetUserDetails(
            int SchoolID,
            bool IncludeTeachers = true,
            bool IncludeStudents = true)
        {
            return execSPSelect<CORE_GetUserDetailsResult>("CORE_GetUserDetails",
                new SqlParameter("@SchoolID", SchoolID),
                new SqlParameter("@IncludeTeachers", IncludeTeachers),
                new SqlParameter("@IncludeStudents", IncludeStudents)
           );
        }

        /// <summary>
        /// Positional pair, SchoolID then UserID, with the RETURN status as the result; the same
        /// shape as CORE_LinkedItemRecycle and CORE_LinkedItemRestore.
        /// </summary>
        public Task<int> CORE_LinkedItemDelete(int SchoolID, int UserID)
        {
            return execSPReturn<int>("CORE_LinkedItemDelete", SchoolID, UserID);
        }

        /// <summary>
        /// Same argument order and result as CORE_LinkedItemDelete, on a different procedure.
        /// </summary>
        public Task<int> CORE_LinkedItemRecycle(int SchoolID, int UserID)
        {
            return execSPReturn<int>("CORE_LinkedItemRecycle", SchoolID, UserID);
        }

        /// <summary>
        /// Same argument order and result as CORE_LinkedItemDelete, on a different procedure.
        /// </summary>
        public Task<int> CORE_LinkedItemRestore(int SchoolID, int UserID)
        {
            return execSPReturn<int>("CORE_LinkedItemRestore", SchoolID, UserID);
        }

        /// <summary>
        /// SessionToken is nullable and goes into the parameter as given; unlike
        /// CORE_CreateUserSession, no DBNull.Value substitution is made here.
        /// </summary>
        public Task<CORE_PermissionsResult[]> CORE_Permissions(
            int UserID,
            Guid? SessionToken)
        {
            return execSPSelect<CORE_PermissionsResult>("CORE_Permissions",
                new SqlParameter("@UserID", UserID),
                new SqlParameter("@SessionToken", SessionToken)
           );
        }

        /// <summary>
        /// Three named parameters; Multi is sent as a bit.
        /// </summary>
        public Task<UserOrganisationAccessResult[]> CORE_UserOrganisationAccess(
            int SchoolID,
            int UserID,
            bool Multi)
        {
            return execSPSelect<UserOrganisationAccessResult>("CORE_UserOrganisationAccess",
                new SqlParameter("@SchoolID", SchoolID),
                new SqlParameter("@UserID", UserID),
                new SqlParameter("@Multi", Multi)
           );
        }

        public Task<string> Digest_Folder(int SchoolID, int FolderID)
        {
            // The digest string comes back through an OUTPUT parameter; NULL gives a null string.
            return execSPOutput<string>("Digest_Folder", SchoolID, FolderID);
        }

        public Task<string> Digest_Organiser(int SchoolID)
        {
            return execSPOutput<string>("Digest_Organiser", SchoolID);
        }

        /// <summary>
        /// Same one-argument OUTPUT shape as Digest_Organiser, on the published-timetable
        /// procedure.
        /// </summary>
        public Task<string> Digest_PublishedTimetable(int SchoolID)
        {
            return execSPOutput<string>("Digest_PublishedTimetable", SchoolID);
        }

        /// <summary>
        /// Same one-argument OUTPUT shape as Digest_Organiser, on the timetable procedure.
        /// </summary>
        public Task<string> Digest_Timetable(int SchoolID)
        {
            return execSPOutput<string>("Digest_Timetable", SchoolID);
        }

        public Task<int> DO_BuildArchiveCache(
            int CalendarID,
            DateTime? Date = null)
        {
            // Date may be null; it is passed positionally as @p1 and relies on the procedure
            // accepting a missing date.
            return execSPReturn<int>("DO_BuildArchiveCache", CalendarID, Date);
        }

        /// <summary>
        /// Declared as a plain Task, so the int? status from execSPNoReturn reaches no caller; the
        /// empty argument list gives EXEC text with no placeholders.
        /// </summary>
        public Task DO_ClearDuplicateAbsencesAvailables()
        {
            return execSPNoReturn("DO_ClearDuplicateAbsencesAvailables");
        }

        /// <summary>
        /// The argument order CalendarID, UserID, NewName must be the procedure's parameter order,
        /// since binding is by position.
        /// </summary>
        public Task<int> DO_Copy(
            int CalendarID,
            int UserID,
            string NewName)
        {
            return execSPReturn<int>("DO_Copy", CalendarID, UserID, NewName);
        }

        /// <summary>
        /// Eight result sets for one calendar and an optional Date, returned as a
        /// ProcedureResultSet that callers read set by set with GetResult.
        /// </summary>
        public Task<ProcedureResultSet> DO_GetActivityBundle(
            int CalendarID,
            DateTime? Date = null)
        {
            // The order of this type list must match the order of result sets the procedure
            // returns; each set is mapped to the type in the same position.
            return context.MultipleResultStoredProcedure("DO_GetActivityBundle", new DbParameter[]
            {
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date),
            }, new Type[]
            {
                typeof(DO_CalendarActivity),
                typeof(DO_CalendarActivityDay),
                typeof(DO_CalendarActivityTimeframe),
                typeof(DO_CalendarActivityRollClass),
                typeof(DO_CalendarActivityRoom),
                typeof(DO_CalendarActivityTeacher),
                typeof(DO_CalendarActivityStudent),
                typeof(DO_CalendarActivityTeacherRoomLink),
            });
        }

        /// <summary>
        /// Named parameters, so the order here need not match the procedure; Date is optional.
        /// </summary>
        public Task<DO_GetEmergencyTeacherDetailsResult[]> DO_GetEmergencyTeacherDetails(
            int CalendarID,
            DateTime? Date = null)
        {
            return execSPSelect<DO_GetEmergencyTeacherDetailsResult>("DO_GetEmergencyTeacherDetails",
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date)
           );
        }

        /// <summary>
        /// Twenty-nine result sets for the calendar. The tenth and eleventh entries are both
        /// OrganiserTeacher, so two consecutive sets share one row type; both entries must stay, or
        /// every later set shifts one position and is mapped to the wrong type.
        /// </summary>
        public Task<ProcedureResultSet> DO_GetFileBundle(int calendarId)
        {
            return context.MultipleResultStoredProcedure("DO_GetFileBundle", new DbParameter[]
            {
                new SqlParameter("@CalendarID", calendarId),
            }, new Type[]
            {
                typeof(ReminderMessage),
                typeof(PublishLink),
                typeof(DOSetting),
                typeof(BulletinMessage),
                typeof(CalendarDayEdit),
                typeof(CancellationReason),
                typeof(TeacherAbsenceReason),
                typeof(RoomAvailabilityReason),
                typeof(UnsupervisedClass),
                typeof(OrganiserTeacher),
                typeof(OrganiserTeacher),
                typeof(CalendarActivity),
                typeof(CalendarActivityDay),
                typeof(CalendarActivityTimeframe),
                typeof(CalendarActivityRollClass),
                typeof(CalendarActivityRoom),
                typeof(CalendarActivityTeacher),
                typeof(CalendarActivityStudent),
                typeof(CalendarActivityTeacherRoomLink),
                typeof(RoomAvailability),
                typeof(RoomReplacement),
                typeof(TeacherAbsence),
                typeof(TeacherReplacement),
                typeof(EmergencyTeacherAvailability),
                typeof(LessonCancellation),
                typeof(YardDutyCancellation),
                typeof(StudentAttendanceChange),
                typeof(LoadAdjustment),
                typeof(TeacherUncounted),
            });
        }

        /// <summary>
        /// One calendar parameter and one result set of DO_GetFileUncountedResult rows.
        /// </summary>
        public Task<DO_GetFileUncountedResult[]> DO_GetFileUncounted(
            int CalendarID)
        {
            return execSPSelect<DO_GetFileUncountedResult>("DO_GetFileUncounted",
                new SqlParameter("@CalendarID", CalendarID)
           );
        }

        /// <summary>
        /// Optional Date, mapped to DO_GetLessonDigestResult, the same row type PTD_GetFileBundle
        /// uses for one of its sets, so a column change in either procedure affects both.
        /// </summary>
        public Task<DO_GetLessonDigestResult[]> DO_GetLessonDigest(
            int CalendarID,
            DateTime? Date = null)
        {
            return execSPSelect<DO_GetLessonDigestResult>("DO_GetLessonDigest",
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date)
           );
        }

        public Task<MP_GetActivityResult[]> MP_GetActivity(
            int SchoolID,
            DateTime ReportDate,
            int UserId)
        {
            return execSPSelect<MP_GetActivityResult>("MP_GetActivity",
                new SqlParameter("@SchoolID", SchoolID),
                new SqlParameter("@ReportDate", ReportDate),
                new SqlParameter("@UserID", UserId)
           );
        }

        /// <summary>
        /// Same three named parameters as MP_GetActivity, mapped to contact rows instead.
        /// </summary>
        public Task<MP_GetContactResult[]> MP_GetContacts(
            int SchoolID,
            DateTime ReportDate,
            int UserId)
        {
            return execSPSelect<MP_GetContactResult>("MP_GetContacts",
                new SqlParameter("@SchoolID", SchoolID),
                new SqlParameter("@ReportDate", ReportDate),
                new SqlParameter("@UserID", UserId)
           );
        }

        /// <summary>
        /// Unlike DO_GetLessonDigest, Date is required here and is not nullable.
        /// </summary>
        public Task<DO_GetLessonDigestCycleResult[]> DO_GetLessonDigestCycle(
            int CalendarID,
            DateTime Date)
        {
            return execSPSelect<DO_GetLessonDigestCycleResult>("DO_GetLessonDigestCycle",
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date)
           );
        }

        /// <summary>
        /// Three result sets, in order room availability, room replacement and room extension; the
        /// type list must keep that order.
        /// </summary>
        public Task<ProcedureResultSet> DO_GetRoomBundle(
            int CalendarID,
            DateTime? Date = null)
        {
            return context.MultipleResultStoredProcedure("DO_GetRoomBundle", new DbParameter[]
            {
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date),
            }, new Type[]
            {
                typeof(DO_RoomAvailability),
                typeof(DO_RoomReplacement),
                typeof(DO_RoomExtension)
            });
        }

        public Task<Model.SystemLog[]> DO_GetSystemLogs(
            int DOFID)
        {
            return execSPSelect<Model.SystemLog>("DO_GetSystemLogs",
                new SqlParameter("@DOFID", DOFID)
           );
        }

        /// <summary>
        /// Five result sets: teacher absence, teacher replacement, lesson cancellation, yard duty
        /// cancellation and uncounted teacher, in that order.
        /// </summary>
        public Task<ProcedureResultSet> DO_GetTeacherBundle(
            int CalendarID,
            DateTime? Date = null)
        {
            return context.MultipleResultStoredProcedure("DO_GetTeacherBundle", new DbParameter[]
            {
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date),
            }, new Type[]
            {
                typeof(DO_TeacherAbsence),
                typeof(DO_TeacherReplacement),
                typeof(DO_LessonCancellation),
                typeof(DO_YardDutyCancellation),
                typeof(DO_TeacherUncounted),
            });
        }

        /// <summary>
        /// Named parameters with an optional Date, in a single result set.
        /// </summary>
        public Task<DO_GetTeacherDetailsResult[]> DO_GetTeacherDetails(
            int CalendarID,
            DateTime? Date = null)
        {
            return execSPSelect<DO_GetTeacherDetailsResult>("DO_GetTeacherDetails",
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date)
           );
        }

        /// <summary>
        /// Date and TimeframeOrderNo are both required; all three values are sent by name.
        /// </summary>
        public Task<DO_GetTeacherStatusDetailsResult[]> DO_GetTeacherStatusDetails(
            int CalendarID,
            DateTime Date,
            int TimeframeOrderNo)
        {
            return execSPSelect<DO_GetTeacherStatusDetailsResult>("DO_GetTeacherStatusDetails",
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date),
                new SqlParameter("@TimeframeOrderNo", TimeframeOrderNo)
           );
        }

        public Task<int> DO_ImportCalendar(
            int SourceCalendarID,
            int TargetCalendarID,
            int UserID,
            bool IsImportingEmergencyTeacher,
            bool IsImportingCalendarSettings,
            bool IsImportingLessonCanReason,
            bool IsImportingRoomAvailbilityReason,
            bool IsImportingTeacherAbsenceReson,
            bool IsImportingTeacherDetails,
            bool IsImportingUnSupervisedClass)
        {
            // Ten positional values; the flag order must follow the procedure's parameter list.
            return execSPReturn<int>("DO_ImportCalendar", SourceCalendarID, TargetCalendarID, UserID, IsImportingEmergencyTeacher, IsImportingCalendarSettings, IsImportingLessonCanReason, IsImportingRoomAvailbilityReason, IsImportingTeacherAbsenceReson, IsImportingTeacherDetails, IsImportingUnSupervisedClass);
        }

        /// <summary>
        /// CalendarID defaults to 0, which is sent as an ordinary int value; what 0 selects is up
        /// to the procedure.
        /// </summary>
        public Task<DO_LastEditedResult[]> DO_LastEdited(
            int CalendarID = 0)
        {
            return execSPSelect<DO_LastEditedResult>("DO_LastEdited",
                new SqlParameter("@CalendarID", CalendarID)
           );
        }

        public Task<OrganiserSummaryResult[]> DO_OrganiserSummary(
            int OrganiserID)
        {
            return execSPSelect<OrganiserSummaryResult>("DO_OrganiserSummary",
                new SqlParameter("@OrganiserID", OrganiserID)
           );
        }

        /// <summary>
        /// Returns the RETURN status as int?, or on Npgsql the function's single value.
        /// </summary>
        public Task<int?> DailyOrganiser_FinaliseDOActivityImport(int CalendarID)
        {
            return execSPNoReturn("DailyOrganiser_FinaliseDOActivityImport", CalendarID);
        }

        /// <summary>
        /// One positional argument; the result follows the same rules as
        /// DailyOrganiser_FinaliseDOActivityImport.
        /// </summary>
        public Task<int?> DO_ReleaseTeacherCache(int CalendarID)
        {
            return execSPNoReturn("DO_ReleaseTeacherCache", CalendarID);
        }

        public Task<int?> DO_SetTeacherUncounted(
            int CalendarID,
            DateTime Date,
            int TeacherID,
            decimal Uncounted,
            int RequestorID,
            decimal? CycleLimit = null)
        {
            // CycleLimit is passed before RequestorID, unlike the method's own parameter order,
            // because binding is positional and must follow the procedure's declared order.
            return execSPNoReturn("DO_SetTeacherUncounted", CalendarID, Date, TeacherID, Uncounted, CycleLimit, RequestorID);
        }

        public Task<int?> DO_UpdateEmergencyTeacherCode(
            int CalendarID,
            string OldCode,
            string NewCode)
        {
            return execSPNoReturn("DO_UpdateEmergencyTeacherCode", CalendarID, OldCode, NewCode);
        }

        /// <summary>
        /// Awaits and returns the int RETURN status; the result is the same as returning the task
        /// from execSPReturn directly.
        /// </summary>
        public async Task<int> DO_UpdateTeacherUncounted(
            int CalendarID)
        {
            return await execSPReturn<int>("DO_UpdateTeacherUncounted", CalendarID);
        }
        /// <summary>
        /// Contacts for the user within the school come back as UserInfo rows.
        /// </summary>
        public Task<UserInfo[]> Messaging_Contacts(
            int schoolId,
            int userId)
        {
            return execSPSelect<UserInfo>("Messaging_Contacts",
                new SqlParameter("@SchoolID", schoolId),
                new SqlParameter("@UserID", userId)
                );
        }

        public Task<Messaging_Digest[]> Messaging_Summary(
            int userId)
        {
            return execSPSelect<Messaging_Digest>("Messaging_Summary",
                new SqlParameter("@UserID", userId)
                );
        }

        /// <summary>
        /// recipients is sent as a single string, unchanged; Page and PageSize are passed through
        /// for the procedure to apply, with no check here.
        /// </summary>
        public Task<Messaging_Digest[]> Messaging_Thread(
            int userId,
            string recipients,
            int page,
            int pageSize)
        {
            return execSPSelect<Messaging_Digest>("Messaging_Thread",
                new SqlParameter("@UserID", userId),
                new SqlParameter("@Recipients", recipients),
                new SqlParameter("@Page", page),
                new SqlParameter("@PageSize", pageSize)
                );
        }

        public Task<Messaging_Digest[]> Messaging_Unread(
            int userId,
            int topCount = 20)
        {
            return execSPSelect<Messaging_Digest>("Messaging_Unread",
                new SqlParameter("@UserID", userId),
                new SqlParameter("@TopRecords", topCount)
                );
        }

        /// <summary>
        /// Sends the recipient ID text and returns the integer in each row's Recipients column; a
        /// procedure that returns no rows gives an empty array.
        /// </summary>
        public async Task<int[]> Messaging_VerifyContacts(
            int schoolId,
            int userId,
            string recipientIds)
        {
            var result = await execSPSelect<Messaging_VerifyContacts>("Messaging_VerifyContacts",
                new SqlParameter("@SchoolID", schoolId),
                new SqlParameter("@UserID", userId),
                new SqlParameter("@RecipientIDs", recipientIds)
                );

            // Each returned Recipients value must be a single integer string; int.Parse throws on
            // null, empty or non-numeric text.
            return result.Select(x => int.Parse(x.Recipients)).ToArray();
        }

        public async Task<int> PTD_BuildArchiveCache(
            int ArchiveTDID,
            bool Force = false)
        {
            return await execSPReturn<int>("PTD_BuildArchiveCache", ArchiveTDID, Force);
        }

        /// <summary>
        /// Twenty-three archived timetable sets for one calendar and date, all mapped to
        /// TDS_*Archive row types.
        /// </summary>
        public Task<ProcedureResultSet> PTD_DataBundle(
            int CalendarID,
            DateTime Date)
        {
            // Result set order must match this type list position by position.
            return context.MultipleResultStoredProcedure("PTD_DataBundle", new DbParameter[]
            {
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date),
            }, new Type[]
            {
                typeof(TDS_DaysArchive),
                typeof(TDS_PeriodsArchive),
                typeof(TDS_TimetablesArchive),
                typeof(TDS_ClassesArchive),
                typeof(TDS_CoursesArchive),
                typeof(TDS_ClassGroupsArchive),
                typeof(TDS_RollClassesArchive),
                typeof(TDS_RoomsArchive),
                typeof(TDS_MeetingsArchive),
                typeof(TDS_MeetingAllocationsArchive),
                typeof(TDS_YardDutySessionsArchive),
                typeof(TDS_YardDutyAreasArchive),
                typeof(TDS_MRCGArchive),
                typeof(TDS_MRCGClassGroupsArchive),
                typeof(TDS_RoomUnavailablesArchive),
                typeof(TDS_TeacherUnavailablesArchive),
                typeof(TDS_YardDutyAreaUnavailablesArchive),
                typeof(TDS_StudentLessonsArchive),
                typeof(TDS_TimetableEditsArchive),
                typeof(TDS_MeetingTeachersArchive),
                typeof(TDS_FacultiesArchive),
                typeof(TDS_FacultyGroupsArchive),
                typeof(TDS_YardDutiesArchive),
            });
        }

        /// <summary>
        /// One calendar parameter and one result set.
        /// </summary>
        public Task<PTD_GetArchiveRowOrdersResult[]> PTD_GetArchiveRowOrders(
            int CalendarID)
        {
            return execSPSelect<PTD_GetArchiveRowOrdersResult>("PTD_GetArchiveRowOrders",
                new SqlParameter("@CalendarID", CalendarID)
           );
        }

        public Task<ProcedureResultSet> PTD_GetFileBundle(int timetableId)
        {
            // Starts with the TDArchive header row, followed by its archived parts in the
            // procedure's output order. Reordering here mis-maps the data.
            return context.MultipleResultStoredProcedure("PTD_GetFileBundle", new DbParameter[]
            {
                new SqlParameter("@ArchiveID", timetableId),
            }, new Type[]
            {
                typeof(TDArchive),
                typeof(TDS_DaysArchive),
                typeof(TDS_PeriodsArchive),
                typeof(TDS_YardDutySessionsArchive),
                typeof(TimeframeArchive),
                typeof(TDS_MeetingsArchive),
                typeof(TDS_ClassesArchive),
                typeof(TDS_CoursesArchive),
                typeof(TDS_ClassGroupsArchive),
                typeof(TDS_RollClassesArchive),
                typeof(TDS_MRCGArchive),
                typeof(TDS_RoomsArchive),
                typeof(TDS_YardDutyAreasArchive),
                typeof(TDS_FacultiesArchive),
                typeof(TDS_FacultyGroupsArchive),
                typeof(TDS_FacultyTeachersArchive),
                typeof(OrganiserTeacher),
                typeof(TDS_StudentsArchive),
                typeof(TDS_StudentLessonsArchive),
                typeof(DO_GetLessonDigestResult),
                typeof(TDS_TeacherYardDutyUnavailablesArchive),
                typeof(TDS_TeacherUnavailablesArchive),
                typeof(TDS_RoomUnavailablesArchive),
                typeof(TDS_YardDutiesArchive),
            });
        }

        /// <summary>
        /// Six teacher-related archive sets for one calendar and date, in the order the procedure
        /// returns them.
        /// </summary>
        public Task<ProcedureResultSet> PTD_TeacherDataBundle(
            int CalendarID,
            DateTime Date)
        {
            return context.MultipleResultStoredProcedure("PTD_TeacherDataBundle", new DbParameter[]
            {
                new SqlParameter("@CalendarID", CalendarID),
                new SqlParameter("@Date", Date),
            }, new Type[]
            {
                typeof(TDS_TeachersArchive),
                typeof(TDS_TeacherUnavailablesArchive),
                typeof(TDS_TeacherYardDutyUnavailablesArchive),
                typeof(TDS_MeetingTeachersArchive),
                typeof(TDS_YardDutiesArchive),
                typeof(TDS_FacultyTeachersArchive),
            });
        }

        /// <summary>
        /// Fifteen sets filtered by a teacher code, starting with four absence and cancellation
        /// sets, then seven calendar-activity sets, and ending with OrganiserTeacher.
        /// </summary>
        public Task<ProcedureResultSet> SA_DailyOrganiserForTeacher(int CalendarID, string TeacherCode)
        {
            // The type list must follow the procedure's result set order.
            return context.MultipleResultStoredProcedure("SA_DailyOrganiserForTeacher",
                new DbParameter[] {
                    new SqlParameter("@CalendarID", CalendarID),
                    new SqlParameter("@TeacherCode", TeacherCode),
                },
                new Type[]
                {
                    typeof(DO_TeacherAbsence),
                    typeof(DO_TeacherReplacement),
                    typeof(DO_LessonCancellation),
                    typeof(DO_YardDutyCancellation),
                    typeof(DO_CalendarActivity),
                    typeof(DO_CalendarActivityDay),
                    typeof(DO_CalendarActivityTeacher),
                    typeof(DO_CalendarActivityTimeframe),
                    typeof(DO_CalendarActivityRoom),
                    typeof(DO_CalendarActivityTeacherRoomLink),
                    typeof(DO_CalendarActivityStudent),
                    typeof(DO_RoomReplacement),
                    typeof(DO_RoomAvailability),
                    typeof(DO_StudentAttendanceChange),
                    typeof(OrganiserTeacher),
                });
        }

        /// <summary>
        /// Nineteen archived timetable sets for one teacher on one date; like the other bundles,
        /// the list is matched to the sets by position.
        /// </summary>
        public Task<ProcedureResultSet> SA_PublishedTimetableForTeacher(int CalendarID, DateTime Date, string TeacherCode)
        {
            return context.MultipleResultStoredProcedure("SA_PublishedTimetableForTeacher",
                new DbParameter[] {
                    new SqlParameter("@CalendarID", CalendarID),
                    new SqlParameter("@Date", Date),
                    new SqlParameter("@TeacherCode", TeacherCode),
                },
                new Type[]
                {
                    typeof(TDS_DaysArchive),
                    typeof(TDS_PeriodsArchive),
                    typeof(TDS_TimetablesArchive),
                    typeof(TDS_ClassesArchive),
                    typeof(TDS_CoursesArchive),
                    typeof(TDS_ClassGroupsArchive),
                    typeof(TDS_RollClassesArchive),
                    typeof(TDS_MeetingsArchive),
                    typeof(TDS_MeetingAllocationsArchive),
                    typeof(TDS_YardDutySessionsArchive),
                    typeof(TDS_YardDutyAreasArchive),
                    typeof(TDS_YardDutiesArchive),
                    typeof(TDS_MRCGArchive),
                    typeof(TDS_MRCGClassGroupsArchive),
                    typeof(TDS_RoomUnavailablesArchive),
                    typeof(TDS_TeacherUnavailablesArchive),
                    typeof(TDS_TeacherYardDutyUnavailablesArchive),
                    typeof(TDS_StudentLessonsArchive),
                    typeof(TDS_TimetableEditsArchive),
                });
        }

        /// <summary>
        /// StartDate and EndDate are nullable and sent by name; nine archive sets come back.
        /// </summary>
        public Task<ProcedureResultSet> SA_ReplacementTimetableForTeacher(int CalendarID, DateTime Date, string TeacherCode, DateTime? StartDate, DateTime? EndDate)
        {
            return context.MultipleResultStoredProcedure("SA_ReplacementTimetableForTeacher",
                new DbParameter[] {
                    new SqlParameter("@CalendarID", CalendarID),
                    new SqlParameter("@Date", Date),
                    new SqlParameter("@TeacherCode", TeacherCode),
                    new SqlParameter("@StartDate", StartDate),
                    new SqlParameter("@EndDate", EndDate),
                },
                new Type[]
                {
                    typeof(TDS_TimetablesArchive),
                    typeof(TDS_ClassesArchive),
                    typeof(TDS_CoursesArchive),
                    typeof(TDS_ClassGroupsArchive),
                    typeof(TDS_RollClassesArchive),
                    typeof(TDS_YardDutyAreasArchive),
                    typeof(TDS_MRCGArchive),
                    typeof(TDS_MRCGClassGroupsArchive),
                    typeof(TDS_StudentLessonsArchive),
                });
        }

        /// <summary>
        /// An array passed to the params argument is used as the parameter list itself.
        /// </summary>
        public Task<StudentsForClassResult[]> SA_StudentsForTeacherClass(int CalendarID, string TeacherCode, int tfOrderNum, DateTime Date)
        {
            // A SqlParameter[] is accepted for the DbParameter[] params argument through array
            // covariance.
            return execSPSelect<StudentsForClassResult>("SA_StudentsForTeacherClass",
                new SqlParameter[] {
                    new SqlParameter("@CalendarID", CalendarID),
                    new SqlParameter("@TeacherCode", TeacherCode),
                    new SqlParameter("@tfOrderNum", tfOrderNum),
                    new SqlParameter("@Date", Date),
                }
           );
        }

        /// <summary>
        /// The order here is FileID, Name, UserID, unlike DO_Copy, which takes its ID before its
        /// user and ends with the name; each follows its own procedure's parameter order.
        /// </summary>
        public Task<int> ST_Copy(
            int FileID,
            string Name,
            int UserID)
        {
            return execSPReturn<int>("ST_Copy", FileID, Name, UserID);
        }

        public Task<int> ST_CopyClassConstraints(
            int FileID,
            int CurrentFileID,
            int type)
        {
            return execSPReturn<int>("ST_CopyClassConstraints", FileID, CurrentFileID, type);
        }

        /// <summary>
        /// Positional FileID and UserID; returns the status as int?.
        /// </summary>
        public Task<int?> ST_EnsureStaffingAllocationConstraints(
            int FileID,
            int UserID)
        {
            return execSPNoReturn("ST_EnsureStaffingAllocationConstraints", FileID, UserID);
        }

        /// <summary>
        /// One positional FileID; returns the status as int?.
        /// </summary>
        public Task<int?> ST_EnsureStaffingConstraintClasses(
            int FileID)
        {
            return execSPNoReturn("ST_EnsureStaffingConstraintClasses", FileID);
        }

        /// <summary>
        /// One positional FileID; returns the status as int?.
        /// </summary>
        public Task<int?> ST_EnsureStaffingConstraints(
            int FileID)
        {
            return execSPNoReturn("ST_EnsureStaffingConstraints", FileID);
        }

        /// <summary>
        /// No arguments, so on Npgsql the query is "SELECT ST_EnsureStaffingSubjectClassCodes() AS
        /// "Value"".
        /// </summary>
        public Task<int?> ST_EnsureStaffingSubjectClassCodes()
        {
            return execSPNoReturn("ST_EnsureStaffingSubjectClassCodes");
        }

        /// <summary>
        /// One positional FileID; returns the status as int?.
        /// </summary>
        public Task<int?> ST_EnsureStaffingSubjectClassCodesForFile(
            int FileID)
        {
            return execSPNoReturn("ST_EnsureStaffingSubjectClassCodesForFile", FileID);
        }

        /// <summary>
        /// One positional FileID; returns the status as int?.
        /// </summary>
        public Task<int?> ST_EnsureStaffingSubjectClassCodesForNewClasses(
            int FileID)
        {
            return execSPNoReturn("ST_EnsureStaffingSubjectClassCodesForNewClasses", FileID);
        }

        public Task<int?> ST_EnsureStaffingSubjectClasses(
            int FileID,
            bool UpdateNewClassesOnly = false)
        {
            return execSPNoReturn("ST_EnsureStaffingSubjectClasses", FileID, UpdateNewClassesOnly);
        }

        /// <summary>
        /// Fourteen sets: the same list as SA_DailyOrganiserForTeacher except that it has no
        /// DO_YardDutyCancellation set, so positions after the third differ from the teacher
        /// version.
        /// </summary>
        public Task<ProcedureResultSet> SU_DailyOrganiserForStudent(int CalendarID, string StudentCode)
        {
            return context.MultipleResultStoredProcedure("SU_DailyOrganiserForStudent",
                new DbParameter[] {
                    new SqlParameter("@CalendarID", CalendarID),
                    new SqlParameter("@StudentCode", StudentCode),
                },
                new Type[]
                {
                    typeof(DO_TeacherAbsence),
                    typeof(DO_TeacherReplacement),
                    typeof(DO_LessonCancellation),
                    typeof(DO_CalendarActivity),
                    typeof(DO_CalendarActivityDay),
                    typeof(DO_CalendarActivityTeacher),
                    typeof(DO_CalendarActivityTimeframe),
                    typeof(DO_CalendarActivityRoom),
                    typeof(DO_CalendarActivityTeacherRoomLink),
                    typeof(DO_CalendarActivityStudent),
                    typeof(DO_RoomReplacement),
                    typeof(DO_RoomAvailability),
                    typeof(DO_StudentAttendanceChange),
                    typeof(OrganiserTeacher),
                });
        }

        /// <summary>
        /// Ten archived timetable sets for one student on one date.
        /// </summary>
        public Task<ProcedureResultSet> SU_PublishedTimetableForStudent(int CalendarID, DateTime Date, string StudentCode)
        {
            return context.MultipleResultStoredProcedure("SU_PublishedTimetableForStudent",
                new DbParameter[] {
                    new SqlParameter("@CalendarID", CalendarID),
                    new SqlParameter("@Date", Date),
                    new SqlParameter("@StudentCode", StudentCode),
                },
                new Type[]
                {
                    typeof(TDS_DaysArchive),
                    typeof(TDS_PeriodsArchive),
                    typeof(TDS_TimetablesArchive),
                    typeof(TDS_ClassesArchive),
                    typeof(TDS_CoursesArchive),
                    typeof(TDS_ClassGroupsArchive),
                    typeof(TDS_RollClassesArchive),
                    typeof(TDS_MRCGArchive),
                    typeof(TDS_MRCGClassGroupsArchive),
                    typeof(TDS_TimetableEditsArchive),
                });
        }

        /// <summary>
        /// Seven archived sets for one student; the type list must follow the procedure's result
        /// order.
        /// </summary>
        public Task<ProcedureResultSet> SU_ReplacementTimetableForStudent(int CalendarID, DateTime Date, string StudentCode)
        {
            return context.MultipleResultStoredProcedure("SU_ReplacementTimetableForStudent",
                new DbParameter[] {
                    new SqlParameter("@CalendarID", CalendarID),
                    new SqlParameter("@Date", Date),
                    new SqlParameter("@StudentCode", StudentCode),
                },
                new Type[]
                {
                    typeof(TDS_TimetablesArchive),
                    typeof(TDS_ClassesArchive),
                    typeof(TDS_CoursesArchive),
                    typeof(TDS_ClassGroupsArchive),
                    typeof(TDS_RollClassesArchive),
                    typeof(TDS_MRCGArchive),
                    typeof(TDS_MRCGClassGroupsArchive),
                });
        }

        /// <summary>
        /// Same shape as SA_StudentsForTeacherClass, but with a student code; the explicit array is
        /// passed as the whole parameter list.
        /// </summary>
        public Task<StudentsForClassResult[]> SU_StudentsForStudentClass(int CalendarID, string StudentCode, int tfOrderNum, DateTime Date)
        {
            return execSPSelect<StudentsForClassResult>("SU_StudentsForStudentClass",
                new SqlParameter[] {
                    new SqlParameter("@CalendarID", CalendarID),
                    new SqlParameter("@StudentCode", StudentCode),
                    new SqlParameter("@tfOrderNum", tfOrderNum),
                    new SqlParameter("@Date", Date),
                }
           );
        }

        /// <summary>
        /// Five positional values; the int result is the RETURN status from execSPReturn.
        /// </summary>
        public Task<int> WP_Copy(
            int FileID,
            string Name,
            int UserID,
            bool CopyStudents = true,
            bool CopyPreferences = true)
        {
            // Positional binding: CopyStudents precedes CopyPreferences, as in the procedure.
            return execSPReturn<int>("WP_Copy", FileID, Name, UserID, CopyStudents, CopyPreferences);
        }

        public Task<int> WP_CopyGroup(
            int GroupID,
            string Name,
            int UserID,
            bool CopySubjects = true,
            bool CopyQuestions = true)
        {
            return execSPReturn<int>("WP_CopyGroup", GroupID, Name, UserID, CopySubjects, CopyQuestions);
        }

        public Task<WP_FileListResult[]> WP_FileList(
            int SchoolID,
            int Mode,
            int UserID,
            Guid SessionToken)
        {
            return execSPSelect<WP_FileListResult>("WP_FileList",
                new SqlParameter("@SchoolID", SchoolID),
                new SqlParameter("@Mode", Mode),
                new SqlParameter("@UserID", UserID),
                new SqlParameter("@SessionToken", SessionToken)
           );
        }

        /// <summary>
        /// Three result sets, in order WP_Subject, Subject and WP_GetSubjectsResult, with the two
        /// flags sent as bits.
        /// </summary>
        public Task<ProcedureResultSet> WP_GetSubjects(
            int FileID,
            bool NotRecycled,
            bool ExcludeNotInUseSubjects)
        {
            return context.MultipleResultStoredProcedure("WP_GetSubjects", new DbParameter[]
            {
                new SqlParameter("@FileID", FileID),
                new SqlParameter("@NotRecycled", NotRecycled),
                new SqlParameter("@ExcludeNotInUseSubjects", ExcludeNotInUseSubjects),
            }, new Type[]
            {
                typeof(WP_Subject),
                typeof(Subject),
                typeof(WP_GetSubjectsResult),
            });
        }

        /// <summary>
        /// FileID defaults to 0, which is sent as an ordinary value, the same pattern as
        /// DO_LastEdited.
        /// </summary>
        public Task<WP_LastEditedResult[]> WP_LastEdited(
            int FileID = 0)
        {
            return execSPSelect<WP_LastEditedResult>("WP_LastEdited",
                new SqlParameter("@FileID", FileID)
           );
        }
    }
}
