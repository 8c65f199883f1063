-- Stand-in form of SU_PublishedTimetableForStudent for PostgreSQL (SQL Server's stand-in).
-- A student's own part of the published timetable in force for a calendar on @Date: the lessons of the student's classes with the days, periods, classes, courses and groups they sit in.
DROP FUNCTION IF EXISTS SU_PublishedTimetableForStudent;
CREATE FUNCTION SU_PublishedTimetableForStudent("calendarid" integer, "date" timestamp, "studentcode" text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    "archiveid" integer;
    "archivestudentid" integer;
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
BEGIN
    "archiveid" := (COALESCE((SELECT  cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = "calendarid" AND cd."Date" = CAST("date" AS date) LIMIT 1), (SELECT  x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = "calendarid" AND x."StartDate" <= CAST(COALESCE("date", LOCALTIMESTAMP) AS date) ORDER BY x."StartDate" DESC LIMIT 1)));
    "archivestudentid" := (SELECT  s."ID" FROM "Archive_Students" s WHERE s."Archive_TDID" = "archiveid" AND s."Code" = "studentcode" LIMIT 1);

    OPEN c1 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Days" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c1;

    OPEN c2 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Periods" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c2;

    OPEN c3 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timetables" x WHERE x."Archive_TDID" = "archiveid" AND x."ClassID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = "archiveid" AND sl."StudentID" = "archivestudentid") ORDER BY x."ID";
    RETURN NEXT c3;

    OPEN c4 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = "archiveid" AND sl."StudentID" = "archivestudentid") ORDER BY x."Order";
    RETURN NEXT c4;

    OPEN c5 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = "archiveid" AND x."ClassID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = "archiveid" AND sl."StudentID" = "archivestudentid") ORDER BY x."Order";
    RETURN NEXT c5;

    OPEN c6 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT c."ClassGroupID" FROM "Archive_Courses" c WHERE c."Archive_TDID" = "archiveid" AND c."ClassID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = "archiveid" AND sl."StudentID" = "archivestudentid")) ORDER BY x."Order";
    RETURN NEXT c6;

    OPEN c7 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT tt."RollClassID" FROM "Archive_Timetables" tt WHERE tt."ID" IN (SELECT tt."ID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = "archiveid" AND tt."ClassID" IN (SELECT sl."ClassID" FROM "Archive_StudentLessons" sl WHERE sl."Archive_TDID" = "archiveid" AND sl."StudentID" = "archivestudentid"))) ORDER BY x."Order";
    RETURN NEXT c7;

    OPEN c8 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c8;

    OPEN c9 FOR SELECT x.* FROM "Archive_MRCGClassGroups" x JOIN "Archive_MRCGs" f ON f."ID" = x."MRCGID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c9;

    OPEN c10 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_TimetableEdits" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."ID";
    RETURN NEXT c10;
END
$$;
