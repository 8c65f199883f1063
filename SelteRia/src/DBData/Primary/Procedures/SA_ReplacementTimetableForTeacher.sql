SET QUOTED_IDENTIFIER ON
GO
-- The lessons and yard duties a teacher takes as a replacement from @StartDate to @EndDate (each defaulting to @Date), read from the published timetable in force on @Date.
CREATE PROCEDURE [dbo].[SA_ReplacementTimetableForTeacher]
    @CalendarID int,
    @Date datetime,
    @TeacherCode nvarchar(50),
    @StartDate datetime = NULL,
    @EndDate datetime = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ArchiveID int = (COALESCE((SELECT TOP 1 cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST(@Date AS date) ), (SELECT TOP 1 x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID AND x."StartDate" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY x."StartDate" DESC )));

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timetables" x WHERE x."Archive_TDID" = @ArchiveID AND x."GroupRowID" IN (SELECT r."GroupRowID" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."ReplacementTeacherCode" = @TeacherCode AND a."Date" >= CAST(COALESCE(@StartDate, @Date) AS date) AND a."Date" <= CAST(COALESCE(@EndDate, @Date) AS date) AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL) ORDER BY x."ID";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT tt."ClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."GroupRowID" IN (SELECT r."GroupRowID" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."ReplacementTeacherCode" = @TeacherCode AND a."Date" >= CAST(COALESCE(@StartDate, @Date) AS date) AND a."Date" <= CAST(COALESCE(@EndDate, @Date) AS date) AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL)) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = @ArchiveID AND x."GroupRowID" IN (SELECT r."GroupRowID" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."ReplacementTeacherCode" = @TeacherCode AND a."Date" >= CAST(COALESCE(@StartDate, @Date) AS date) AND a."Date" <= CAST(COALESCE(@EndDate, @Date) AS date) AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT c."ClassGroupID" FROM "Archive_Courses" c WHERE c."Archive_TDID" = @ArchiveID AND c."GroupRowID" IN (SELECT r."GroupRowID" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."ReplacementTeacherCode" = @TeacherCode AND a."Date" >= CAST(COALESCE(@StartDate, @Date) AS date) AND a."Date" <= CAST(COALESCE(@EndDate, @Date) AS date) AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL)) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT tt."RollClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."GroupRowID" IN (SELECT r."GroupRowID" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."ReplacementTeacherCode" = @TeacherCode AND a."Date" >= CAST(COALESCE(@StartDate, @Date) AS date) AND a."Date" <= CAST(COALESCE(@EndDate, @Date) AS date) AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL)) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDutyAreas" x WHERE x."Archive_TDID" = @ArchiveID AND x."Code" IN (SELECT r."YardDutyAreaCode" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."ReplacementTeacherCode" = @TeacherCode AND a."Date" >= CAST(COALESCE(@StartDate, @Date) AS date) AND a."Date" <= CAST(COALESCE(@EndDate, @Date) AS date) AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.* FROM "Archive_MRCGClassGroups" x JOIN "Archive_MRCGs" f ON f."ID" = x."MRCGID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_StudentLessons" x WHERE x."Archive_TDID" = @ArchiveID AND x."ClassID" IN (SELECT tt."ClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."GroupRowID" IN (SELECT r."GroupRowID" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."ReplacementTeacherCode" = @TeacherCode AND a."Date" >= CAST(COALESCE(@StartDate, @Date) AS date) AND a."Date" <= CAST(COALESCE(@EndDate, @Date) AS date) AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL)) ORDER BY x."Order";
END
