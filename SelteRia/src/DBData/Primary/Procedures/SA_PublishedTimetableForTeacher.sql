SET QUOTED_IDENTIFIER ON
GO
-- A teacher's own part of the published timetable in force for a calendar on @Date: the teacher's lessons, classes, courses, meetings and yard duties, with the days, periods, sessions, areas and groups they sit in.
CREATE PROCEDURE [dbo].[SA_PublishedTimetableForTeacher]
    @CalendarID int,
    @Date datetime,
    @TeacherCode nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ArchiveID int = (COALESCE((SELECT TOP 1 cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST(@Date AS date) ), (SELECT TOP 1 x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID AND x."StartDate" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY x."StartDate" DESC )));
    DECLARE @ArchiveTeacherID int = (SELECT TOP 1 at."ID" FROM "Archive_Teachers" at JOIN "Teacher" t ON t."TeacherID" = at."TeacherID" WHERE at."Archive_TDID" = @ArchiveID AND t."Code" = @TeacherCode);

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Days" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Periods" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timetables" x WHERE x."Archive_TDID" = @ArchiveID AND x."TeacherID" = @ArchiveTeacherID ORDER BY x."ID";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT tt."ClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."TeacherID" = @ArchiveTeacherID) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = @ArchiveID AND x."TeacherID" = @ArchiveTeacherID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT c."ClassGroupID" FROM "Archive_Courses" c WHERE c."TeacherID" = @ArchiveTeacherID) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT tt."RollClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."TeacherID" = @ArchiveTeacherID) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Meetings" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT mt."MeetingID" FROM "Archive_MeetingTeachers" mt WHERE mt."TeacherID" = @ArchiveTeacherID) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MeetingAllocations" x WHERE x."Archive_TDID" = @ArchiveID AND x."MeetingID" IN (SELECT mt."MeetingID" FROM "Archive_MeetingTeachers" mt WHERE mt."TeacherID" = @ArchiveTeacherID) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID", x."Key" AS "SessionKey" FROM "Archive_YardDutySessions" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDutyAreas" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDuties" x WHERE x."Archive_TDID" = @ArchiveID AND x."TeacherID" = @ArchiveTeacherID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.* FROM "Archive_MRCGClassGroups" x JOIN "Archive_MRCGs" f ON f."ID" = x."MRCGID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_RoomUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_TeacherUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = @ArchiveID AND x."TeacherID" = @ArchiveTeacherID;

    SELECT x.* FROM "Archive_TeacherYardDutyUnavailables" x JOIN "Archive_YardDutySessions" f ON f."ID" = x."YardDutySessionID" WHERE f."Archive_TDID" = @ArchiveID AND x."TeacherID" = @ArchiveTeacherID;

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_StudentLessons" x WHERE x."Archive_TDID" = @ArchiveID AND x."ClassID" IN (SELECT tt."ClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."TeacherID" = @ArchiveTeacherID) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_TimetableEdits" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."ID";
END
