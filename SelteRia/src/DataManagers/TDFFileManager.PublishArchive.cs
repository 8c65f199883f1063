/*
 * Publishes a timetable file into its archive in stages, one stage per call to PublishArchive,
 * with the nullable PublishStatus on DataContainer acting as the cursor between calls. Each stage
 * reads its tables through the reader-writer, imports them against the archive id found at the
 * start of the call, and then sets the status to the next stage. Id lookups built inside a stage
 * live only for that call, so later stages get the lookups they need through the Get…Lookup
 * methods. Export refuses to run while any publish status is set and picks the archive or standard
 * export path from the folder's flags.
 */
using System.Diagnostics.Metrics;
using Microsoft.EntityFrameworkCore;
using SelteRia.FileIO.ReaderWriters;
using static SelteRia.Model.Stateful;

namespace SelteRia.DataManagers;

public partial class TDFFileManager : DataFileManager<Model.TDF, TDFFileReaderWriter>
{
    /// <summary>
    /// Runs exactly one publish stage and then advances the status, so a full publish needs
    /// repeated calls until the status reaches Normal. If a stage throws, its SetFileStatus call is
    /// skipped and the status stays on that stage.
    /// </summary>
    private async Task PublishArchive(TDFFileReaderWriter readerWriter)
    {
        // The archive id is looked up again on every call because nothing carries it over from the
        // previous stage's call.
        int tdArchiveId = await FindArchive();
        // Using .Value throws when PublishStatus is null, so this method may only be called while
        // a publish is in progress.
        switch (DataContainer.PublishStatus.Value)
        {
            case CurrentStatus.WaitingForBackground:
                // The first step writes no data and only moves the status to the first real stage.
                await SetFileStatus(CurrentStatus.PublishingDayPeriod, "...");
                break;
            case CurrentStatus.PublishingDayPeriod:
                //DAYS n PERIODS
                var periods = readerWriter.ReadPeriods();
                // Periods and yard duty sessions are read once here because both are used again
                // for the timeframes below.
                var yardDutySessions = readerWriter.ReadYardDutySessions();
                var yardDuty = readerWriter.ReadYardDuties();
                // Days are imported first because the period import needs their new ids; periods
                // in turn key the yard duty sessions, and timeframes need all three lookups.
                var dayIdLookup = await ProcessImportDaysArchive(readerWriter.ReadDays(), tdArchiveId);
                var periodIdLookup = await ProcessImportPeriodsArchive(periods, dayIdLookup, tdArchiveId);
                var yardDutySessionIdLookup =  await ProcessImportYardDutySessionsArchive(yardDutySessions, yardDuty, periodIdLookup, tdArchiveId);
                await ProcessImportTimeframes(periods, yardDutySessions, periodIdLookup, yardDutySessionIdLookup, dayIdLookup, tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingStudent, "...");
                break;
            case CurrentStatus.PublishingStudent:
                await ProcessImportStudentsArchive(readerWriter.ReadStudents(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingTeacher, "...");
                break;
            case CurrentStatus.PublishingTeacher:
                // Teachers and their unavailabilities must stay in one stage, since the
                // unavailable rows are mapped through teacherIdLookup, which exists only inside
                // this call.
                var teacherIdLookup = await ProcessImportTeachersArchive(readerWriter.ReadTeachers(), tdArchiveId);
                await ProcessImportTeacherUnavailablesArchive(readerWriter.ReadTeacherUnavailables(), teacherIdLookup, tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingFaculties, "...");
                break;
            case CurrentStatus.PublishingFaculties:
                await ProcessImportFacultiesArchive(readerWriter.ReadFaculties(), readerWriter.ReadFacultyGroups(), readerWriter.ReadFacultyTeachers(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingClass, "...");
                break;
            case CurrentStatus.PublishingClass:
                await ProcessImportClassesArchive(readerWriter.ReadClasses(), GetSubjectLookup(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingStudentClass, "...");
                break;
            case CurrentStatus.PublishingStudentClass:
                await ProcessImportClassStudentsArchive(readerWriter.ReadStudentLessons(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingRoom, "...");
                break;
            case CurrentStatus.PublishingRoom:
                var roomIdLookup = await ProcessImportRoomsArchive(readerWriter.ReadRooms(), tdArchiveId);
                await ProcessImportRoomUnavailablesArchive(readerWriter.ReadRoomUnavailables(), roomIdLookup, tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingCourses, "...");
                break;
            case CurrentStatus.PublishingCourses:
                LogInfo($"Processing Archive data - {tdArchiveId} Roll Class Data");
                // This is a chain of imports: roll classes give ids to class groups, and the class
                // group ids then key both the group unavailabilities and the allocations and
                // courses.
                var rollClassIdLookup = await ProcessImportYearLevelsRollClassesArchive(readerWriter.ReadYearLevels(), readerWriter.ReadRollClasses(), tdArchiveId);
                LogInfo($"Processing Archive data - {tdArchiveId} Roll Class Group Data");
                var classGroupIdLookup = await ProcessImportClassGroupsArchive(rollClassIdLookup, readerWriter.ReadClassGroups(), readerWriter.ReadMRCGClassGroups(), readerWriter.ReadMRCGs(), tdArchiveId);
                LogInfo($"Processing Archive data - {tdArchiveId} Group Unavailable Data");
                await ProcessGroupUnavailableArchive(readerWriter.ReadGroupPeriodUnavailables(), classGroupIdLookup, tdArchiveId);
                LogInfo($"Processing Archive data - {tdArchiveId} Course Data");
                await ProcessImportAllocationsCoursesArchive(readerWriter.ReadAllocations(), readerWriter.ReadCourses(), classGroupIdLookup, tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingMeeting, "...");
                break;
            case CurrentStatus.PublishingMeeting:
                await ProcessImportMeetingsArchive(readerWriter.ReadMeetings(), readerWriter.ReadMeetingAllocations(),
                    readerWriter.ReadMeetingTeachers(), readerWriter.ReadMeetingUnavailables(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingYardDutyArea, "...");
                break;
            case CurrentStatus.PublishingYardDutyArea:
                //YARD DUTY SESSION & AREA
                await ProcessImportYardDutyAreasArchive(readerWriter.ReadYardDutyAreas(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingYardDuty, "...");
                break;
            case CurrentStatus.PublishingYardDuty:
                // The session lookup built in the day and period stage was a local of an earlier
                // call, so the session and area lookups are fetched again here.
                await ProcessImportYardDutiesArchive(readerWriter.ReadYardDuties(), GetYardDutySessionLookup(), GetYardDutyAreaLookup(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingYardDutyUnavailable, "...");
                break;
            case CurrentStatus.PublishingYardDutyUnavailable:
                // The final argument tells the import whether the file is version V10.
                await ProcessImportYardDutyUnavailablesArchive(readerWriter.ReadTeacherYardDutyUnavailables(), GetYardDutySessionLookup(), tdArchiveId,
                    DataContainer.Version == Model.TDS_SystemFileDetails.FileVersion.V10);
                await SetFileStatus(CurrentStatus.PublishingYardDutyAreaUnavailable, "...");
                    break;
            case CurrentStatus.PublishingYardDutyAreaUnavailable:
                await ProcessImportYardDutyAreaUnavailablesArchive(readerWriter.ReadYardDutyAreaUnavailables(), GetYardDutyAreaLookup(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingUnscheduledDuties, "...");
                    break;
            case CurrentStatus.PublishingUnscheduledDuties:
                await ProcessImportUnscheduledDutiesArchive(readerWriter.ReadUnscheduledDuties(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingTimetableEdit, "...");
                break;
            case CurrentStatus.PublishingTimetableEdit:
                // V10 files keep edits split into teacher, room and class name lists, which are
                // saved together with the archive's course list (courses from index 0, up to
                // 100000 of them); other versions use a single edit list.
                if (DataContainer.Version == Model.TDS_SystemFileDetails.FileVersion.V10)
                    await PersistEditsAsync(readerWriter.ReadTeacherTimetableEdit().ToList(), 
                        readerWriter.ReadRoomTimetableEdit().ToList(),
                        readerWriter.ReadClassNameTimetableEdit().ToList(), tdArchiveId, (await Business.TDArchiveData.Courses_List(tdArchiveId, 0, 100000, UserContext)).ToList());
                else
                    await ProcessImportTimetableEditArchive(readerWriter.ReadTimetableEdits(), tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingTimetable, "...");
                break;
            case CurrentStatus.PublishingTimetable:
                // The result is saved before the settings are imported, and both finish before the
                // status moves on to cleanup.
                await SaveResult(tdArchiveId);
                await ProccessImportSettingsArchives(readerWriter.ReadTDSettings(),tdArchiveId);
                await SetFileStatus(CurrentStatus.PublishingCleanup, "...");
                break;
          case CurrentStatus.PublishingCleanup:
                // A negative result from FinaliseArchive aborts the call with an exception and
                // leaves the status at PublishingCleanup.
                if (await FinaliseArchive(tdArchiveId)< 0) throw new Exception("There was a problem building lesson digest data");
                // When this returns false the status is not changed, so the next call runs the
                // cleanup stage again, including FinaliseArchive.
                if(await ReprocessArchiveLinkedOrgansiers(false, 0))
                    await SetFileStatus(CurrentStatus.Normal, "...");
                break;
            default:
                // Any status with no case of its own restarts the sequence at
                // WaitingForBackground, which then leads into PublishingDayPeriod.
                await SetFileStatus(CurrentStatus.WaitingForBackground, "...");
                break;
        }
    }


    /// <summary>
    /// Moves the publish status to a fixed target chosen by the current status; for example,
    /// PublishingMeeting goes to PublishingTimetable. Any status without a case, including null,
    /// goes to PublishingCourses. It changes only the status and imports no data.
    /// </summary>
    public override async Task RemovePublishAction()
    {
        switch (DataContainer.PublishStatus)
        {
            case CurrentStatus.PublishingCourses:
                await SetFileStatus(CurrentStatus.PublishingRoom, "...");
                break;
            case CurrentStatus.PublishingRoom:
                await SetFileStatus(CurrentStatus.PublishingClass, "...");
                break;
            case CurrentStatus.PublishingClass:
                await SetFileStatus(CurrentStatus.PublishingStudentClass, "...");
                break;
            case CurrentStatus.PublishingStudentClass:
                await SetFileStatus(CurrentStatus.PublishingTimetableEdit, "...");
                break;
            case CurrentStatus.PublishingTimetableEdit:
                await SetFileStatus(CurrentStatus.PublishingMeeting, "...");
                break;
            case CurrentStatus.PublishingTimetable:
                await SetFileStatus(CurrentStatus.PublishingRoom, "...");
                break;
            case CurrentStatus.PublishingMeeting:
                await SetFileStatus(CurrentStatus.PublishingTimetable, "...");
                break;
            default:
                await SetFileStatus(CurrentStatus.PublishingCourses, "...");
                break;
        }

    }
    
    /// <summary>
    /// Writes the file's data through the reader-writer and then returns the resulting bytes. It
    /// throws if the data container is missing or if a publish has not finished.
    /// </summary>
    protected override async Task<byte[]> Export(TDFFileReaderWriter readerWriter)
    {
        if (DataContainer != null)
        {
            // Any non-null status means a publish is still in progress, because a completed
            // publish leaves no status here.
            if (DataContainer.PublishStatus != null)
            {
                throw new Exception("File data cannot be exported prior to publish completion");
            }

            // Archive folders, and folders whose files are not published (no published data to
            // export), export from the file's own data; published folders use the standard export.
            if (Folder.Archive || !Folder.Published)
            {
                await ExportArchive(readerWriter);
            }
            else
            {
                await ExportStandard(readerWriter);
            }
        }
        else throw new Exception("Error: Unable to restore TDF file DBData.Primary.Model.");

        // The bytes are read only after the chosen export has finished writing.
        return await GetFileData();
    }
}
