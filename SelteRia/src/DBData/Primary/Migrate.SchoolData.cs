/*
 * Copies one school's data out of a primary TDS database into a database of its own, then points
 * the school's record in the sign-in store at the new database. MigrateData runs the copy steps in
 * a fixed order inside one transaction on the new database. Each step reads from contextPrimary,
 * either from a table or through a stored procedure, and writes to context with BulkInsertAsync or
 * with AddRange followed by SaveChanges. MigrateLoginData moves Fido2 credentials into the sign-in
 * store in its own transaction. Other public methods copy subsets: a date range, rows changed
 * since a time, or archive rows not yet present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary.Model;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore.Storage;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        /// <summary>
        /// Moves the Fido2 credentials of the given users from the primary database into the
        /// sign-in store and switches the school's database name, all in one transaction on the
        /// sign-in store. Credentials for users who already have a row there are left out. The
        /// reads from the primary database are not part of that transaction, so only the writes to
        /// the sign-in store are committed or rolled back together.
        /// </summary>
        public static async Task MigrateLoginData(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            // Three disposables are created in order and disposed in reverse order, so the
            // transaction ends before authContext does. The transaction is opened on authContext
            // alone, which makes contextPrimary a plain reader.
            using (var contextPrimary = new TDSContext(primaryDatabase))
            using (var authContext = await AuthContext.GetContext())
            using (var transaction = authContext.Database.BeginTransaction())
            {
                // The exception is held rather than thrown from the catch block so that the
                // connection close below runs on both the success path and the failure path.
                Exception exception = null;
                try
                {
                    // Loads the UserID of every credential already in the sign-in store into
                    // memory. The next query sends this array to the primary database as a list.
                    // For example, if the store holds users 4 and 9 and userIds is 4 and 7, only
                    // user 7's rows are read.
                    var existingUserIds = await authContext.UserFido2s.Select(a => a.UserID).ToArrayAsync();
                    // The projection builds sign-in store entities from three columns of the
                    // primary rows. Any other property of Authentication.Model.UserFido2 keeps its
                    // default value.
                    var userLogins = await contextPrimary.UserFido2s.Where(a => userIds.Contains(a.UserID) && !existingUserIds.Contains(a.UserID)).Select(a => new Authentication.Model.UserFido2 {
                        UserID = a.UserID,
                        CredentialId = a.CredentialId,
                        PasswordlessPublicKey = a.PasswordlessPublicKey,
                    }).ToArrayAsync();
                    await authContext.UserFido2s.AddRangeAsync(userLogins);
                    // FirstAsync throws when no school has this ID. The catch below then rolls
                    // back, so the staged credentials are not saved either.
                    var school = await authContext.Schools.FirstAsync(a => a.SchoolID == schoolId);
                    // The database name changes only while it still names the primary database. A
                    // record that already points somewhere else is left as it is, so running the
                    // method again does not move it.
                    if (school.Database == primaryDatabase)
                    {
                        school.Database = dbName;
                    }
                    // One SaveChanges writes the new credentials and the school change together,
                    // and the commit makes both visible at once.
                    await authContext.SaveChangesAsync();
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    // Undoes every write made through authContext in this call, including the
                    // school switch.
                    await transaction.RollbackAsync();
                    exception = ex;
                }
                // Runs whether or not the try block failed, and comes before the rethrow so that
                // the connection is released first.
                await authContext.Database.CloseConnectionAsync();
                if (exception != null) throw exception;
            }
        }

        /// <summary>
        /// Copies one school's data from primaryDatabase into dbName inside one transaction on the
        /// new database, logging each step, then points the school's sign-in record at dbName. If
        /// any copy step throws, everything written to the new database is rolled back and the exception
        /// reaches the caller.
        /// </summary>
        public static async Task MigrateData(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId, ILogger logger)
        {
            // The new database (dbName) receives all writes and holds the transaction. The primary
            // database is only read and takes no part in the transaction, so a rollback never
            // touches it.
            using (var context = new TDSContext(dbName))
            using(var contextPrimary = new TDSContext(primaryDatabase))
            using (var transaction = context.Database.BeginTransaction())
            {
                // As in MigrateLoginData, the exception is held until the connection has been
                // closed.
                Exception exception = null;
                try
                {
                    // EF Core reads this value as seconds, so each command sent through this
                    // context's database facade may run for up to 6000 s, which is 100 minutes.
                    context.Database.SetCommandTimeout(6000);
                    logger.LogInformation("migrating archives");
                    await MigrateArchive(contextPrimary, context);
                    logger.LogInformation("migrating running plans");
                    await MigrateRunningPlan(contextPrimary, context);
                    logger.LogInformation("migrating periods");
                    await MigratePeriods(contextPrimary, context);
                    logger.LogInformation("migrating teacher");
                    // MigrateTeacher, MigratePayroll and MigrateRollCalls are the only steps that
                    // take userIds. The other steps copy whole tables or whatever their stored
                    // procedures return.
                    await MigrateTeacher(userIds, contextPrimary, context);
                    logger.LogInformation("migrating payroll and users");
                    // MigratePayroll looks up teachers in the primary database for its leave rows.
                    // The TeacherUnavailabilities rows it writes use the same TeacherID values
                    // that MigrateTeacher has just copied.
                    await MigratePayroll(userIds, contextPrimary, context);
                    logger.LogInformation("migrating user notification");
                    // Called without lastUpdate, so every notification row is copied rather than
                    // only recent changes.
                    await MigrateUserNotification(contextPrimary, context);
                    logger.LogInformation("migrating one time periods");
                    // MigrateOneTimePeriods copies YearLevels, and MigrateYearLevels copies
                    // OneTimeDates and the one-time period tables. MigrateSetings reads YearLevels
                    // through UpdateSchoolMayDatabase, so both calls run before it.
                    await MigrateOneTimePeriods(contextPrimary, context);
                    logger.LogInformation("migrating year levels");
                    await MigrateYearLevels(contextPrimary, context);
                    logger.LogInformation("migrating rolllclasses");
                    await MigrateRollClasses(contextPrimary, context);
                    logger.LogInformation("migrating class scrape");
                    await MigrateClassScrape(contextPrimary, context);
                    logger.LogInformation("migrating yard duty");
                    await MigrateYardDuty(contextPrimary, context);
                    logger.LogInformation("migrating settings");
                    // The School rows are copied here. The SQL in UpdateSchoolMayDatabase then
                    // updates columns on those rows.
                    await MigrateSetings(contextPrimary, context);
                    logger.LogInformation("migrating courses");
                    await MigrateCourses(contextPrimary, context);
                    logger.LogInformation("migrating global resources");
                    await MigrateGlobalResource(contextPrimary, context);
                    logger.LogInformation("migrating global file requests");
                    await MigrateGlobalFileRequest(contextPrimary, context);
                    logger.LogInformation("migrating meetings");
                    await MigrateMeeting(contextPrimary, context);
                    logger.LogInformation("migrating students");
                    await MigrateStudents(contextPrimary, context);
                    logger.LogInformation("migrating groups");
                    // MigrateGroup copies MRCGs and MRCGClassGroups well before
                    // MigrateAllocationAndMRCGForContext. In this sequence the later step's
                    // emptiness checks therefore skip their inserts, unless the primary database
                    // has no rows in those tables.
                    await MigrateGroup(contextPrimary, context);
                    logger.LogInformation("migrating group rooms");
                    await MigrateGroupRoom(contextPrimary, context);
                    logger.LogInformation("migrating qgroup unavailable");
                    await MigrateGroupUnavailable(contextPrimary, context);
                    logger.LogInformation("migrating timetable edit");
                    await MigrateTimetableEdit(contextPrimary, context);
                    logger.LogInformation("migrating teacher unavailable");
                    await MigrateTeacherUnavailable(contextPrimary, context);
                    logger.LogInformation("migrating room unavailable");
                    await MigrateRoomUnavailable(contextPrimary, context);
                    logger.LogInformation("migrating faculty group");
                    await MigrateFacultyGroup(contextPrimary, context);
                    logger.LogInformation("migrating faculty");
                    await MigrateFaculty(contextPrimary, context);
                    logger.LogInformation("migrating faculty teacher");
                    await MigrateFacultyTeacher(contextPrimary, context);
                    logger.LogInformation("migrating meeting teacher");
                    await MigrateMeetingTeacher(contextPrimary, context);
                    logger.LogInformation("migrating meeting allocation");
                    await MigrateMeetingAllocation(contextPrimary, context);
                    logger.LogInformation("migrating meeting unavailable");
                    await MigrateMeetingUnavailable(contextPrimary, context);
                    logger.LogInformation("migrating yard duty session");
                    // These calls use the overloads without dates, which copy every session and
                    // every area-unavailable row.
                    await MigrateYardDutySessions(contextPrimary, context);
                    logger.LogInformation("migrating yard duty area unavailable");
                    await MigrateYardDutyAreaUnavailable(contextPrimary, context);
                    logger.LogInformation("migrating yard duty area");
                    await MigrateYardDutyArea(contextPrimary, context);
                    logger.LogInformation("migrating teacher yard duty unavailable");
                    await MigrateTeacherYardDutyUnavailable(contextPrimary, context);
                    logger.LogInformation("migrating unscheduled duty");
                    await MigrateUnscheduledDuty(contextPrimary, context);
                    logger.LogInformation("migrating classes");
                    await MigrateClasses(contextPrimary, context);
                    logger.LogInformation("migrating allocations and mrcg");
                    // These three steps are the ones MigrateTimetables also runs. Here they run
                    // without the udt_dt_datetime create and drop that MigrateTimetables adds
                    // around them.
                    await MigrateAllocationAndMRCGForContext(contextPrimary, context);
                    logger.LogInformation("migrating student lessons");
                    await MigrateLessons(contextPrimary, context);
                    logger.LogInformation("migrating timetables");
                    await MigrateTimetableForContext(contextPrimary, context);
                    logger.LogInformation("migrating FCMRs");
                    await MigrateFCMRs(contextPrimary, context);
                    logger.LogInformation("migrating documents");
                    await MigrateDocuments(contextPrimary, context);
                    logger.LogInformation("migrating activities");
                    await MigrateActivities(contextPrimary, context);
                    logger.LogInformation("migrating tutor");
                    await MigrateTutors(contextPrimary, context);
                    logger.LogInformation("migrating assistants");
                    await MigrateAssistants(contextPrimary, context);
                    logger.LogInformation("migrating web push notification");
                    await MigrateWebPushNotification(contextPrimary, context);
                    logger.LogInformation("migrating questionnaires");
                    await MigrateQuestionnaire(contextPrimary, context);
                    logger.LogInformation("migrating survey");
                    await MigrateSurveys(contextPrimary, context);
                    logger.LogInformation("migrating resource area");
                    await MigrateResourceAreas(contextPrimary, context);
                    logger.LogInformation("migrating resource return");
                    await MigrateResourceReturns(contextPrimary, context);
                    logger.LogInformation("migrating resource");
                    await MigrateResources(contextPrimary, context);
                    logger.LogInformation("migrating roll calls");
                    await MigrateRollCalls(userIds, contextPrimary, context);
                    logger.LogInformation("migrating absence file");
                    await MigrateAbsenceFiles(contextPrimary, context);

                    // The commit is reached only after every step above has finished without
                    // throwing, so the new database receives either all of the copied data or none
                    // of it.
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    // Undoes the bulk inserts and the SaveChanges calls made through context in
                    // this call.
                    await transaction.RollbackAsync();
                    exception = ex;
                }
                await context.Database.CloseConnectionAsync();
                // An exception ends the method here, so the sign-in record below is never switched
                // after a failed copy.
                if (exception != null) throw exception;

                // The switch goes through a separate sign-in context, once the new database has
                // committed. As in MigrateLoginData, the record changes only if it still names
                // primaryDatabase.
                using var authContext = await AuthContext.GetContext();
                // At this point the new database has already committed. If FirstAsync throws
                // because the school ID is missing, the new database stays filled and the sign-in
                // record stays unchanged.
                var school = await authContext.Schools.FirstAsync(a => a.SchoolID == schoolId);
                if (school.Database == primaryDatabase)
                {
                    school.Database = dbName;
                    await authContext.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Copies every AbsenceFiles row unchanged.
        /// </summary>
        public static async Task MigrateAbsenceFiles(TDSContext contextPrimary, TDSContext context)
        {
            var data = await contextPrimary.AbsenceFiles.ToArrayAsync();
            await context.AbsenceFiles.BulkInsertAsync(data);
        }

        /// <summary>
        /// Copies roll-call absence, absence-period, roll, scan and statistic-status data for the
        /// given users. Each set comes from a stored procedure on the primary database and is
        /// bulk-inserted into the matching table of the new database.
        /// </summary>
        public static async Task MigrateRollCalls(IEnumerable<int> userIds, TDSContext contextPrimary, TDSContext context)
        {
            // FromSqlInterpolated turns the interpolated value into a single SQL parameter. For
            // userIds 4, 7 and 9 the parameter is the string "4,7,9", which is passed to
            // dbo.FsidCsvToSet; that function's items column fills the udt_id_list table variable
            // handed to the procedure.
            var rc = await contextPrimary.RCAbsences.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
INSERT INTO @usr_ids SELECT items FROM dbo.FsidCsvToSet({string.Join(',', userIds)});
exec [sp_RC_GetAbsenceData_v2] null, @usr_ids, 0;").ToArrayAsync();
            await context.RCAbsences.BulkInsertAsync(rc);
            
            // Uses the same user-ID batch and argument pattern as the absence query, but calls the
            // absence-period procedure.
            var rcp = await contextPrimary.RCAbsencePeriods.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
INSERT INTO @usr_ids SELECT items FROM dbo.FsidCsvToSet({string.Join(',', userIds)});
exec [sp_RC_GetAbsencePeriods_v2] null, @usr_ids, 0;").ToArrayAsync();
            await context.RCAbsencePeriods.BulkInsertAsync(rcp);
            
            var roll = await contextPrimary.RCRolls.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
INSERT INTO @usr_ids SELECT items FROM dbo.FsidCsvToSet({string.Join(',', userIds)});
exec [sp_RC_GetRollData_v3] null, @usr_ids, 0;").ToArrayAsync();
            await context.RCRolls.BulkInsertAsync(roll);
            
            // Both procedure arguments are sent as named parameters, each with the value false.
            SqlParameter divided = new SqlParameter("@DividedRoom", false);
            SqlParameter dkey = new SqlParameter("@RCRoomDisableKey", false);

            // FromSqlRaw binds these two SqlParameter objects by name to the placeholders in the
            // command text. This call takes no user IDs, so it copies whatever scan data the
            // procedure returns for the two flags.
            var scan = await contextPrimary.RCRollScans.FromSqlRaw("sp_RC_GetScanData_v3 @DividedRoom, @RCRoomDisableKey", divided, dkey).ToArrayAsync();
            await context.RCRollScans.BulkInsertAsync(scan);

            // Status data is requested for the same user set as the absence and roll queries
            // above.
            var status = await contextPrimary.RCStatisticStatuses.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
INSERT INTO @usr_ids SELECT items FROM dbo.FsidCsvToSet({string.Join(',', userIds)});
exec [sp_RC_GetStatusData_v3] null, @usr_ids, 0;").ToArrayAsync();
            await context.RCStatisticStatuses.BulkInsertAsync(status);
        }

        /// <summary>
        /// Copies AbsenceReasons and rewrites messages that begin with an opening square bracket.
        /// AbsenceMessage must not be null, because StartsWith would then throw a
        /// NullReferenceException.
        /// </summary>
        private static async Task MigrateAbsenceReasons(TDSContext contextPrimary, TDSContext context)
        {
            var data = await contextPrimary.AbsenceReasons.ToArrayAsync();
            foreach (var item in data)
            {
                // Only messages that start with an opening square bracket change. In those, every
                // square bracket and every single quote is removed wherever it appears; for
                // example, ['Sick'] becomes Sick. Other messages are inserted as they were read.
                if (item.AbsenceMessage.StartsWith("["))
                {
                    item.AbsenceMessage = item.AbsenceMessage.Replace("[", "");
                    item.AbsenceMessage = item.AbsenceMessage.Replace("]", "");
                    item.AbsenceMessage = item.AbsenceMessage.Replace("'", "");
                }
            }
            await context.AbsenceReasons.BulkInsertAsync(data);
        }

        /// <summary>
        /// Copies every Resources row. AsNoTracking keeps the primary context from tracking the
        /// entities that are then handed to the bulk insert.
        /// </summary>
        public static async Task MigrateResources(TDSContext contextPrimary, TDSContext context)
        {
            var data = await contextPrimary.Resources.AsNoTracking().ToArrayAsync();
            await context.Resources.BulkInsertAsync(data);
        }

        /// <summary>
        /// Copies every ResourceReturns row unchanged.
        /// </summary>
        public static async Task MigrateResourceReturns(TDSContext contextPrimary, TDSContext context)
        {
            var data = await contextPrimary.ResourceReturns.AsNoTracking().ToArrayAsync();
            await context.ResourceReturns.BulkInsertAsync(data);
        }

        /// <summary>
        /// Copies every ResourceAreas row unchanged.
        /// </summary>
        public static async Task MigrateResourceAreas(TDSContext contextPrimary, TDSContext context)
        {
            var data = await contextPrimary.ResourceAreas.AsNoTracking().ToArrayAsync();
            await context.ResourceAreas.BulkInsertAsync(data);
        }

        /// <summary>
        /// Copies surveys, then their recipients and options, then responses, response options and
        /// response files, in that order.
        /// </summary>
        public static async Task MigrateSurveys(TDSContext contextPrimary, TDSContext context)
        {
            var survey = await contextPrimary.Surveys.AsNoTracking().ToArrayAsync();
            await context.Surveys.BulkInsertAsync(survey);

            var surveyRecipient = await contextPrimary.SurveyRecipients.AsNoTracking().ToArrayAsync();
            await context.SurveyRecipients.BulkInsertAsync(surveyRecipient);

            var surveyOption = await contextPrimary.SurveyOptions.AsNoTracking().ToArrayAsync();
            await context.SurveyOptions.BulkInsertAsync(surveyOption);

            // The three response queries declare a udt_id_list variable and pass it to the
            // procedure without inserting anything, so each procedure receives an empty
            // table-valued argument.
            var surveyResponse = await contextPrimary.SurveyResponses.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
exec [dbo].[sp_SU_GetAllResponse] @usr_ids;").ToArrayAsync();
            await context.SurveyResponses.BulkInsertAsync(surveyResponse);

            var surveyResponseOption = await contextPrimary.SurveyResponseOptions.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
exec [dbo].[sp_SU_GetAllResponseOptions] @usr_ids;").ToArrayAsync();
            await context.SurveyResponseOptions.BulkInsertAsync(surveyResponseOption);

            var surveyResponseFile = await contextPrimary.SurveyResponseFiles.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
exec [dbo].[sp_SU_GetAllResponseFiles] @usr_ids;").ToArrayAsync();
            await context.SurveyResponseFiles.BulkInsertAsync(surveyResponseFile);
        }

        /// <summary>
        /// Questionnaires marked Deleted are left out, but questions, question responses and
        /// recipients are copied in full, including any that belong to a left-out questionnaire.
        /// </summary>
        public static async Task MigrateQuestionnaire(TDSContext contextPrimary, TDSContext context)
        {
            var questionnaire = await contextPrimary.Questionnaires.AsNoTracking().Where(a => !a.Deleted).ToArrayAsync();
            await context.Questionnaires.BulkInsertAsync(questionnaire);

            var questionnaireQuestion = await contextPrimary.QuestionnaireQuestions.AsNoTracking().ToArrayAsync();
            await context.QuestionnaireQuestions.BulkInsertAsync(questionnaireQuestion);

            var questionnaireQuestionResponse = await contextPrimary.QuestionnaireQuestionResponses.AsNoTracking().ToArrayAsync();
            await context.QuestionnaireQuestionResponses.BulkInsertAsync(questionnaireQuestionResponse);

            var questionnaireRecipient = await contextPrimary.QuestionnaireRecipients.AsNoTracking().ToArrayAsync();
            await context.QuestionnaireRecipients.BulkInsertAsync(questionnaireRecipient);
        }

        /// <summary>
        /// Copies every WebPushNotifications row unchanged.
        /// </summary>
        public static async Task MigrateWebPushNotification(TDSContext contextPrimary, TDSContext context)
        {
            var schoolTools = await contextPrimary.WebPushNotifications.AsNoTracking().ToArrayAsync();
            await context.WebPushNotifications.BulkInsertAsync(schoolTools);
        }

        /// <summary>
        /// Inserts through the change tracker rather than the bulk API. SaveChanges writes the rows
        /// inside the transaction that is current on context.
        /// </summary>
        public static async Task MigrateAssistants(TDSContext contextPrimary, TDSContext context)
        {
            await context.Assistants.AddRangeAsync(await contextPrimary.Assistants.AsNoTracking().ToArrayAsync());
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Same tracked insert pattern as MigrateAssistants, applied to Tutors.
        /// </summary>
        public static async Task MigrateTutors(TDSContext contextPrimary, TDSContext context)
        {
            await context.Tutors.AddRangeAsync(await contextPrimary.Tutors.AsNoTracking().ToArrayAsync());
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Activities come from a procedure that is handed an empty udt_id_list variable.
        /// </summary>
        public static async Task MigrateActivities(TDSContext contextPrimary, TDSContext context)
        {
            var activity = await contextPrimary.Activities.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
exec [dbo].[sp_ATV_GetActivityData] @usr_ids;").ToArrayAsync();
            await context.Activities.BulkInsertAsync(activity);
        }

        /// <summary>
        /// Copies document data in this order: documents, recipients, acknowledgments, files and
        /// views. Every set except DocumentFiles comes from a procedure that receives an empty
        /// udt_id_list variable.
        /// </summary>
        public static async Task MigrateDocuments(TDSContext contextPrimary, TDSContext context)
        {
            var document = await contextPrimary.Documents.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
exec [dbo].[sp_DSTR_GetGroupData] @usr_ids;").ToArrayAsync();
            await context.Documents.BulkInsertAsync(document);

            
            var documentRecipient = await contextPrimary.DocumentRecipients.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
exec [dbo].[sp_DSTR_GetGroupDetail] @usr_ids;").ToArrayAsync();
            await context.DocumentRecipients.BulkInsertAsync(documentRecipient);
            


            var documentAcknowledgment = await contextPrimary.DocumentAcknowledgments.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
exec [dbo].[sp_DSTR_GetRecipientData] @usr_ids;").ToArrayAsync();
            await context.DocumentAcknowledgments.BulkInsertAsync(documentAcknowledgment);

            // DocumentFiles is the one document table read directly rather than through a
            // procedure.
            var documentFile = await contextPrimary.DocumentFiles.AsNoTracking().ToArrayAsync();
            await context.DocumentFiles.BulkInsertAsync(documentFile);

            var documentView = await contextPrimary.DocumentViews.FromSqlInterpolated($@"
DECLARE @usr_ids udt_id_list;
exec [dbo].[sp_DSTR_GetViewData] @usr_ids;").ToArrayAsync();
            await context.DocumentViews.BulkInsertAsync(documentView);
        }

        /// <summary>
        /// Copies every FileOwnerAccesses row through the change tracker, saved with SaveChanges.
        /// </summary>
        public static async Task MigrateFCMRs(TDSContext contextPrimary, TDSContext context)
        {
            await context.FileOwnerAccesses.AddRangeAsync(await contextPrimary.FileOwnerAccesses.AsNoTracking().ToArrayAsync());
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Copies timetables, then their lessons and notes.
        /// </summary>
        public static async Task MigrateTimetableForContext(TDSContext contextPrimary, TDSContext context)
        {
            // The projection reads only the listed Timetable columns. Any other property on the
            // inserted entities keeps its default value.
            var timetables = await contextPrimary.Timetables.Select(a => new Model.Timetable
            {
                TimetableID = a.TimetableID,
                TimetableName = a.TimetableName,
                Description = a.Description,
                LockStudent = a.LockStudent,
                LockTeacherRoom = a.LockTeacherRoom,
                Colour = a.Colour,
                SearchedDate = a.SearchedDate,
                GlobalClassName = a.GlobalClassName,
                YearCode = a.YearCode,
                DurationWeek = a.DurationWeek,
                DefaultWeighting = a.DefaultWeighting,
                CalculateFTE = a.CalculateFTE,
                ShowDuress = a.ShowDuress,
                LockSplit = a.LockSplit,
                LockLesson = a.LockLesson,
            }).ToArrayAsync();
            await context.Timetables.BulkInsertAsync(timetables);
            var timetableLessons = await contextPrimary.TimetableLessons.AsNoTracking().ToArrayAsync();
            await context.TimetableLessons.BulkInsertAsync(timetableLessons);
            var timetableNotes = await contextPrimary.TimetableNotes.AsNoTracking().ToArrayAsync();
            await context.TimetableNotes.BulkInsertAsync(timetableNotes);
        }

        /// <summary>
        /// The procedure receives two declared but empty table variables, one for course IDs and
        /// one for lesson exception IDs.
        /// </summary>
        public static async Task MigrateLessons(TDSContext contextPrimary, TDSContext context)
        {
            var studentLesson = await contextPrimary.StudentLessons.FromSqlInterpolated($@"
DECLARE @CourseIDSet udt_id_list;
DECLARE @LessonExceptionIDSet udt_id_list;
exec [dbo].[sp_CR_GetStudentLessonData] @CourseIDSet, @LessonExceptionIDSet;").ToArrayAsync();
            await context.StudentLessons.BulkInsertAsync(studentLesson);
        }

        /// <summary>
        /// Copies allocations, then MRCGs and MRCGClassGroups when those target tables are still
        /// empty.
        /// </summary>
        public static async Task MigrateAllocationAndMRCGForContext(TDSContext contextPrimary, TDSContext context)
        {
            // The query first reads seven columns into anonymous objects. The next line builds
            // Model.Allocation entities from them, so any other Allocation property is inserted
            // with its default value.
            var allocation = await contextPrimary.Allocations.Select(a => new
            {a.AllocationID, a.AllocationWeighting, a.ClassID, a.ClassGroupID, a.LessonID, a.RoomID, a.Remarks}).ToArrayAsync();
            await context.Allocations.BulkInsertAsync(allocation.Select(a => new Model.Allocation
            {
                AllocationID = a.AllocationID,
                AllocationWeighting = a.AllocationWeighting,
                ClassID = a.ClassID,
                ClassGroupID = a.ClassGroupID,
                LessonID = a.LessonID,
                RoomID = a.RoomID,
                Remarks = a.Remarks
            }));
            // MRCGs and their class groups may already have been copied by MigrateGroup.
            if (!await context.MRCGs.AnyAsync())
            {
                var mrcg = await contextPrimary.MRCGs.AsNoTracking().ToArrayAsync();
                await context.MRCGs.BulkInsertAsync(mrcg);
            }
            if (!await context.MRCGClassGroups.AnyAsync())
            {
                var mrcgClassGroups =await contextPrimary.MRCGClassGroups.AsNoTracking().ToArrayAsync();
                await context.MRCGClassGroups.BulkInsertAsync(mrcgClassGroups);
            }
        }

        /// <summary>
        /// Copies classes, then class groups, then class students, in that order.
        /// </summary>
        public static async Task MigrateClasses(TDSContext contextPrimary, TDSContext context)
        {
            var t_classes = await contextPrimary.Classes.AsNoTracking().ToArrayAsync();
            await context.Classes.BulkInsertAsync(t_classes);
            var classGroups = await contextPrimary.ClassGroups.AsNoTracking().ToArrayAsync();
            await context.ClassGroups.BulkInsertAsync(classGroups);
            var classStudents = await contextPrimary.ClassStudents.AsNoTracking().ToArrayAsync();
            await context.ClassStudents.BulkInsertAsync(classStudents);
        }

        /// <summary>
        /// The procedure is handed an empty udt_dt_date table variable.
        /// </summary>
        public static async Task MigrateUnscheduledDuty(TDSContext contextPrimary, TDSContext context)
        {
            var unscheduledDuty = await contextPrimary.UnscheduledDuties.FromSqlInterpolated($@"
DECLARE @DateSet udt_dt_date;
exec [dbo].[sp_YD_GetAllUnscheduledDuty] @DateSet;").ToArrayAsync();
            await context.UnscheduledDuties.BulkInsertAsync(unscheduledDuty);
        }

        /// <summary>
        /// Copies every YardDuties row unchanged.
        /// </summary>
        public static async Task MigrateYardDuty(TDSContext contextPrimary, TDSContext context)
        {
            var yardduty = await contextPrimary.YardDuties.AsNoTracking().ToArrayAsync();
            await context.YardDuties.BulkInsertAsync(yardduty);
        }

        /// <summary>
        /// Copies every TeacherYardDutyUnavailables row unchanged.
        /// </summary>
        public static async Task MigrateTeacherYardDutyUnavailable(TDSContext contextPrimary, TDSContext context)
        {
            var ydUnavailable = await contextPrimary.TeacherYardDutyUnavailables.AsNoTracking().ToArrayAsync();
            await context.TeacherYardDutyUnavailables.BulkInsertAsync(ydUnavailable);
        }

        /// <summary>
        /// Copies every YardDutyAreas row unchanged.
        /// </summary>
        public static async Task MigrateYardDutyArea(TDSContext contextPrimary, TDSContext context)
        {
            var duty = await contextPrimary.YardDutyAreas.AsNoTracking().ToArrayAsync();
            await context.YardDutyAreas.BulkInsertAsync(duty);
        }

        /// <summary>
        /// Full-table overload. The overload taking startDate and endDate copies only rows inside
        /// that range.
        /// </summary>
        public static async Task MigrateYardDutyAreaUnavailable(TDSContext contextPrimary, TDSContext context)
        {
            var ydUnavailable = await contextPrimary.YardDutyAreaUnavailables.AsNoTracking().ToArrayAsync();
            await context.YardDutyAreaUnavailables.BulkInsertAsync(ydUnavailable);
        }

        /// <summary>
        /// Full-table overload, unlike the overload below that filters sessions by time.
        /// </summary>
        public static async Task MigrateYardDutySessions(TDSContext contextPrimary, TDSContext context)
        {
            var ydSession = await contextPrimary.YardDutySessions.AsNoTracking().ToArrayAsync();
            await context.YardDutySessions.BulkInsertAsync(ydSession);
        }

        /// <summary>
        /// Passes null as the first argument and an empty udt_dt_date variable as the second.
        /// </summary>
        public static async Task MigrateMeetingUnavailable(TDSContext contextPrimary, TDSContext context)
        {
            var meetingUnavailability = await contextPrimary.MeetingUnavailabilities.FromSqlInterpolated($@"
DECLARE @DateRange udt_dt_date;
exec [dbo].[sp_GetMeetingUnavailability] null, @DateRange;").ToArrayAsync();
            await context.MeetingUnavailabilities.BulkInsertAsync(meetingUnavailability);
        }

        /// <summary>
        /// Copies every MeetingAllocations row unchanged.
        /// </summary>
        public static async Task MigrateMeetingAllocation(TDSContext contextPrimary, TDSContext context)
        {
            var meetingAllocation = await contextPrimary.MeetingAllocations.AsNoTracking().ToArrayAsync();
            await context.MeetingAllocations.BulkInsertAsync(meetingAllocation);
        }

        public static async Task MigrateMeetingTeacher(TDSContext contextPrimary, TDSContext context)
        {
            var meetingTeacher = await contextPrimary.MeetingTeachers.AsNoTracking().ToArrayAsync();
            await context.MeetingTeachers.BulkInsertAsync(meetingTeacher);
        }

        /// <summary>
        /// Copies every FacultyTeachers row unchanged.
        /// </summary>
        public static async Task MigrateFacultyTeacher(TDSContext contextPrimary, TDSContext context)
        {
            var facultyTeacher = await contextPrimary.FacultyTeachers.AsNoTracking().ToArrayAsync();
            await context.FacultyTeachers.BulkInsertAsync(facultyTeacher);
        }

        public static async Task MigrateFaculty(TDSContext contextPrimary, TDSContext context)
        {
            var faculty = await contextPrimary.Faculties.AsNoTracking().ToArrayAsync();
            await context.Faculties.BulkInsertAsync(faculty);
        }

        public static async Task MigrateFacultyGroup(TDSContext contextPrimary, TDSContext context)
        {
            var facultyGroup = await contextPrimary.FacultyGroups.AsNoTracking().ToArrayAsync();
            await context.FacultyGroups.BulkInsertAsync(facultyGroup);
        }

        /// <summary>
        /// Copies every RoomUnavailables row unchanged.
        /// </summary>
        public static async Task MigrateRoomUnavailable(TDSContext contextPrimary, TDSContext context)
        {
            var unavailable = await contextPrimary.RoomUnavailables.AsNoTracking().ToArrayAsync();
            await context.RoomUnavailables.BulkInsertAsync(unavailable);
        }

        /// <summary>
        /// Both the user-ID set and the date range passed to the procedure are declared and left
        /// empty.
        /// </summary>
        public static async Task MigrateTeacherUnavailable(TDSContext contextPrimary, TDSContext context)
        {
            var teacherUnavailability = await contextPrimary.TeacherUnavailabilities.FromSqlInterpolated($@"
DECLARE @UserIDSet udt_id_list;
DECLARE @DateRange udt_dt_date;
exec [dbo].[sp_GetTeacherUnavailability] @UserIDSet, @DateRange;").ToArrayAsync();
            await context.TeacherUnavailabilities.BulkInsertAsync(teacherUnavailability);
        }

        /// <summary>
        /// Copies every TimetableEdits row unchanged.
        /// </summary>
        public static async Task MigrateTimetableEdit(TDSContext contextPrimary, TDSContext context)
        {
            var timetableEdit = await contextPrimary.TimetableEdits.AsNoTracking().ToArrayAsync();
            await context.TimetableEdits.BulkInsertAsync(timetableEdit);
        }

        /// <summary>
        /// This procedure is given an empty udt_dt_time variable, unlike the udt_dt_date variables
        /// used by the other unavailability queries.
        /// </summary>
        public static async Task MigrateGroupUnavailable(TDSContext contextPrimary, TDSContext context)
        {
            var groupUnavailable = await contextPrimary.GroupUnavailables.FromSqlInterpolated($@"
DECLARE @DateRange udt_dt_time;
exec [dbo].[sp_OT_GetGroupUnavaibility] @DateRange;").ToArrayAsync();
            await context.GroupUnavailables.BulkInsertAsync(groupUnavailable);
        }

        /// <summary>
        /// Copies every MRCGRooms row unchanged.
        /// </summary>
        public static async Task MigrateGroupRoom(TDSContext contextPrimary, TDSContext context)
        {
            var mrg = await contextPrimary.MRCGRooms.AsNoTracking().ToArrayAsync();
            await context.MRCGRooms.BulkInsertAsync(mrg);
        }

        /// <summary>
        /// Copies MRCs, MRCGs and MRCGClassGroups in that order, with no check for rows already
        /// present in the new database.
        /// </summary>
        public static async Task MigrateGroup(TDSContext contextPrimary, TDSContext context)
        {
            var mrc = await contextPrimary.MRCs.AsNoTracking().ToArrayAsync();
            await context.MRCs.BulkInsertAsync(mrc);
            var mrcg = await contextPrimary.MRCGs.AsNoTracking().ToArrayAsync();
            await context.MRCGs.BulkInsertAsync(mrcg);
            var mrcgcg = await contextPrimary.MRCGClassGroups.AsNoTracking().ToArrayAsync();
            await context.MRCGClassGroups.BulkInsertAsync(mrcgcg);
        }

        /// <summary>
        /// Copies every Students row unchanged.
        /// </summary>
        public static async Task MigrateStudents(TDSContext contextPrimary, TDSContext context)
        {
            var students = await contextPrimary.Students.AsNoTracking().ToArrayAsync();
            await context.Students.BulkInsertAsync(students);
        }

        /// <summary>
        /// Passes an empty user-ID set and an empty date range to the meeting procedure.
        /// </summary>
        public static async Task MigrateMeeting(TDSContext contextPrimary, TDSContext context)
        {
            var meetings = await contextPrimary.Meetings.FromSqlInterpolated($@"
DECLARE @UserIDSet udt_id_list;
DECLARE @DateRange udt_dt_date;
exec [dbo].[sp_MT_GetMeetingByUserDate] @UserIDSet, @DateRange;").ToArrayAsync();
            await context.Meetings.BulkInsertAsync(meetings);
        }
        /// <summary>
        /// Only requests whose Deleted value is null are copied; any row with a value there is left
        /// behind.
        /// </summary>
        public static async Task MigrateGlobalFileRequest(TDSContext contextPrimary, TDSContext context)
        {
            var requests = await contextPrimary.GlobalFileRequests.Where(a => a.Deleted == null).ToArrayAsync();
            await context.GlobalFileRequests.BulkInsertAsync(requests);
        }

        /// <summary>
        /// Applies the same null-Deleted filter to GlobalResources.
        /// </summary>
        public static async Task MigrateGlobalResource(TDSContext contextPrimary, TDSContext context)
        {
            var requests = await contextPrimary.GlobalResources.Where(a => a.Deleted == null).ToArrayAsync();
            await context.GlobalResources.BulkInsertAsync(requests);
        }

        /// <summary>
        /// Copies every Courses row unchanged.
        /// </summary>
        public static async Task MigrateCourses(TDSContext contextPrimary, TDSContext context)
        {
            var requests = await contextPrimary.Courses.AsNoTracking().ToArrayAsync();
            await context.Courses.BulkInsertAsync(requests);
        }

        /// <summary>
        /// Copies the primary database's School rows into the new database's Schools set. It then
        /// runs the year-level update against the new database using context's connection string.
        /// </summary>
        public static async Task MigrateSetings(TDSContext contextPrimary, TDSContext context)
        {
            var requests = await contextPrimary.School.AsNoTracking().ToArrayAsync();
            await context.Schools.BulkInsertAsync(requests);

            await UpdateSchoolMayDatabase(context.Database.GetConnectionString());
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Copies only sessions whose time lies in the half-open range from startDate up to but not
        /// including endDate. A session exactly at endDate is left out.
        /// </summary>
        public static async Task MigrateYardDutySessions(TDSContext contextPrimary, TDSContext context, DateTime startDate, DateTime endDate)
        {
            var ydSession = await contextPrimary.YardDutySessions.Where(a => a.YardDutySessionTime >= startDate && a.YardDutySessionTime < endDate).AsNoTracking().ToArrayAsync();
            await context.YardDutySessions.BulkInsertAsync(ydSession);
        }

        /// <summary>
        /// Unlike the session overload, this range is closed on both ends, so a row whose Date
        /// equals endDate is copied.
        /// </summary>
        public static async Task MigrateYardDutyAreaUnavailable(TDSContext contextPrimary, TDSContext context, DateTime startDate, DateTime endDate)
        {
            var ydUnavailable = await contextPrimary.YardDutyAreaUnavailables.Where(a => a.Date >= startDate && a.Date <= endDate).AsNoTracking().ToArrayAsync();
            await context.YardDutyAreaUnavailables.BulkInsertAsync(ydUnavailable);
        }

        /// <summary>
        /// Copies every ClassScrapes row unchanged.
        /// </summary>
        public static async Task MigrateClassScrape(TDSContext contextPrimary, TDSContext context)
        {
            var classScrape = await contextPrimary.ClassScrapes.AsNoTracking().ToArrayAsync();
            await context.ClassScrapes.BulkInsertAsync(classScrape);
        }

        /// <summary>
        /// Copies roll classes together with timeframes and the configured start and end times.
        /// </summary>
        public static async Task MigrateRollClasses(TDSContext contextPrimary, TDSContext context)
        {
            var rollclasses = await contextPrimary.RollClasses.AsNoTracking().ToArrayAsync();
            await context.RollClasses.BulkInsertAsync(rollclasses);

            var times = await contextPrimary.Timeframes.AsNoTracking().ToArrayAsync();
            await context.Timeframes.BulkInsertAsync(times);
            
            var startTimes = await contextPrimary.ConfigStartTimes.AsNoTracking().ToArrayAsync();
            await context.ConfigStartTimes.BulkInsertAsync(startTimes);
            
            var endTimes = await contextPrimary.ConfigEndTimes.AsNoTracking().ToArrayAsync();
            await context.ConfigEndTimes.BulkInsertAsync(endTimes);
        }

        /// <summary>
        /// Copies the given users' teacher records and turns each current leave returned by the
        /// primary database into one TeacherUnavailabilities row per calendar day in the new
        /// database. The rows are staged on context and written by one SaveChanges at the end of
        /// the method.
        /// </summary>
        public static async Task MigrateTeacher(IEnumerable<int> userIds, TDSContext contextPrimary, TDSContext context)
        {
            // SqlQuery with an interpolated string sends the comma-joined IDs as a single
            // parameter, the same way the FromSqlInterpolated calls do.
            var result = await contextPrimary.Database.SqlQuery<TeacherLeavesViewModel>($"sp_TP_GetTeacherLeavesFromUsers {string.Join(',', userIds)}").AsNoTracking().ToListAsync();

            // Dropping the type first keeps the CREATE from failing when the type is already
            // present on the new database. The type is dropped again at the end of the method.
            await context.Database.ExecuteSqlRawAsync($@"DROP TYPE IF EXISTS udt_dt_datetime");
            await context.Database.ExecuteSqlRawAsync($@"CREATE TYPE udt_dt_datetime AS TABLE (Value datetime)");

            // Passes null as the first argument and, as the second, the user-ID set built from the
            // comma-joined list.
            var data = await contextPrimary.Teachers.FromSqlInterpolated($@"
DECLARE @UserIDSet udt_id_list;
INSERT INTO @UserIDSet SELECT items FROM dbo.FsidCsvToSet({string.Join(',', userIds)});
exec [sp_TP_GetTeacherRecord_v2] null, @UserIDSet;
").ToArrayAsync();

            await context.Teachers.BulkInsertAsync(data);
            // Periods are read from the new database, not the primary one, so the boundary checks
            // below see only periods copied there before this call. In MigrateData this method
            // runs after MigratePeriods.
            var periods = await context.Periods.AsNoTracking().ToArrayAsync();
            // Leaves for users without a teacher record in data are skipped, because the lookup
            // below returns null for them.
            foreach(var item in result)
            {
                var teacher = data.FirstOrDefault(a => a.UserID == item.UserID);
                if (teacher != null)
                {
                    // Only the date part of each end is used, so the loop walks whole days. A
                    // leave starting on day 1 and ending on day 3 visits days 1, 2 and 3, a loop
                    // of three passes.
                    var from = item.FromDate.Date;
                    var to = item.ToDate.Date;
                    
                    while (from <= to)
                    {
                        // Skips a day when the leave starts and ends on the same date, both period
                        // IDs are set, and either the from period is not a period starting at
                        // 00:00 or the to period is not a period ending at 23:59:59.990.
                        if(!(item.FromDate.Date == item.ToDate.Date 
                            &&  item.FromPeriodID.HasValue && item.ToPeriodID.HasValue
                            && (periods.FirstOrDefault(b => b.PeriodID == item.FromPeriodID && b.StartTime == new TimeSpan(0, 0, 0, 0, 0)) == default
                            || periods.FirstOrDefault(b => b.PeriodID == item.ToPeriodID && b.EndTime == new TimeSpan(0, 23, 59, 59, 990)) == default))) {
                            // The last day of a leave takes this branch; every earlier day goes to
                            // the else branch.
                            if (item.ToDate.Date == from)
                            {
                                bool hasFrom = false;
                                bool hasTo = false;
                                // hasFrom becomes true only when FromPeriodID names a period that
                                // starts at midnight. hasTo becomes true only when ToPeriodID
                                // names a period that ends at 23:59:59.990.
                                if(item.FromPeriodID.HasValue)
                                {
                                    var checkFrom = periods.FirstOrDefault(b => b.PeriodID == item.FromPeriodID && b.StartTime == new TimeSpan(0, 0, 0, 0, 0));
                                    if(checkFrom != default)
                                    {
                                        hasFrom = true;
                                    }
                                }
                                if (item.ToPeriodID.HasValue)
                                {
                                    var checkTo = periods.FirstOrDefault(b => b.PeriodID == item.ToPeriodID && b.EndTime == new TimeSpan(0, 23, 59, 59, 990));
                                    if (checkTo != default)
                                    {
                                        hasTo = true;
                                    }
                                }
                                // A row is added for the last day only when neither given period
                                // ID is one of these day-boundary periods.
                                if ((!item.FromPeriodID.HasValue || !hasFrom) && (!item.ToPeriodID.HasValue || !hasTo))
                                {
                                    // FromPeriodID is dropped when the leave's user also created
                                    // it. IsFullDayLeave is false when UserType.DpAdmin or
                                    // UserType.RollCallDevAccount created it and true otherwise.
                                    // IsApproved is true for any creator ID of zero or more; a
                                    // creator ID of -1 gives false.
                                    context.TeacherUnavailabilities.Add(new TeacherUnavailability
                                    {
                                        TeacherID = teacher.TeacherID,
                                        TUDate = from,
                                        FromPeriodID = item.UserID == item.CreatedUserID ? null : item.FromPeriodID,
                                        ToPeriodID = item.ToPeriodID,
                                        IsFullDayLeave = item.CreatedUserID == UserType.DpAdmin ||
                                            item.CreatedUserID == UserType.RollCallDevAccount ? false : true,
                                        LessonExceptionId = null,
                                        IsApproved = item.CreatedUserID >= 0,
                                    });
                                }
                            }
                            else
                            {
                                // Days before the last one normally get a partial-day row. The
                                // period IDs are kept only on the first day and only when
                                // UserType.DpAdmin did not create the leave. For a day 1 to day 3
                                // leave, day 1 carries the periods and day 2 carries none.
                                if (!(item.FromDate.Date == item.ToDate.Date && item.IsFullDayLeave == 1))
                                {
                                    context.TeacherUnavailabilities.Add(new TeacherUnavailability
                                    {
                                        TeacherID = teacher.TeacherID,
                                        TUDate = from,
                                        FromPeriodID = from == item.FromDate.Date && item.CreatedUserID != UserType.DpAdmin ? item.FromPeriodID : null,
                                        ToPeriodID = from == item.FromDate.Date && item.CreatedUserID != UserType.DpAdmin ? item.ToPeriodID : null,
                                        IsFullDayLeave = false,
                                        LessonExceptionId = null,
                                        IsApproved = item.CreatedUserID >= 0,
                                    });
                                }
                                else
                                {
                                    // Full-day row with no period IDs.
                                    context.TeacherUnavailabilities.Add(new TeacherUnavailability
                                    {
                                        TeacherID = teacher.TeacherID,
                                        TUDate = from,
                                        FromPeriodID = null,
                                        ToPeriodID = null,
                                        IsFullDayLeave = true,
                                        LessonExceptionId = null,
                                        IsApproved = item.CreatedUserID >= 0,
                                    });
                                }
                            }
                        }
                        // Advances the day counter, so the loop ends once it passes the leave's
                        // last date.
                        from = from.AddDays(1);
                    }
                }
            }
            // Writes every TeacherUnavailability staged above in one SaveChanges, inside the
            // transaction current on context.
            await context.SaveChangesAsync();
            await context.Database.ExecuteSqlRawAsync($@"DROP TYPE IF EXISTS udt_dt_datetime");
        }

        /// <summary>
        /// Runs the lesson, allocation and timetable copies on their own, with the udt_dt_datetime
        /// type recreated before them and dropped after them.
        /// </summary>
        public static async Task MigrateTimetables(TDSContext contextPrimary, TDSContext context)
        {
            await context.Database.ExecuteSqlRawAsync($@"DROP TYPE IF EXISTS udt_dt_datetime");
            await context.Database.ExecuteSqlRawAsync($@"CREATE TYPE udt_dt_datetime AS TABLE (Value datetime)");
            
            await MigrateLessons(contextPrimary, context);
            await MigrateAllocationAndMRCGForContext(contextPrimary, context);
            await MigrateTimetableForContext(contextPrimary, context);

            await context.Database.ExecuteSqlRawAsync($@"DROP TYPE IF EXISTS udt_dt_datetime");
        }

        /// <summary>
        /// Copies archive tables. Which tables are copied, and whether date filters apply, depends
        /// on whether the primary database has an UpgradeChecks row whose Version is FULLYARCH.
        /// </summary>
        public static async Task MigrateArchive(TDSContext contextPrimary, TDSContext context)
        {
            // Archive groups are copied in both branches.
            var archiveGroup = await contextPrimary.Archive_Groups.AsNoTracking().ToArrayAsync();
            await context.Archive_Groups.BulkInsertAsync(archiveGroup);
            
            // AnyAsync returns true when at least one UpgradeChecks row carries this exact Version
            // value, and the two branches below split on that result.
            var isFull = await contextPrimary.UpgradeChecks.AnyAsync(a => a.Version == "FULLYARCH");
            if (!isFull)
            {
                // Only archive TD rows dated before the fixed cut-off in this filter are copied.
                // The same cut-off limits yard duty sessions, group unavailables, teacher yard
                // duty unavailables, area unavailables and unscheduled duties further down.
                var archiveTD = await contextPrimary.Archive_TDs.AsNoTracking().Where(a => a.TDDate < new DateTime(2000, 1, 1)).ToArrayAsync();
                await context.Archive_TDs.BulkInsertAsync(archiveTD);

                var archiveDay = await contextPrimary.Archive_Days.AsNoTracking().ToArrayAsync();
                await context.Archive_Days.BulkInsertAsync(archiveDay);
                
                var archivePeriod = await contextPrimary.Archive_Periods.AsNoTracking().ToArrayAsync();
                await context.Archive_Periods.BulkInsertAsync(archivePeriod);
                
                var archiveYardDutySession = await contextPrimary.Archive_YardDutySessions.Where(a => a.Session < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutySessions.BulkInsertAsync(archiveYardDutySession);

                var archiveRoom = await contextPrimary.Archive_Rooms.AsNoTracking().ToArrayAsync();
                await context.Archive_Rooms.BulkInsertAsync(archiveRoom);

                var archiveYardDutyAreas = await contextPrimary.Archive_YardDutyAreas.AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutyAreas.BulkInsertAsync(archiveYardDutyAreas);

                var archiveTimeFrame = await contextPrimary.Archive_Timeframes.AsNoTracking().ToArrayAsync();
                await context.Archive_Timeframes.BulkInsertAsync(archiveTimeFrame);

                var archiveFacultyGroup = await contextPrimary.Archive_FacultyGroups.AsNoTracking().ToArrayAsync();
                await context.Archive_FacultyGroups.BulkInsertAsync(archiveFacultyGroup);

                var archiveFaculty = await contextPrimary.Archive_Faculties.AsNoTracking().ToArrayAsync();
                await context.Archive_Faculties.BulkInsertAsync(archiveFaculty);

                var archiveYearLevels = await contextPrimary.Archive_YearLevels.AsNoTracking().ToArrayAsync();
                await context.Archive_YearLevels.BulkInsertAsync(archiveYearLevels);

                var archiveRollClass = await contextPrimary.Archive_RollClasses.AsNoTracking().ToArrayAsync();
                await context.Archive_RollClasses.BulkInsertAsync(archiveRollClass);

                // The date range is filled from the rows returned by sp_FT_GetArchiveDateSet. The
                // user-ID set is declared and left empty.
                var archiveMeeting = await contextPrimary.Archive_Meetings.FromSqlInterpolated($@"
DECLARE @UserIDSet udt_id_list;
DECLARE @DateRange udt_dt_date;
INSERT INTO @DateRange SELECT Value FROM [dbo].[sp_FT_GetArchiveDateSet]();
exec [dbo].[sp_MT_GetArchiveMeetingByUserDate] @UserIDSet, @DateRange;").ToArrayAsync();
                await context.Archive_Meetings.BulkInsertAsync(archiveMeeting);
                
                // The allocation procedure takes no arguments.
                var archiveMeetingAllocation = await contextPrimary.Archive_MeetingAllocations.FromSqlInterpolated($@"exec [dbo].[sp_MT_GetArchiveMeetingAllocationData]").ToArrayAsync();
                await context.Archive_MeetingAllocations.BulkInsertAsync(archiveMeetingAllocation);
                
                var archiveMeetingUnavailability = await contextPrimary.Archive_MeetingUnavailabilities.FromSqlInterpolated($@"
DECLARE @DateRange udt_dt_date;
INSERT INTO @DateRange SELECT Value FROM [dbo].[sp_FT_GetArchiveDateSet]();
exec [dbo].[sp_GetArchiveMeetingUnavailability] null, @DateRange;").ToArrayAsync();
                await context.Archive_MeetingUnavailabilities.BulkInsertAsync(archiveMeetingUnavailability);

                var archiveClass = await contextPrimary.Archive_Classes.AsNoTracking().ToArrayAsync();
                await context.Archive_Classes.BulkInsertAsync(archiveClass);

                var archiveClassGroups = await contextPrimary.Archive_ClassGroups.AsNoTracking().ToArrayAsync();
                await context.Archive_ClassGroups.BulkInsertAsync(archiveClassGroups);

                var archiveMRCG = await contextPrimary.Archive_MRCGs.AsNoTracking().ToArrayAsync();
                await context.Archive_MRCGs.BulkInsertAsync(archiveMRCG);

                var archiveMRCGClassGroups = await contextPrimary.Archive_MRCGClassGroups.AsNoTracking().ToArrayAsync();
                await context.Archive_MRCGClassGroups.BulkInsertAsync(archiveMRCGClassGroups);

                var archiveRoomUnavailable = await contextPrimary.Archive_RoomUnavailables.AsNoTracking().ToArrayAsync();
                await context.Archive_RoomUnavailables.BulkInsertAsync(archiveRoomUnavailable);

                // The query reads the listed ten columns first and then builds
                // Model.Archive_Allocation entities from them. Any other property is inserted with
                // its default value.
                var archiveAllocation = await contextPrimary.Archive_Allocations.Select(a => new {
                    a.AllocationID, a.AllocationWeighting, a.ClassID, a.ClassGroupID, a.LessonID, a.RoomID, a.Remarks, a.TeacherID, a.TimeframeID, a.Year
                }).ToArrayAsync();
                await context.Archive_Allocations.BulkInsertAsync(archiveAllocation.Select(a => new Model.Archive_Allocation
                {
                    AllocationID = a.AllocationID,
                    AllocationWeighting = a.AllocationWeighting,
                    ClassID = a.ClassID,
                    ClassGroupID = a.ClassGroupID,
                    LessonID = a.LessonID,
                    RoomID = a.RoomID,
                    Remarks = a.Remarks,
                    TeacherID = a.TeacherID,
                    TimeframeID = a.TimeframeID,
                    Year = a.Year
                }));

                var archiveGroupUnavailable = await contextPrimary.Archive_GroupUnavailables.Where(a => a.DateStart < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_GroupUnavailables.BulkInsertAsync(archiveGroupUnavailable);

                var archiveTimetableEdit = await contextPrimary.Archive_TimetableEdits.AsNoTracking().ToArrayAsync();
                await context.Archive_TimetableEdits.BulkInsertAsync(archiveTimetableEdit);

                var archiveTeachers = await contextPrimary.Archive_Teachers.AsNoTracking().ToArrayAsync();
                await context.Archive_Teachers.BulkInsertAsync(archiveTeachers);

                var archiveStudent = await contextPrimary.Archive_Students.AsNoTracking().ToArrayAsync();
                await context.Archive_Students.BulkInsertAsync(archiveStudent);

                var archiveFacultyTeacher = await contextPrimary.Archive_FacultyTeachers.AsNoTracking().ToArrayAsync();
                await context.Archive_FacultyTeachers.BulkInsertAsync(archiveFacultyTeacher);

                var archiveMeetingAllocationTeacher = await contextPrimary.Archive_MeetingTeachers.AsNoTracking().ToArrayAsync();
                await context.Archive_MeetingTeachers.BulkInsertAsync(archiveMeetingAllocationTeacher);

                // This query runs synchronously with ToArray, unlike its neighbours. It uses the
                // same archive date set with an empty user-ID set.
                var archiveTeacherUnavailable = contextPrimary.Archive_TeacherUnavailabilities.FromSqlInterpolated($@"
DECLARE @DateRange udt_dt_date;
DECLARE @UserIDSet udt_id_list;
INSERT INTO @DateRange SELECT Value FROM [dbo].[sp_FT_GetArchiveDateSet]();
exec [dbo].[sp_GetArchiveTeacherUnavailability] @UserIDSet, @DateRange;").ToArray();
                await context.Archive_TeacherUnavailabilities.BulkInsertAsync(archiveTeacherUnavailable);

                var archiveTeacherYardDuty = await contextPrimary.Archive_TeacherYardDutyUnavailables.Where(a => a.TYDate < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_TeacherYardDutyUnavailables.BulkInsertAsync(archiveTeacherYardDuty);

                var archiveYardDutyAreaUnavailable = await contextPrimary.Archive_YardDutyAreaUnavailables.Where(a => a.Date < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutyAreaUnavailables.BulkInsertAsync(archiveYardDutyAreaUnavailable);

                var archiveYardDuty = await contextPrimary.Archive_YardDuties.FromSqlInterpolated($@"
DECLARE @DateRange udt_dt_date;
INSERT INTO @DateRange SELECT Value FROM [dbo].[sp_FT_GetArchiveDateSet]();
exec [dbo].[sp_YD_GetArchiveYardDutyData] @DateRange;").ToArrayAsync();
                await context.Archive_YardDuties.BulkInsertAsync(archiveYardDuty);

                var archiveUnscheduled = await contextPrimary.Archive_UnscheduledDuties.Where(a => a.Date < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_UnscheduledDuties.BulkInsertAsync(archiveUnscheduled);

                var archiveStudentLessons = await contextPrimary.Archive_StudentLessons.AsNoTracking().ToArrayAsync();
                await context.Archive_StudentLessons.BulkInsertAsync(archiveStudentLessons);

                // The projection copies the same fifteen timetable columns that
                // MigrateTimetableForContext copies for live timetables.
                var archiveTimetables = await contextPrimary.Archive_Timetables.Select(a => new
                    Model.Archive_Timetable
                    {
                        TimetableID = a.TimetableID,
                        TimetableName = a.TimetableName,
                        Description = a.Description,
                        LockStudent = a.LockStudent,
                        LockTeacherRoom = a.LockTeacherRoom,
                        Colour = a.Colour,
                        SearchedDate = a.SearchedDate,
                        GlobalClassName = a.GlobalClassName,
                        YearCode = a.YearCode,
                        DurationWeek = a.DurationWeek,
                        DefaultWeighting = a.DefaultWeighting,
                        CalculateFTE = a.CalculateFTE,
                        ShowDuress = a.ShowDuress,
                        LockSplit = a.LockSplit,
                        LockLesson = a.LockLesson,
                    }).ToArrayAsync();
                await context.Archive_Timetables.BulkInsertAsync(archiveTimetables);

                // The course procedure receives an empty udt_id_list for timetable archive IDs.
                var archiveCourses = await contextPrimary.Archive_Courses.FromSqlInterpolated($@"
DECLARE @TimetableArchiveIDSet udt_id_list;
exec [dbo].[sp_TM_GetArchiveCourse] @TimetableArchiveIDSet;").ToArrayAsync();
                await context.Archive_Courses.BulkInsertAsync(archiveCourses);
            }
            else
            {
                // When the FULLYARCH marker is present, eleven archive tables are copied in full,
                // with no date filters and no procedures.
                var archiveYardDutySessions = await contextPrimary.Archive_YardDutySessions.AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutySessions.BulkInsertAsync(archiveYardDutySessions);
                
                var archiveYardDutyAreaUnavailables = await contextPrimary.Archive_YardDutyAreaUnavailables.AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutyAreaUnavailables.BulkInsertAsync(archiveYardDutyAreaUnavailables);
                
                var archiveMeetings = await contextPrimary.Archive_Meetings.AsNoTracking().ToArrayAsync();
                await context.Archive_Meetings.BulkInsertAsync(archiveMeetings);
                
                var archiveMeetingAllocations = await contextPrimary.Archive_MeetingAllocations.AsNoTracking().ToArrayAsync();
                await context.Archive_MeetingAllocations.BulkInsertAsync(archiveMeetingAllocations);
                
                var archiveMeetingUnavailables = await contextPrimary.Archive_MeetingUnavailabilities.AsNoTracking().ToArrayAsync();
                await context.Archive_MeetingUnavailabilities.BulkInsertAsync(archiveMeetingUnavailables);
                
                var archiveGroupUnavailables = await contextPrimary.Archive_GroupUnavailables.AsNoTracking().ToArrayAsync();
                await context.Archive_GroupUnavailables.BulkInsertAsync(archiveGroupUnavailables);
                
                var archiveMeetingTeachers = await contextPrimary.Archive_MeetingTeachers.AsNoTracking().ToArrayAsync();
                await context.Archive_MeetingTeachers.BulkInsertAsync(archiveMeetingTeachers);
                
                var archiveTeacherUnavailables = await contextPrimary.Archive_TeacherUnavailabilities.AsNoTracking().ToArrayAsync();
                await context.Archive_TeacherUnavailabilities.BulkInsertAsync(archiveTeacherUnavailables);

                var archiveTeacherYardDuties = await contextPrimary.Archive_TeacherYardDutyUnavailables.AsNoTracking().ToArrayAsync();
                await context.Archive_TeacherYardDutyUnavailables.BulkInsertAsync(archiveTeacherYardDuties);
                
                var archiveYardDuties = await contextPrimary.Archive_YardDuties.AsNoTracking().ToArrayAsync();
                await context.Archive_YardDuties.BulkInsertAsync(archiveYardDuties);

                var archivedUnscheduled = await contextPrimary.Archive_UnscheduledDuties.AsNoTracking().ToArrayAsync();
                await context.Archive_UnscheduledDuties.BulkInsertAsync(archivedUnscheduled);
            }
        }

        /// <summary>
        /// Does the same work as MigrateArchive, but uses BulkInsertOptimizedAsync, and for many
        /// tables leaves out rows already present in the new database. Tables without such a filter
        /// are copied in full each time this method runs.
        /// </summary>
        public static async Task MigrateArchiveUnsavedOnly(TDSContext contextPrimary, TDSContext context)
        {
            var archiveGroup = await contextPrimary.Archive_Groups.AsNoTracking().ToArrayAsync();
            await context.Archive_Groups.BulkInsertOptimizedAsync(archiveGroup);

            var isFull = await contextPrimary.UpgradeChecks.AnyAsync(a => a.Version == "FULLYARCH");
            if (!isFull)
            {
                // Existing archive TD dates are loaded from the new database first. The query
                // below then sends them to the primary database as a list of values to exclude.
                var existingTDDates = await context.Archive_TDs.Select(b => b.TDDate).ToArrayAsync();
                var archiveTD = await contextPrimary.Archive_TDs.Where(a => !existingTDDates.Contains(a.TDDate) && a.TDDate < new DateTime(2000, 1, 1)).ToArrayAsync();
                await context.Archive_TDs.BulkInsertOptimizedAsync(archiveTD);

                var archiveDay = await contextPrimary.Archive_Days.AsNoTracking().ToArrayAsync();
                await context.Archive_Days.BulkInsertOptimizedAsync(archiveDay);

                var archivePeriod = await contextPrimary.Archive_Periods.AsNoTracking().ToArrayAsync();
                await context.Archive_Periods.BulkInsertOptimizedAsync(archivePeriod);

                // Existing rows are matched by Session value rather than by ID, so a primary row
                // with the same Session as a row already in the new database is not copied.
                var archiveYardDutySession = await contextPrimary.Archive_YardDutySessions.Where(a => !context.Archive_YardDutySessions.Any(b => b.Session == a.Session) && a.Session < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutySessions.BulkInsertOptimizedAsync(archiveYardDutySession);

                var archiveRoom = await contextPrimary.Archive_Rooms.AsNoTracking().ToArrayAsync();
                await context.Archive_Rooms.BulkInsertOptimizedAsync(archiveRoom);

                var archiveYardDutyAreas = await contextPrimary.Archive_YardDutyAreas.AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutyAreas.BulkInsertOptimizedAsync(archiveYardDutyAreas);

                var archiveTimeFrame = await contextPrimary.Archive_Timeframes.AsNoTracking().ToArrayAsync();
                await context.Archive_Timeframes.BulkInsertOptimizedAsync(archiveTimeFrame);

                var archiveFacultyGroup = await contextPrimary.Archive_FacultyGroups.AsNoTracking().ToArrayAsync();
                await context.Archive_FacultyGroups.BulkInsertOptimizedAsync(archiveFacultyGroup);

                var archiveFaculty = await contextPrimary.Archive_Faculties.AsNoTracking().ToArrayAsync();
                await context.Archive_Faculties.BulkInsertOptimizedAsync(archiveFaculty);

                var archiveYearLevels = await contextPrimary.Archive_YearLevels.AsNoTracking().ToArrayAsync();
                await context.Archive_YearLevels.BulkInsertOptimizedAsync(archiveYearLevels);

                var archiveRollClass = await contextPrimary.Archive_RollClasses.AsNoTracking().ToArrayAsync();
                await context.Archive_RollClasses.BulkInsertOptimizedAsync(archiveRollClass);

                // The existing-row filter is applied by MeetingID on top of the procedure result.
                var archiveMeeting = await contextPrimary.Archive_Meetings.FromSqlInterpolated($@"
DECLARE @UserIDSet udt_id_list;
DECLARE @DateRange udt_dt_date;
INSERT INTO @DateRange SELECT Value FROM [dbo].[sp_FT_GetArchiveDateSet]();
exec [dbo].[sp_MT_GetArchiveMeetingByUserDate] @UserIDSet, @DateRange;").Where(a => !context.Archive_Meetings.Any(b => b.MeetingID == a.MeetingID)).ToArrayAsync();
                await context.Archive_Meetings.BulkInsertOptimizedAsync(archiveMeeting);

                var archiveMeetingAllocation = await contextPrimary.Archive_MeetingAllocations.FromSqlInterpolated($@"exec [dbo].[sp_MT_GetArchiveMeetingAllocationData]").Where(a => !context.Archive_MeetingAllocations.Any(b => b.MeetingAllocationID == a.MeetingAllocationID)).ToArrayAsync();
                await context.Archive_MeetingAllocations.BulkInsertOptimizedAsync(archiveMeetingAllocation);

                var archiveMeetingUnavailability = await contextPrimary.Archive_MeetingUnavailabilities.FromSqlInterpolated($@"
DECLARE @DateRange udt_dt_date;
INSERT INTO @DateRange SELECT Value FROM [dbo].[sp_FT_GetArchiveDateSet]();
exec [dbo].[sp_GetArchiveMeetingUnavailability] null, @DateRange;").Where(a => !context.Archive_MeetingUnavailabilities.Any(b => b.MeetingUnavailabilityID == a.MeetingUnavailabilityID)).ToArrayAsync();
                await context.Archive_MeetingUnavailabilities.BulkInsertOptimizedAsync(archiveMeetingUnavailability);

                var archiveClass = await contextPrimary.Archive_Classes.AsNoTracking().ToArrayAsync();
                await context.Archive_Classes.BulkInsertOptimizedAsync(archiveClass);

                var archiveClassGroups = await contextPrimary.Archive_ClassGroups.AsNoTracking().ToArrayAsync();
                await context.Archive_ClassGroups.BulkInsertOptimizedAsync(archiveClassGroups);

                var archiveMRCG = await contextPrimary.Archive_MRCGs.AsNoTracking().ToArrayAsync();
                await context.Archive_MRCGs.BulkInsertOptimizedAsync(archiveMRCG);

                var archiveMRCGClassGroups = await contextPrimary.Archive_MRCGClassGroups.AsNoTracking().ToArrayAsync();
                await context.Archive_MRCGClassGroups.BulkInsertOptimizedAsync(archiveMRCGClassGroups);

                var archiveRoomUnavailable = await contextPrimary.Archive_RoomUnavailables.Where(a => !context.Archive_RoomUnavailables.Any(b => b.RoomUnavailableID == a.RoomUnavailableID)).ToArrayAsync();
                await context.Archive_RoomUnavailables.BulkInsertOptimizedAsync(archiveRoomUnavailable);

                // Only allocations whose Year is at least the current year minus one are read. If
                // DateTime.Now.Year is N, the rows for years N-1, N and later are kept.
                var archiveAllocation = await contextPrimary.Archive_Allocations.Where(a => a.Year >= DateTime.Now.Year - 1).Select(a => new
                {
                    a.AllocationID,
                    a.AllocationWeighting,
                    a.ClassID,
                    a.ClassGroupID,
                    a.LessonID,
                    a.RoomID,
                    a.Remarks,
                    a.TeacherID,
                    a.TimeframeID,
                    a.Year
                }).ToArrayAsync();
                // archiveAllocation is already in memory, so this filter checks each allocation's
                // ID against the new database's Archive_Allocations.
                await context.Archive_Allocations.BulkInsertOptimizedAsync(archiveAllocation.Where(a => !context.Archive_Allocations.Any(b => b.AllocationID == a.AllocationID)).Select(a => new Model.Archive_Allocation
                {
                    AllocationID = a.AllocationID,
                    AllocationWeighting = a.AllocationWeighting,
                    ClassID = a.ClassID,
                    ClassGroupID = a.ClassGroupID,
                    LessonID = a.LessonID,
                    RoomID = a.RoomID,
                    Remarks = a.Remarks,
                    TeacherID = a.TeacherID,
                    TimeframeID = a.TimeframeID,
                    Year = a.Year
                }));

                // Group unavailables are matched on DateStart, teacher yard duty unavailables on
                // TYDate, and unscheduled duties on Date. Any date already present in the new
                // database excludes every primary row with that same date.
                var archiveGroupUnavailable = await contextPrimary.Archive_GroupUnavailables.Where(a => !context.Archive_GroupUnavailables.Any(b => b.DateStart == a.DateStart) && a.DateStart < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_GroupUnavailables.BulkInsertOptimizedAsync(archiveGroupUnavailable);

                var archiveTimetableEdit = await contextPrimary.Archive_TimetableEdits.AsNoTracking().ToArrayAsync();
                await context.Archive_TimetableEdits.BulkInsertOptimizedAsync(archiveTimetableEdit);

                var archiveTeachers = await contextPrimary.Archive_Teachers.AsNoTracking().ToArrayAsync();
                await context.Archive_Teachers.BulkInsertOptimizedAsync(archiveTeachers);

                var archiveStudent = await contextPrimary.Archive_Students.AsNoTracking().ToArrayAsync();
                await context.Archive_Students.BulkInsertOptimizedAsync(archiveStudent);

                var archiveFacultyTeacher = await contextPrimary.Archive_FacultyTeachers.AsNoTracking().ToArrayAsync();
                await context.Archive_FacultyTeachers.BulkInsertOptimizedAsync(archiveFacultyTeacher);

                var archiveMeetingAllocationTeacher = await contextPrimary.Archive_MeetingTeachers.AsNoTracking().ToArrayAsync();
                await context.Archive_MeetingTeachers.BulkInsertOptimizedAsync(archiveMeetingAllocationTeacher);

                var archiveTeacherUnavailable = contextPrimary.Archive_TeacherUnavailabilities.FromSqlInterpolated($@"
DECLARE @DateRange udt_dt_date;
DECLARE @UserIDSet udt_id_list;
INSERT INTO @DateRange SELECT Value FROM [dbo].[sp_FT_GetArchiveDateSet]();
exec [dbo].[sp_GetArchiveTeacherUnavailability] @UserIDSet, @DateRange;").Where(a => !context.Archive_TeacherUnavailabilities.Any(b => b.TeacherUnavailabilityID == a.TeacherUnavailabilityID)).ToArray();
                await context.Archive_TeacherUnavailabilities.BulkInsertOptimizedAsync(archiveTeacherUnavailable);

                var archiveTeacherYardDuty = await contextPrimary.Archive_TeacherYardDutyUnavailables.Where(a => !context.Archive_TeacherYardDutyUnavailables.Any(b => b.TYDate == a.TYDate) && a.TYDate < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_TeacherYardDutyUnavailables.BulkInsertOptimizedAsync(archiveTeacherYardDuty);

                // Area unavailables are matched on the pair of area ID and date, so another area
                // on the same date is still copied.
                var archiveYardDutyAreaUnavailable = await contextPrimary.Archive_YardDutyAreaUnavailables.Where(a => !context.Archive_YardDutyAreaUnavailables.Any(b => b.YardDutyAreaID == a.YardDutyAreaID && b.Date == a.Date) && a.Date < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutyAreaUnavailables.BulkInsertOptimizedAsync(archiveYardDutyAreaUnavailable);

                var archiveYardDuty = await contextPrimary.Archive_YardDuties.FromSqlInterpolated($@"
DECLARE @DateRange udt_dt_date;
INSERT INTO @DateRange SELECT Value FROM [dbo].[sp_FT_GetArchiveDateSet]();
exec [dbo].[sp_YD_GetArchiveYardDutyData] @DateRange;").Where(a => !context.Archive_YardDuties.Any(b => b.YardDutyID == a.YardDutyID)).ToArrayAsync();
                await context.Archive_YardDuties.BulkInsertOptimizedAsync(archiveYardDuty);

                var archiveUnscheduled = await contextPrimary.Archive_UnscheduledDuties.Where(a => !context.Archive_UnscheduledDuties.Any(b => b.Date == a.Date) && a.Date < new DateTime(2000, 1, 1)).AsNoTracking().ToArrayAsync();
                await context.Archive_UnscheduledDuties.BulkInsertOptimizedAsync(archiveUnscheduled);

                var archiveStudentLessons = await contextPrimary.Archive_StudentLessons.AsNoTracking().ToArrayAsync();
                await context.Archive_StudentLessons.BulkInsertOptimizedAsync(archiveStudentLessons);

                // Timetables are read as full entities and then rebuilt from the same fifteen
                // columns before being inserted.
                var archiveTimetables = await contextPrimary.Archive_Timetables.AsNoTracking().ToArrayAsync();
                await context.Archive_Timetables.BulkInsertOptimizedAsync(archiveTimetables.Select(a => new Model.Archive_Timetable
                {
                    TimetableID = a.TimetableID,
                    TimetableName = a.TimetableName,
                    Description = a.Description,
                    LockStudent = a.LockStudent,
                    LockTeacherRoom = a.LockTeacherRoom,
                    Colour = a.Colour,
                    SearchedDate = a.SearchedDate,
                    GlobalClassName = a.GlobalClassName,
                    YearCode = a.YearCode,
                    DurationWeek = a.DurationWeek,
                    DefaultWeighting = a.DefaultWeighting,
                    CalculateFTE = a.CalculateFTE,
                    ShowDuress = a.ShowDuress,
                    LockSplit = a.LockSplit,
                    LockLesson = a.LockLesson,
                }));

                // Courses already present in the new database are matched by CourseID and left
                // out.
                var archiveCourses = await contextPrimary.Archive_Courses.FromSqlInterpolated($@"
DECLARE @TimetableArchiveIDSet udt_id_list;
exec [dbo].[sp_TM_GetArchiveCourse] @TimetableArchiveIDSet;").Where(a => !context.Archive_Courses.Any(b => b.CourseID == a.CourseID)).ToArrayAsync();
                await context.Archive_Courses.BulkInsertOptimizedAsync(archiveCourses);
            }
            else
            {
                // In the FULLYARCH branch, most tables here are matched on their ID column;
                // teacher yard duty unavailables and unscheduled duties are matched on their date
                // instead.
                var archiveYardDutySessions = await contextPrimary.Archive_YardDutySessions.Where(a => !context.Archive_YardDutySessions.Any(b => b.YardDutySessionID == a.YardDutySessionID)).AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutySessions.BulkInsertOptimizedAsync(archiveYardDutySessions);
                
                var archiveYardDutyAreaUnavailables = await contextPrimary.Archive_YardDutyAreaUnavailables.Where(a => !context.Archive_YardDutyAreaUnavailables.Any(b => b.YardDutyAreaID == a.YardDutyAreaID && b.Date == a.Date)).AsNoTracking().ToArrayAsync();
                await context.Archive_YardDutyAreaUnavailables.BulkInsertOptimizedAsync(archiveYardDutyAreaUnavailables);
                
                var archiveMeetings = await contextPrimary.Archive_Meetings.Where(a => !context.Archive_Meetings.Any(b => b.MeetingID == a.MeetingID)).ToArrayAsync();
                await context.Archive_Meetings.BulkInsertOptimizedAsync(archiveMeetings);
                
                var archiveMeetingAllocations = await contextPrimary.Archive_MeetingAllocations.Where(a => !context.Archive_MeetingAllocations.Any(b => b.MeetingAllocationID == a.MeetingAllocationID)).AsNoTracking().ToArrayAsync();
                await context.Archive_MeetingAllocations.BulkInsertOptimizedAsync(archiveMeetingAllocations);
                
                var archiveMeetingUnavailables = await contextPrimary.Archive_MeetingUnavailabilities.Where(a => !context.Archive_MeetingUnavailabilities.Any(b => b.MeetingUnavailabilityID == a.MeetingUnavailabilityID)).AsNoTracking().ToArrayAsync();
                await context.Archive_MeetingUnavailabilities.BulkInsertOptimizedAsync(archiveMeetingUnavailables);
                
                var archiveGroupUnavailables = await contextPrimary.Archive_GroupUnavailables.Where(a => !context.Archive_GroupUnavailables.Any(b => b.GroupUnavailableID == a.GroupUnavailableID)).AsNoTracking().ToArrayAsync();
                await context.Archive_GroupUnavailables.BulkInsertOptimizedAsync(archiveGroupUnavailables);
                
                var archiveMeetingTeachers = await contextPrimary.Archive_MeetingTeachers.Where(a => !context.Archive_MeetingTeachers.Any(b => b.MeetingTeacherID == a.MeetingTeacherID)).AsNoTracking().ToArrayAsync();
                await context.Archive_MeetingTeachers.BulkInsertOptimizedAsync(archiveMeetingTeachers);
                
                var archiveTeacherUnavailables = await contextPrimary.Archive_TeacherUnavailabilities.Where(a => !context.Archive_TeacherUnavailabilities.Any(b => b.TeacherUnavailabilityID == a.TeacherUnavailabilityID)).AsNoTracking().ToArrayAsync();
                await context.Archive_TeacherUnavailabilities.BulkInsertOptimizedAsync(archiveTeacherUnavailables);

                var archiveTeacherYardDuties = await contextPrimary.Archive_TeacherYardDutyUnavailables.Where(a => !context.Archive_TeacherYardDutyUnavailables.Any(b => b.TYDate == a.TYDate)).AsNoTracking().ToArrayAsync();
                await context.Archive_TeacherYardDutyUnavailables.BulkInsertOptimizedAsync(archiveTeacherYardDuties);
                
                var archiveYardDuties = await contextPrimary.Archive_YardDuties.Where(a => !context.Archive_YardDuties.Any(b => b.YardDutyID == a.YardDutyID)).AsNoTracking().ToArrayAsync();
                await context.Archive_YardDuties.BulkInsertOptimizedAsync(archiveYardDuties);

                var archivedUnscheduled = await contextPrimary.Archive_UnscheduledDuties.Where(a => !context.Archive_UnscheduledDuties.Any(b => b.Date == a.Date)).AsNoTracking().ToArrayAsync();
                await context.Archive_UnscheduledDuties.BulkInsertOptimizedAsync(archivedUnscheduled);
            }
        }

        /// <summary>
        /// Copies in this order: weeks, day groups, days, periods, rooms and week-day links.
        /// MigrateTeacher reads the Periods table written here.
        /// </summary>
        public static async Task MigratePeriods(TDSContext contextPrimary, TDSContext context)
        {
            var weeks = await contextPrimary.Weeks.AsNoTracking().ToArrayAsync();
            await context.Weeks.BulkInsertAsync(weeks);
            
            var cycles = await contextPrimary.DayGroups.AsNoTracking().ToArrayAsync();
            await context.DayGroups.BulkInsertAsync(cycles);

            var days = await contextPrimary.Days.AsNoTracking().ToArrayAsync();
            await context.Days.BulkInsertAsync(days);
            
            var periods = await contextPrimary.Periods.AsNoTracking().ToArrayAsync();
            await context.Periods.BulkInsertAsync(periods);

            var rooms = await contextPrimary.Rooms.AsNoTracking().ToArrayAsync();
            await context.Rooms.BulkInsertAsync(rooms);
            
            var weeksDays = await contextPrimary.WeeksDays.AsNoTracking().ToArrayAsync();
            await context.WeeksDays.BulkInsertAsync(weeksDays);
        }

        /// <summary>
        /// Copies every YearLevels row unchanged.
        /// </summary>
        public static async Task MigrateOneTimePeriods(TDSContext contextPrimary, TDSContext context)
        {
            var yearLevels = await contextPrimary.YearLevels.AsNoTracking().ToArrayAsync();
            await context.YearLevels.BulkInsertAsync(yearLevels);
        }

        /// <summary>
        /// Writes OneTimeDates through the change tracker first, then bulk-inserts one-time
        /// periods, their rooms and their timetables.
        /// </summary>
        public static async Task MigrateYearLevels(TDSContext contextPrimary, TDSContext context)
        {
            await context.OneTimeDates.AddRangeAsync(await contextPrimary.OneTimeDates.AsNoTracking().ToArrayAsync());
            await context.SaveChangesAsync();
            
            var otp = await contextPrimary.OneTimePeriods.AsNoTracking().ToArrayAsync();
            await context.OneTimePeriods.BulkInsertAsync(otp);

            var otpRooms = await contextPrimary.OneTimePeriodRooms.AsNoTracking().ToArrayAsync();
            await context.OneTimePeriodRooms.BulkInsertAsync(otpRooms);
            
            var otpTimetables = await contextPrimary.OneTimePeriodTimetables.AsNoTracking().ToArrayAsync();
            await context.OneTimePeriodTimetables.BulkInsertAsync(otpTimetables);
        }

        /// <summary>
        /// Copies configuration values, user details, leave, timetable access, users and per-user
        /// settings for the given users into the new database. Previous leaves become per-day
        /// TeacherUnavailabilities rows, and the method recreates the udt_dt_datetime type for the
        /// duration of the copy.
        /// </summary>
        public static async Task MigratePayroll(IEnumerable<int> userIds, TDSContext contextPrimary, TDSContext context)
        {
            // Opens a separate sign-in store context for this method, disposed when the method
            // returns.
            using var authContext = await AuthContext.GetContext();
            var logins = await contextPrimary.UserFido2s.Where(a => userIds.Contains(a.UserID)).AsNoTracking().Select(a => new Authentication.Model.UserFido2
            {
                UserID = a.UserID,
                CredentialId = a.CredentialId,
                PasswordlessPublicKey = a.PasswordlessPublicKey,
            }).ToArrayAsync();
            await authContext.UserFido2s.AddRangeAsync(logins);

            // The configuration dates and strings come from a third context, TDSGlobalContext.
            // They are copied as Key/Value and StringKey/StringValue pairs with no filtering by
            // school.
            using var configCTX = new TDSGlobalContext();
            var date = await configCTX.ConfigurationDates.Select(a => new Model.ConfigContextDate
            {
                Key = a.Key,
                Value = a.Value
            }).AsNoTracking().ToArrayAsync();
            await context.ConfigContextDates.BulkInsertAsync(date);

            var dateString = await configCTX.ConfigurationStrings.Select(a => new Model.ConfigContextString
            {
                StringKey = a.StringKey,
                StringValue = a.StringValue,
            }).AsNoTracking().ToArrayAsync();
            await context.ConfigContextStrings.BulkInsertAsync(dateString);

            // Previous leaves for the given users, fetched with the same single comma-joined
            // parameter pattern used elsewhere in this file.
            var previousleaves = await contextPrimary.Database.SqlQuery<TeacherLeavesViewModel>($"sp_TP_GetPreviousTeacherLeavesFromUsers {string.Join(',', userIds)}").AsNoTracking().ToListAsync();

            var userDetailPreviousLeaves = await contextPrimary.Database.SqlQuery<UserDetailPreviousLeaveViewModel>($"sp_OT_GetUserPreviousPayPeriodLeaves {string.Join(',', userIds)}").AsNoTracking().ToListAsync();

            await context.Database.ExecuteSqlRawAsync($@"DROP TYPE IF EXISTS udt_dt_datetime");
            await context.Database.ExecuteSqlRawAsync($@"CREATE TYPE udt_dt_datetime AS TABLE (Value datetime)");

            // The user detail procedure receives the user-ID set and nulls for its other two
            // arguments.
            var userDetails = await contextPrimary.UserDetails.FromSqlInterpolated($@"
DECLARE @UserIDSet udt_id_list;
INSERT INTO @UserIDSet SELECT items FROM dbo.FsidCsvToSet({string.Join(',', userIds)});
exec [sp_OT_GetUserDetail] @UserIDSet, null, null;
").ToArrayAsync();
            await context.UserDetails.BulkInsertAsync(userDetails);

            var userDetailLeaves = await contextPrimary.UserDetailLeaves.FromSqlInterpolated($@"
DECLARE @UserIDSet udt_id_list;
INSERT INTO @UserIDSet SELECT items FROM dbo.FsidCsvToSet({string.Join(',', userIds)});
exec [sp_OT_GetUserDetailLeaves] @UserIDSet;
").ToArrayAsync();
            await context.UserDetailLeaves.BulkInsertAsync(userDetailLeaves);

            var timetableAccess = await contextPrimary.TimetableAccesses.FromSqlInterpolated($@"
DECLARE @UserIDSet udt_id_list;
INSERT INTO @UserIDSet SELECT items FROM dbo.FsidCsvToSet({string.Join(',', userIds)});
exec [sp_TM_GetTimetableAccess] @UserIDSet;").ToArrayAsync();
            await context.TimetableAccesses.BulkInsertAsync(timetableAccess);

            // Users.Contains on userIds turns into a list filter in the query, so only the listed
            // users are read.
            var users = await contextPrimary.Users.AsNoTracking().Where(a => userIds.Contains(a.UserID)).ToArrayAsync();
            await context.Users.BulkInsertAsync(users);

            // The teachers are read from the primary database, not the new one, and their
            // TeacherID values are written into the new rows.
            var teachers = await contextPrimary.Teachers.AsNoTracking().Where(a => userIds.Contains(a.UserID)).ToArrayAsync();
            // Each previous leave yields one row per date from its start to its end. A leave from
            // day 1 to day 3 gives full-day rows for days 1 and 2, with periods only on day 1, and
            // a partial row for day 3 that carries both period IDs.
            foreach (var item in previousleaves)
            {
                var teacher = teachers.FirstOrDefault(a => a.UserID == item.UserID);
                if (teacher != null)
                {
                    var from = item.FromDate.Date;
                    var to = item.ToDate.Date;

                    while (from <= to)
                    {
                        // On the last day, both period IDs are kept and IsFullDayLeave is false,
                        // with no check on which periods they are.
                        if (item.ToDate.Date == from)
                        {
                            context.TeacherUnavailabilities.Add(new TeacherUnavailability
                            {
                                TeacherID = teacher.TeacherID,
                                TUDate = from,
                                FromPeriodID = item.FromPeriodID,
                                ToPeriodID = item.ToPeriodID,
                                IsFullDayLeave = false,
                                LessonExceptionId = null,
                                IsApproved = item.CreatedUserID >= 0,
                            });
                        }
                        else
                        {
                            // Every day before the last counts as full-day leave; only the first
                            // of those days carries the period IDs.
                            context.TeacherUnavailabilities.Add(new TeacherUnavailability
                            {
                                TeacherID = teacher.TeacherID,
                                TUDate = from,
                                FromPeriodID = from == item.FromDate.Date ? item.FromPeriodID : null,
                                ToPeriodID = from == item.FromDate.Date ? item.ToPeriodID : null,
                                IsFullDayLeave = true,
                                LessonExceptionId = null,
                                IsApproved = item.CreatedUserID >= 0,
                            });
                        }
                        from = from.AddDays(1);
                    }
                }
            }
            // Saves the staged leave rows. No other writes in this method go through the change
            // tracker on context.
            await context.SaveChangesAsync();

            var maskLocations = await contextPrimary.MaskLocations.AsNoTracking().Where(a => userIds.Contains(a.UserID)).ToArrayAsync();
            await context.MaskLocations.BulkInsertAsync(maskLocations);

            var maskTags = await contextPrimary.MaskTags.AsNoTracking().Where(a => userIds.Contains(a.UserID)).ToArrayAsync();
            await context.MaskTags.BulkInsertAsync(maskTags);

            var settings = await contextPrimary.UserSettings.AsNoTracking().Where(a => userIds.Contains(a.UserID)).ToArrayAsync();
            await context.UserSettings.BulkInsertAsync(settings);

            // Staff access levels are the one table in this group copied without a user filter.
            var staffAccessLevels = await contextPrimary.StaffAccessLevels.AsNoTracking().ToArrayAsync();
            await context.StaffAccessLevels.BulkInsertAsync(staffAccessLevels);

            var userStaffAccessLevels = await contextPrimary.UserStaffAccessLevels.AsNoTracking().Where(a => userIds.Contains(a.UserID)).ToArrayAsync();
            await context.UserStaffAccessLevels.BulkInsertAsync(userStaffAccessLevels);

            var userRoleGroups = await contextPrimary.UserRoleGroups.AsNoTracking().Where(a =>userIds.Contains(a.UserID)).ToArrayAsync();
            await context.UserRoleGroups.BulkInsertAsync(userRoleGroups);

            var yardDutyTeachers = await contextPrimary.YardDutyTeachers.AsNoTracking().Where(a =>userIds.Contains(a.UserID)).ToArrayAsync();
            await context.YardDutyTeachers.BulkInsertAsync(yardDutyTeachers);
            // Area links are chosen by the IDs of the yard duty teachers copied on the line above,
            // so they follow the user filter indirectly.
            var yardDutyTeacherIds = yardDutyTeachers.Select(b => b.YardDutyTeacherID).ToArray();
            var yardDutyTeacherAreas = await contextPrimary.YardDutyTeacherAreas.AsNoTracking().Where(a => yardDutyTeacherIds.Contains(a.YardDutyTeacherID)).ToArrayAsync();
            await context.YardDutyTeacherAreas.BulkInsertAsync(yardDutyTeacherAreas);

            var UserGroups = await contextPrimary.UserGroups.AsNoTracking().Where(a =>userIds.Contains(a.UserID)).ToArrayAsync();
            await context.UserGroups.BulkInsertAsync(UserGroups);

            await context.Database.ExecuteSqlRawAsync($@"DROP TYPE IF EXISTS udt_dt_datetime");
        }

        /// <summary>
        /// Copies four notification tables. With lastUpdate, only rows created or updated at or
        /// after that moment are copied; without it, every row is copied.
        /// </summary>
        public static async Task MigrateUserNotification(TDSContext contextPrimary, TDSContext context, DateTime? lastUpdate = null)
        {
            // A row with a null UpdatedDate can still qualify through its CreatedDate.
            if (lastUpdate != null)
            {
                var schoolTools = await contextPrimary.NotificationUserGroups.Where(a => a.CreatedDate >= lastUpdate || a.UpdatedDate >= lastUpdate).AsNoTracking().ToArrayAsync();
                await context.NotificationUserGroups.BulkInsertAsync(schoolTools);

                var roomBooking = await contextPrimary.NotificationRoomBookings.Where(a => a.CreatedDate >= lastUpdate || a.UpdatedDate >= lastUpdate).AsNoTracking().ToArrayAsync();
                await context.NotificationRoomBookings.BulkInsertAsync(roomBooking);

                var marquee = await contextPrimary.NotificationMarquees.Where(a => a.CreatedDate >= lastUpdate || a.UpdatedDate >= lastUpdate).AsNoTracking().ToArrayAsync();
                foreach (var item in marquee)
                {
                    // Subtracts the Millisecond component, so 10:15:30.457 becomes 10:15:30.000.
                    // ValidFrom must have a value on every marquee, because Value throws
                    // InvalidOperationException on null; ValidTo is checked first.
                    item.ValidFrom = item.ValidFrom.Value.AddMilliseconds(item.ValidFrom.Value.Millisecond * -1);
                    if (item.ValidTo != null)
                    {
                        item.ValidTo = item.ValidTo.Value.AddMilliseconds(item.ValidTo.Value.Millisecond * -1);
                    }
                }
                await context.NotificationMarquees.BulkInsertAsync(marquee);

                var absenceMessages = await contextPrimary.NotificationAbsenceMessages.Where(a => a.CreatedDate >= lastUpdate || a.UpdatedDate >= lastUpdate).AsNoTracking().ToArrayAsync();
                await context.NotificationAbsenceMessages.BulkInsertAsync(absenceMessages);
            }
            else
            {
                var schoolTools = await contextPrimary.NotificationUserGroups.AsNoTracking().ToArrayAsync();
                await context.NotificationUserGroups.BulkInsertAsync(schoolTools);

                var roomBooking = await contextPrimary.NotificationRoomBookings.AsNoTracking().ToArrayAsync();
                await context.NotificationRoomBookings.BulkInsertAsync(roomBooking);

                var marquee = await contextPrimary.NotificationMarquees.AsNoTracking().ToArrayAsync();
                foreach(var item in marquee)
                {
                    // Same millisecond trimming as in the lastUpdate branch, applied to every
                    // marquee.
                    item.ValidFrom = item.ValidFrom.Value.AddMilliseconds(item.ValidFrom.Value.Millisecond * -1);
                    if(item.ValidTo != null){
                        item.ValidTo = item.ValidTo.Value.AddMilliseconds(item.ValidTo.Value.Millisecond * -1);
                    }
                }
                await context.NotificationMarquees.BulkInsertAsync(marquee);

                var absenceMessages = await contextPrimary.NotificationAbsenceMessages.AsNoTracking().ToArrayAsync();
                await context.NotificationAbsenceMessages.BulkInsertAsync(absenceMessages);
            }
        }

        /// <summary>
        /// Runs one SQL batch on the database named by conString through a context from
        /// UpdateContextFactory, not through the caller's context.
        /// </summary>
        private static async Task UpdateSchoolMayDatabase(string conString)
        {
            using var uContext = UpdateContextFactory.Create(UpgradeType.Maintenance, conString, 3, 49, 0);
            // Takes the YearLevelID with the highest YearLevelNumber, leaving out numbers 13 and
            // 106. It writes that ID to PreviousYearFrontDesk on rows with
            // FrontDeskPreviousYearLevelsEnabled = 1, and to RollCallPreviousYearFrontDesk on rows
            // with RollCallPreviousYearLevelsEnabled = 1. For levels numbered 7 to 13, the ID of
            // level 12 is used. With no matching levels, the variable stays NULL and NULL is
            // written.
            await uContext.Database.ExecuteSqlRawAsync($@"
Declare @FrontYearLevelID INT
Select @FrontYearLevelID = YearLevelID From YearLevels
Where YearLevelNumber = (Select MAX(YearLevelNumber) From YearLevels
Where YearLevelNumber NOT IN (13,106))
Update School
Set PreviousYearFrontDesk = @FrontYearLevelID
Where FrontDeskPreviousYearLevelsEnabled = 1
Update School
Set RollCallPreviousYearFrontDesk = @FrontYearLevelID
Where RollCallPreviousYearLevelsEnabled = 1");
        }
    }
}
