SET QUOTED_IDENTIFIER ON
GO
-- The parts of the published timetable in force for a calendar on @Date (the calendar day's archive, else the latest archive of the calendar's archive group started by then).
CREATE PROCEDURE [dbo].[PTD_DataBundle]
    @CalendarID int,
    @Date datetime
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ArchiveID int = (COALESCE((SELECT TOP 1 cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST(@Date AS date) ), (SELECT TOP 1 x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID AND x."StartDate" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY x."StartDate" DESC )));

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Days" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Periods" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timetables" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."ID";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Rooms" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Meetings" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MeetingAllocations" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID", x."Key" AS "SessionKey" FROM "Archive_YardDutySessions" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDutyAreas" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.* FROM "Archive_MRCGClassGroups" x JOIN "Archive_MRCGs" f ON f."ID" = x."MRCGID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_RoomUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_TeacherUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_YardDutyAreaUnavailables" x JOIN "Archive_YardDutyAreas" f ON f."ID" = x."YardDutyAreaID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_StudentLessons" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_TimetableEdits" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."ID";

    SELECT x.* FROM "Archive_MeetingTeachers" x JOIN "Archive_Meetings" f ON f."ID" = x."MeetingID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Faculties" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_FacultyGroups" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDuties" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";
END
