using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.IOMapping;
using static SelteRia.Model.Stateful;
using SelteRia.Model.TDArchive;
using static SelteRia.Model.TDS_SystemFileDetails;
using ZenvaFen;
using ZenvaFen.Azure;
using ZenvaFen.Security;
using LoadAdjustment = SelteRia.Model.IOMapping.LoadAdjustment;
using TeacherAbsence = SelteRia.Model.IOMapping.TeacherAbsence;

namespace SelteRia.DataManagers
{
    public partial class DOFFileManager : DataFileManager<SelteRia.Model.DOF, DOFFileReaderWriter>
    {
        // Moved unchanged from DOFFileManager.2.cs: PartialImport, which nothing calls, written on a
        // CalendarData.CheckPartialImport this product lacks; and the Message_Center subscriber
        // notification that UpdateInternal sent before saving (shown as the lines it held).
        /// <summary>
        /// Imports only the chosen sections from another file into this file's calendar. The source
        /// file supplies the data, and this file's ID picks the calendar.
        /// </summary>
        public async Task PartialImport(int sourceFileId, DO_ImportOptions options)
        {
            DOFFileManager sourceFile = new DOFFileManager(sourceFileId, true, UserContext, AuthenticationSession, _logger);
            DOFFileReaderWriter readerWriter = await sourceFile.GetReaderWriter();
            Calendar calendar = await CalendarData.GetCalendarForDOF(FileID, UserContext);

            // Every chosen option is checked before anything is written. One disallowed option
            // rejects the whole import, and no section is imported.
            var possibleOptions = await CalendarData.CheckPartialImport(calendar.ID);

            if (!possibleOptions.CalendarSettings && options.CalendarSettings)
            {
                throw new InvalidOperationException("Calendar Settings is an invalid import option as there is existing data");
            }
            if (!possibleOptions.TeacherAbsenceReasons && options.TeacherAbsenceReasons)
            {
                throw new InvalidOperationException("Teacher Absence Reasons are an invalid import option as there is existing data");
            }
            if (!possibleOptions.LessonCancellationReasons && options.LessonCancellationReasons)
            {
                throw new InvalidOperationException("Lesson Cancellation Reasons are an invalid import option as there is existing data");
            }
            if (!possibleOptions.RoomAvailabilityReasons && options.RoomAvailabilityReasons)
            {
                throw new InvalidOperationException("Room Availability Reasons are an invalid import option as there is existing data");
            }
            if (!possibleOptions.EmergencyTeacherDetails && options.EmergencyTeacherDetails)
            {
                throw new InvalidOperationException("Emergency Teacher Details are an invalid import option as there is existing data");
            }
            if (!possibleOptions.UnsupervisedClasses && options.UnsupervisedClasses)
            {
                throw new InvalidOperationException("Unsupervised Classes are an invalid import option as there is existing data");
            }
            if (!possibleOptions.TeacherDetails && options.TeacherDetails)
            {
                throw new InvalidOperationException("Techer details are an invalid import option as there is existing data");
            }

            // Settings are read when either option is chosen, because the emergency teacher part
            // of the settings is controlled by the third argument. Cycle dates go with calendar
            // settings only.
            if (options.CalendarSettings || options.EmergencyTeacherDetails)
            {
                await ProcessImportSettings(calendar.ID, readerWriter.ReadSettings(), options.EmergencyTeacherDetails);

                if (options.CalendarSettings)
                {
                    await ProcessImportCalendarDayEdit(readerWriter.ReadCycleDates(), calendar.ID);
                }
            }

            if (options.TeacherAbsenceReasons)
            {
                await ProcessImportAbsenceReasons(readerWriter.ReadAbsenceReasons(), calendar.ID);
            }
            if (options.LessonCancellationReasons)
            {
                await ProcessImportCancelReasons(readerWriter.ReadCancelReasons(), calendar.ID);
            }
            if (options.RoomAvailabilityReasons)
            {
                await ProcessImportAvailabilityReasons(readerWriter.ReadRoomAvailabilityReasons(), calendar.ID);
            }
            if (options.EmergencyTeacherDetails)
            {
                await ProcessImportEmergencyTeachers(readerWriter.ReadEmergencyTeachers(), calendar.ID);
            }
            if (options.UnsupervisedClasses)
            {
                await ProcessImportUnsupervisedClasses(readerWriter.ReadUnsupervisedClasses(), calendar.ID);
            }
            if (options.TeacherDetails)
            {
                // Teachers are imported first, then copied onto the calendar, then the uncounted
                // data is processed. This order follows the dependency of each step on the one
                // before it.
                await ProcessImportDailyTeachers(readerWriter.ReadTeachers(), readerWriter.ReadTeacherArchives(), calendar.ID);
                await CalendarData.ImportTeachersForCalendar(calendar.ID, null, UserContext);
                await ProcessImportTeacherUncounted(calendar.ID);
            }
        }

        // UpdateInternal, before the row was changed:
        private async Task NotifyMessageCenter(SelteRia.DBData.Primary.Model.DOF file)
        {
                    Message_Center.Models.TDS_Team team = new Message_Center.Models.TDS_Team()
                    {
                        ChildTeam_ID = 0,
                        GroupCode = "TDS",
                        IdCode = (int)Message_Center.Models.TDS_Team.IDTypes.DailyOrganiser_Affected,
                        ParentTeam_ID = DataContainer.SchoolID
                    }; // Does not need to be within a using as it is controlled with-in

                    await Messages.NofityChangesToSubscribers(
                        new Message_Center.Models.TDS_SenderDetail(file),
                        team,
                        Subscriptions.DateAffectsType.Calendar_DailyOrganiser_File,
                        DataContainer.ID, DataContainer.ID,                       
                        UserContext);
                    
        }
    }
}
