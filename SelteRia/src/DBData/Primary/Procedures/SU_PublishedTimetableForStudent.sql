SET QUOTED_IDENTIFIER ON
GO
-- A student's own part of the published timetable in force for a calendar on @Date: the lessons of the student's classes with the days, periods, classes, courses and groups they sit in.
CREATE PROCEDURE [dbo].[SU_PublishedTimetableForStudent]
    @CalendarID int,
    @Date datetime,
    @StudentCode nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ArchiveID int = (COALESCE((SELECT TOP 1 cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST(@Date AS date) ), (SELECT TOP 1 x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID AND x."StartDate" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY x."StartDate" DESC )));
    DECLARE @ArchiveStudentID int = (SELECT TOP 1 s."ID" FROM "Archive_Students" s WHERE s."Archive_TDID" = @ArchiveID AND s."Code" = @StudentCode);

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Days" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Periods" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timetables" x WHERE x."Archive_TDID" = @ArchiveID AND x."ClassID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = @ArchiveID AND sl."StudentID" = @ArchiveStudentID) ORDER BY x."ID";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = @ArchiveID AND sl."StudentID" = @ArchiveStudentID) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = @ArchiveID AND x."ClassID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = @ArchiveID AND sl."StudentID" = @ArchiveStudentID) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT c."ClassGroupID" FROM "Archive_Courses" c WHERE c."Archive_TDID" = @ArchiveID AND c."ClassID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = @ArchiveID AND sl."StudentID" = @ArchiveStudentID)) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT tt."RollClassID" FROM "Archive_Timetables" tt WHERE tt."ID" IN (SELECT tt."ID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."ClassID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = @ArchiveID AND sl."StudentID" = @ArchiveStudentID))) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.* FROM "Archive_MRCGClassGroups" x JOIN "Archive_MRCGs" f ON f."ID" = x."MRCGID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_TimetableEdits" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."ID";
END
