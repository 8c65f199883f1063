-- Stand-in form of PTD_TeacherDataBundle for PostgreSQL (SQL Server's stand-in).
-- The teacher parts of the published timetable in force for a calendar on @Date.
DROP FUNCTION IF EXISTS PTD_TeacherDataBundle;
CREATE FUNCTION PTD_TeacherDataBundle("calendarid" integer, "date" timestamp)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    "archiveid" integer;
    c1 refcursor;
    c2 refcursor;
    c3 refcursor;
    c4 refcursor;
    c5 refcursor;
    c6 refcursor;
BEGIN
    "archiveid" := (COALESCE((SELECT  cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = "calendarid" AND cd."Date" = CAST("date" AS date) LIMIT 1), (SELECT  x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = "calendarid" AND x."StartDate" <= CAST(COALESCE("date", LOCALTIMESTAMP) AS date) ORDER BY x."StartDate" DESC LIMIT 1)));

    OPEN c1 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Teachers" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."ID";
    RETURN NEXT c1;

    OPEN c2 FOR SELECT x.* FROM "Archive_TeacherUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c2;

    OPEN c3 FOR SELECT x.* FROM "Archive_TeacherYardDutyUnavailables" x JOIN "Archive_YardDutySessions" f ON f."ID" = x."YardDutySessionID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c3;

    OPEN c4 FOR SELECT x.* FROM "Archive_MeetingTeachers" x JOIN "Archive_Meetings" f ON f."ID" = x."MeetingID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c4;

    OPEN c5 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDuties" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c5;

    OPEN c6 FOR SELECT x.* FROM "Archive_FacultyTeachers" x JOIN "Archive_Faculties" f ON f."ID" = x."FacultyID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c6;
END
$$;
