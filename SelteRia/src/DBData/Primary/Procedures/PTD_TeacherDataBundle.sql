SET QUOTED_IDENTIFIER ON
GO
-- The teacher parts of the published timetable in force for a calendar on @Date.
CREATE PROCEDURE [dbo].[PTD_TeacherDataBundle]
    @CalendarID int,
    @Date datetime
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ArchiveID int = (COALESCE((SELECT TOP 1 cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST(@Date AS date) ), (SELECT TOP 1 x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID AND x."StartDate" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY x."StartDate" DESC )));

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Teachers" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."ID";

    SELECT x.* FROM "Archive_TeacherUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_TeacherYardDutyUnavailables" x JOIN "Archive_YardDutySessions" f ON f."ID" = x."YardDutySessionID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_MeetingTeachers" x JOIN "Archive_Meetings" f ON f."ID" = x."MeetingID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDuties" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.* FROM "Archive_FacultyTeachers" x JOIN "Archive_Faculties" f ON f."ID" = x."FacultyID" WHERE f."Archive_TDID" = @ArchiveID;
END
