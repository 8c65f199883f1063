SET QUOTED_IDENTIFIER ON
GO
-- A published timetable (archive) whole: its header, then its parts in the order StoredProcedureCollection.PTD_GetFileBundle reads them; the lesson digest as PTD_BuildArchiveCache built it.
CREATE PROCEDURE [dbo].[PTD_GetFileBundle]
    @ArchiveID int
AS
BEGIN
    SET NOCOUNT ON;

    SELECT x.*, g."Name" AS "GroupName" FROM "Archive_TD" x LEFT JOIN "ArchiveGroups" g ON g."ID" = x."ArchiveGroupID" WHERE x."ID" = @ArchiveID;

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Days" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Periods" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID", x."Key" AS "SessionKey" FROM "Archive_YardDutySessions" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timeframes" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Meetings" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Rooms" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDutyAreas" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Faculties" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_FacultyGroups" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.* FROM "Archive_FacultyTeachers" x JOIN "Archive_Faculties" f ON f."ID" = x."FacultyID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT at."ID", x."SchoolID", 0 AS "CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", t."Order", t."CreatedOn", t."CreatedBy", t."EditedOn", t."EditedBy", t."RecycledBy", t."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted" FROM "Archive_Teachers" at JOIN "Archive_TD" x ON x."ID" = at."Archive_TDID" JOIN "Teacher" t ON t."TeacherID" = at."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE at."Archive_TDID" = @ArchiveID ORDER BY t."Order", t."Code";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID", x."FamilyName" AS "LastName" FROM "Archive_Students" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_StudentLessons" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";

    SELECT 0 AS "CalendarID", CAST(x."StartDate" AS datetime) AS "Date", l."DayCode", l."TimeframeOrderNo", l."GroupRowID", l."ClassCode", l."ClassName", l."ClassOrder", l."TeacherCode", l."RoomCode", l."RoomName", l."YardDutyCode", l."ClassOrder" AS "Order" FROM "Archive_LessonDigest" l JOIN "Archive_TD" x ON x."ID" = l."Archive_TDID" WHERE l."Archive_TDID" = @ArchiveID ORDER BY l."DayCode", l."TimeframeOrderNo", l."ClassOrder";

    SELECT x.* FROM "Archive_TeacherYardDutyUnavailables" x JOIN "Archive_YardDutySessions" f ON f."ID" = x."YardDutySessionID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_TeacherUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.* FROM "Archive_RoomUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = @ArchiveID;

    SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDuties" x WHERE x."Archive_TDID" = @ArchiveID ORDER BY x."Order";
END
