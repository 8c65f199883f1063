-- Stand-in form of PTD_GetFileBundle for PostgreSQL (SQL Server's stand-in).
-- A published timetable (archive) whole: its header, then its parts in the order StoredProcedureCollection.PTD_GetFileBundle reads them; the lesson digest as PTD_BuildArchiveCache built it.
DROP FUNCTION IF EXISTS PTD_GetFileBundle;
CREATE FUNCTION PTD_GetFileBundle("archiveid" integer)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    c1 refcursor;
    c2 refcursor;
    c3 refcursor;
    c4 refcursor;
    c5 refcursor;
    c6 refcursor;
    c7 refcursor;
    c8 refcursor;
    c9 refcursor;
    c10 refcursor;
    c11 refcursor;
    c12 refcursor;
    c13 refcursor;
    c14 refcursor;
    c15 refcursor;
    c16 refcursor;
    c17 refcursor;
    c18 refcursor;
    c19 refcursor;
    c20 refcursor;
    c21 refcursor;
    c22 refcursor;
    c23 refcursor;
    c24 refcursor;
BEGIN

    OPEN c1 FOR SELECT x.*, g."Name" AS "GroupName" FROM "Archive_TD" x LEFT JOIN "ArchiveGroups" g ON g."ID" = x."ArchiveGroupID" WHERE x."ID" = "archiveid";
    RETURN NEXT c1;

    OPEN c2 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Days" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c2;

    OPEN c3 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Periods" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c3;

    OPEN c4 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID", x."Key" AS "SessionKey" FROM "Archive_YardDutySessions" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c4;

    OPEN c5 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timeframes" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c5;

    OPEN c6 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Meetings" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c6;

    OPEN c7 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c7;

    OPEN c8 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c8;

    OPEN c9 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c9;

    OPEN c10 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c10;

    OPEN c11 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c11;

    OPEN c12 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Rooms" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c12;

    OPEN c13 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDutyAreas" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c13;

    OPEN c14 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Faculties" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c14;

    OPEN c15 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_FacultyGroups" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c15;

    OPEN c16 FOR SELECT x.* FROM "Archive_FacultyTeachers" x JOIN "Archive_Faculties" f ON f."ID" = x."FacultyID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c16;

    OPEN c17 FOR SELECT at."ID", x."SchoolID", 0 AS "CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", t."Order", t."CreatedOn", t."CreatedBy", t."EditedOn", t."EditedBy", t."RecycledBy", t."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted" FROM "Archive_Teachers" at JOIN "Archive_TD" x ON x."ID" = at."Archive_TDID" JOIN "Teacher" t ON t."TeacherID" = at."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE at."Archive_TDID" = "archiveid" ORDER BY t."Order", t."Code";
    RETURN NEXT c17;

    OPEN c18 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID", x."FamilyName" AS "LastName" FROM "Archive_Students" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c18;

    OPEN c19 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_StudentLessons" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c19;

    OPEN c20 FOR SELECT 0 AS "CalendarID", CAST(x."StartDate" AS timestamp) AS "Date", l."DayCode", l."TimeframeOrderNo", l."GroupRowID", l."ClassCode", l."ClassName", l."ClassOrder", l."TeacherCode", l."RoomCode", l."RoomName", l."YardDutyCode", l."ClassOrder" AS "Order" FROM "Archive_LessonDigest" l JOIN "Archive_TD" x ON x."ID" = l."Archive_TDID" WHERE l."Archive_TDID" = "archiveid" ORDER BY l."DayCode", l."TimeframeOrderNo", l."ClassOrder";
    RETURN NEXT c20;

    OPEN c21 FOR SELECT x.* FROM "Archive_TeacherYardDutyUnavailables" x JOIN "Archive_YardDutySessions" f ON f."ID" = x."YardDutySessionID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c21;

    OPEN c22 FOR SELECT x.* FROM "Archive_TeacherUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c22;

    OPEN c23 FOR SELECT x.* FROM "Archive_RoomUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c23;

    OPEN c24 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDuties" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c24;
END
$$;
