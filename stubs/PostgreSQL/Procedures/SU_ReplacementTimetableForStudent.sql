-- Stand-in form of SU_ReplacementTimetableForStudent for PostgreSQL (SQL Server's stand-in).
-- The lessons a student attends on @Date in place of the timetabled ones (DO_StudentAttendanceChange), read from the published timetable in force on @Date.
DROP FUNCTION IF EXISTS SU_ReplacementTimetableForStudent;
CREATE FUNCTION SU_ReplacementTimetableForStudent("calendarid" integer, "date" timestamp, "studentcode" text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    "archiveid" integer;
    c1 refcursor;
    c2 refcursor;
    c3 refcursor;
    c4 refcursor;
    c5 refcursor;
    c6 refcursor;
    c7 refcursor;
BEGIN
    "archiveid" := (COALESCE((SELECT  cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = "calendarid" AND cd."Date" = CAST("date" AS date) LIMIT 1), (SELECT  x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = "calendarid" AND x."StartDate" <= CAST(COALESCE("date", LOCALTIMESTAMP) AS date) ORDER BY x."StartDate" DESC LIMIT 1)));

    OPEN c1 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timetables" x WHERE x."Archive_TDID" = "archiveid" AND x."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = "calendarid" AND sc."StudentCode" = "studentcode" AND CAST(sc."Date" AS date) = CAST("date" AS date) AND sc."RecycledOn" IS NULL) ORDER BY x."ID";
    RETURN NEXT c1;

    OPEN c2 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT tt."ClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = "archiveid" AND tt."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = "calendarid" AND sc."StudentCode" = "studentcode" AND CAST(sc."Date" AS date) = CAST("date" AS date) AND sc."RecycledOn" IS NULL)) ORDER BY x."Order";
    RETURN NEXT c2;

    OPEN c3 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = "archiveid" AND x."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = "calendarid" AND sc."StudentCode" = "studentcode" AND CAST(sc."Date" AS date) = CAST("date" AS date) AND sc."RecycledOn" IS NULL) ORDER BY x."Order";
    RETURN NEXT c3;

    OPEN c4 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT c."ClassGroupID" FROM "Archive_Courses" c WHERE c."Archive_TDID" = "archiveid" AND c."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = "calendarid" AND sc."StudentCode" = "studentcode" AND CAST(sc."Date" AS date) = CAST("date" AS date) AND sc."RecycledOn" IS NULL)) ORDER BY x."Order";
    RETURN NEXT c4;

    OPEN c5 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT tt."RollClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = "archiveid" AND tt."GroupRowID" IN (SELECT sc."NewGroupRowID" FROM "DO_StudentAttendanceChange" sc WHERE sc."CalendarID" = "calendarid" AND sc."StudentCode" = "studentcode" AND CAST(sc."Date" AS date) = CAST("date" AS date) AND sc."RecycledOn" IS NULL)) ORDER BY x."Order";
    RETURN NEXT c5;

    OPEN c6 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c6;

    OPEN c7 FOR SELECT x.* FROM "Archive_MRCGClassGroups" x JOIN "Archive_MRCGs" f ON f."ID" = x."MRCGID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c7;
END
$$;
