-- Stand-in form of SA_DailyOrganiserForTeacher for PostgreSQL (SQL Server's stand-in).
-- A teacher's daily organiser: the teacher's absences, the replacements the teacher gives or gets, yard duty cancellations and calendar activities; the calendar's lesson cancellations, room changes, attendance changes and casual relief teachers.
DROP FUNCTION IF EXISTS SA_DailyOrganiserForTeacher;
CREATE FUNCTION SA_DailyOrganiserForTeacher("calendarid" integer, "teachercode" text)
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
BEGIN

    OPEN c1 FOR SELECT a.* FROM "DO_TeacherAbsences" a WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND a."TeacherCode" = "teachercode";
    RETURN NEXT c1;

    OPEN c2 FOR SELECT r.* FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = "calendarid" AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND (r."ReplacementTeacherCode" = "teachercode" OR a."TeacherCode" = "teachercode");
    RETURN NEXT c2;

    OPEN c3 FOR SELECT l.* FROM "DO_LessonCancellations" l WHERE l."CalendarID" = "calendarid" AND l."RecycledOn" IS NULL;
    RETURN NEXT c3;

    OPEN c4 FOR SELECT y.* FROM "DO_YardDutyCancellations" y WHERE y."CalendarID" = "calendarid" AND y."RecycledOn" IS NULL AND y."TeacherCode" = "teachercode";
    RETURN NEXT c4;

    OPEN c5 FOR SELECT a.* FROM "DO_CalendarActivities" a WHERE a."Id" IN (SELECT d."CalendarActivityID" FROM "DO_CalendarActivityDays" d WHERE d."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = "teachercode" AND m."RecycledOn" IS NULL)));
    RETURN NEXT c5;

    OPEN c6 FOR SELECT d.* FROM "DO_CalendarActivityDays" d WHERE d."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = "teachercode" AND m."RecycledOn" IS NULL));
    RETURN NEXT c6;

    OPEN c7 FOR SELECT x.* FROM "DO_CalendarActivityTeachers" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = "teachercode" AND m."RecycledOn" IS NULL));
    RETURN NEXT c7;

    OPEN c8 FOR SELECT x.* FROM "DO_CalendarActivityTimeframes" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = "teachercode" AND m."RecycledOn" IS NULL));
    RETURN NEXT c8;

    OPEN c9 FOR SELECT x.* FROM "DO_CalendarActivityRooms" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = "teachercode" AND m."RecycledOn" IS NULL));
    RETURN NEXT c9;

    OPEN c10 FOR SELECT x.* FROM "DO_CalendarActivityTeacherRoomLinks" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = "teachercode" AND m."RecycledOn" IS NULL));
    RETURN NEXT c10;

    OPEN c11 FOR SELECT x.* FROM "DO_CalendarActivityStudents" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = "teachercode" AND m."RecycledOn" IS NULL));
    RETURN NEXT c11;

    OPEN c12 FOR SELECT r.* FROM "DO_RoomReplacements" r JOIN "DO_RoomAvailability" a ON a."Id" = r."RoomAvailabilityID" WHERE a."CalendarID" = "calendarid" AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL;
    RETURN NEXT c12;

    OPEN c13 FOR SELECT a.* FROM "DO_RoomAvailability" a WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL;
    RETURN NEXT c13;

    OPEN c14 FOR SELECT c.* FROM "DO_StudentAttendanceChange" c WHERE c."CalendarID" = "calendarid" AND c."RecycledOn" IS NULL;
    RETURN NEXT c14;

    OPEN c15 FOR SELECT e."Id" AS "ID", e."SchoolID", e."CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", e."Order", e."CreatedOn", e."CreatedBy", e."EditedOn", e."EditedBy", e."RecycledBy", e."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted", e."Notes" FROM "DO_EmergencyTeachers" e JOIN "Teacher" t ON t."TeacherID" = e."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE e."CalendarID" = "calendarid" AND e."RecycledOn" IS NULL ORDER BY e."Order", t."Code";
    RETURN NEXT c15;
END
$$;
