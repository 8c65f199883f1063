-- Stand-in form of SA_PublishedTimetableForTeacher for PostgreSQL (SQL Server's stand-in).
-- A teacher's own part of the published timetable in force for a calendar on @Date: the teacher's lessons, classes, courses, meetings and yard duties, with the days, periods, sessions, areas and groups they sit in.
DROP FUNCTION IF EXISTS SA_PublishedTimetableForTeacher;
CREATE FUNCTION SA_PublishedTimetableForTeacher("calendarid" integer, "date" timestamp, "teachercode" text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    "archiveid" integer;
    "archiveteacherid" integer;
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
BEGIN
    "archiveid" := (COALESCE((SELECT  cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = "calendarid" AND cd."Date" = CAST("date" AS date) LIMIT 1), (SELECT  x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = "calendarid" AND x."StartDate" <= CAST(COALESCE("date", LOCALTIMESTAMP) AS date) ORDER BY x."StartDate" DESC LIMIT 1)));
    "archiveteacherid" := (SELECT  at."ID" FROM "Archive_Teachers" at JOIN "Teacher" t ON t."TeacherID" = at."TeacherID" WHERE at."Archive_TDID" = "archiveid" AND t."Code" = "teachercode" LIMIT 1);

    OPEN c1 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Days" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c1;

    OPEN c2 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Periods" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c2;

    OPEN c3 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Timetables" x WHERE x."Archive_TDID" = "archiveid" AND x."TeacherID" = "archiveteacherid" ORDER BY x."ID";
    RETURN NEXT c3;

    OPEN c4 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Classes" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT tt."ClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = "archiveid" AND tt."TeacherID" = "archiveteacherid") ORDER BY x."Order";
    RETURN NEXT c4;

    OPEN c5 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Courses" x WHERE x."Archive_TDID" = "archiveid" AND x."TeacherID" = "archiveteacherid" ORDER BY x."Order";
    RETURN NEXT c5;

    OPEN c6 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_ClassGroups" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT c."ClassGroupID" FROM "Archive_Courses" c WHERE c."TeacherID" = "archiveteacherid") ORDER BY x."Order";
    RETURN NEXT c6;

    OPEN c7 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_RollClasses" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT tt."RollClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = "archiveid" AND tt."TeacherID" = "archiveteacherid") ORDER BY x."Order";
    RETURN NEXT c7;

    OPEN c8 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_Meetings" x WHERE x."Archive_TDID" = "archiveid" AND x."ID" IN (SELECT mt."MeetingID" FROM "Archive_MeetingTeachers" mt WHERE mt."TeacherID" = "archiveteacherid") ORDER BY x."Order";
    RETURN NEXT c8;

    OPEN c9 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MeetingAllocations" x WHERE x."Archive_TDID" = "archiveid" AND x."MeetingID" IN (SELECT mt."MeetingID" FROM "Archive_MeetingTeachers" mt WHERE mt."TeacherID" = "archiveteacherid") ORDER BY x."Order";
    RETURN NEXT c9;

    OPEN c10 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID", x."Key" AS "SessionKey" FROM "Archive_YardDutySessions" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c10;

    OPEN c11 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDutyAreas" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c11;

    OPEN c12 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_YardDuties" x WHERE x."Archive_TDID" = "archiveid" AND x."TeacherID" = "archiveteacherid" ORDER BY x."Order";
    RETURN NEXT c12;

    OPEN c13 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_MRCGs" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."Order";
    RETURN NEXT c13;

    OPEN c14 FOR SELECT x.* FROM "Archive_MRCGClassGroups" x JOIN "Archive_MRCGs" f ON f."ID" = x."MRCGID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c14;

    OPEN c15 FOR SELECT x.* FROM "Archive_RoomUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = "archiveid";
    RETURN NEXT c15;

    OPEN c16 FOR SELECT x.* FROM "Archive_TeacherUnavailables" x JOIN "Archive_Periods" f ON f."ID" = x."PeriodID" WHERE f."Archive_TDID" = "archiveid" AND x."TeacherID" = "archiveteacherid";
    RETURN NEXT c16;

    OPEN c17 FOR SELECT x.* FROM "Archive_TeacherYardDutyUnavailables" x JOIN "Archive_YardDutySessions" f ON f."ID" = x."YardDutySessionID" WHERE f."Archive_TDID" = "archiveid" AND x."TeacherID" = "archiveteacherid";
    RETURN NEXT c17;

    OPEN c18 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_StudentLessons" x WHERE x."Archive_TDID" = "archiveid" AND x."ClassID" IN (SELECT tt."ClassID" FROM "Archive_Timetables" tt WHERE tt."Archive_TDID" = "archiveid" AND tt."TeacherID" = "archiveteacherid") ORDER BY x."Order";
    RETURN NEXT c18;

    OPEN c19 FOR SELECT x.*, x."Archive_TDID" AS "TDArchiveID" FROM "Archive_TimetableEdits" x WHERE x."Archive_TDID" = "archiveid" ORDER BY x."ID";
    RETURN NEXT c19;
END
$$;
