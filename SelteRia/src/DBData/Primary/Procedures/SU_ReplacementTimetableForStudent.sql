SET QUOTED_IDENTIFIER ON
GO
-- The lessons a student attends on @Date in place of the timetabled ones (DO_StudentAttendanceChange), read from the published timetable in force on @Date.
CREATE PROCEDURE [dbo].[SU_ReplacementTimetableForStudent]
    @CalendarID int,
    @Date datetime,
    @StudentCode nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ArchiveID int = (COALESCE((SELECT TOP 1 cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST(@Date AS date) ), (SELECT TOP 1 x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID AND x."StartDate" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY x."StartDate" DESC )));

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timetables" x WHERE x."Archive_TDID" = @ArchiveID AND x."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = @CalendarID AND sc."StudentCode" = @StudentCode AND CAST(sc."Date" AS date) = CAST(@Date AS date) AND sc."RecycledOn" IS NULL) ORDER BY x."ID";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT tt."ClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = @CalendarID AND sc."StudentCode" = @StudentCode AND CAST(sc."Date" AS date) = CAST(@Date AS date) AND sc."RecycledOn" IS NULL)) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = @ArchiveID AND x."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = @CalendarID AND sc."StudentCode" = @StudentCode AND CAST(sc."Date" AS date) = CAST(@Date AS date) AND sc."RecycledOn" IS NULL) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT c."ClassGroupID" FROM "Archive_Courses" c WHERE c."Archive_TDID" = @ArchiveID AND c."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = @CalendarID AND sc."StudentCode" = @StudentCode AND CAST(sc."Date" AS date) = CAST(@Date AS date) AND sc."RecycledOn" IS NULL)) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = @ArchiveID AND x."ID" IN (SELECT tt."RollClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = @ArchiveID AND tt."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = @CalendarID AND sc."StudentCode" = @StudentCode AND CAST(sc."Date" AS date) = CAST(@Date AS date) AND sc."RecycledOn" IS NULL)) ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.* FROM "Archive_MRCGClassGroups" x JOIN "Archive_MRCGs" f ON f."ID" = x."MRCGID" WHERE f."Archive_TDID" = @ArchiveID;
END
