-- Stand-in form of DO_GetFileBundle for PostgreSQL (SQL Server's stand-in).
-- Everything a daily organiser file holds, one result set a kind, in the order StoredProcedureCollection.DO_GetFileBundle reads them.
DROP FUNCTION IF EXISTS DO_GetFileBundle;
CREATE FUNCTION DO_GetFileBundle("calendarid" integer)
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
    c25 refcursor;
    c26 refcursor;
    c27 refcursor;
    c28 refcursor;
    c29 refcursor;
BEGIN

    OPEN c1 FOR SELECT x.* FROM "DO_ReminderMessage" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c1;

    OPEN c2 FOR SELECT x."ID", x."StartDate", COALESCE(x."Comments", g."Name") AS "Name", x."StartDate" AS "CreatedOn" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" LEFT JOIN "ArchiveGroups" g ON g."ID" = x."ArchiveGroupID" WHERE c."Id" = "calendarid" ORDER BY x."StartDate";
    RETURN NEXT c2;

    OPEN c3 FOR SELECT x.* FROM "DO_DOSettings" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c3;

    OPEN c4 FOR SELECT x.* FROM "DO_BulletinMessage" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c4;

    OPEN c5 FOR SELECT x.* FROM "DO_CalendarDayEdits" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c5;

    OPEN c6 FOR SELECT x.* FROM "DO_CancellationReasons" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c6;

    OPEN c7 FOR SELECT x.* FROM "DO_TeacherAbsenceReasons" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c7;

    OPEN c8 FOR SELECT x.* FROM "DO_RoomAvailabilityReasons" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c8;

    OPEN c9 FOR SELECT x.* FROM "DO_UnsupervisedClasses" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c9;

    OPEN c10 FOR SELECT d."Id" AS "ID", d."SchoolID", d."CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", d."Order", d."CreatedOn", d."CreatedBy", d."EditedOn", d."EditedBy", d."RecycledBy", d."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted" FROM "DO_TeacherDetails" d JOIN "Teacher" t ON t."TeacherID" = d."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE d."CalendarID" = "calendarid" AND d."RecycledOn" IS NULL ORDER BY d."Order", t."Code";
    RETURN NEXT c10;

    OPEN c11 FOR SELECT e."Id" AS "ID", e."SchoolID", e."CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", e."Order", e."CreatedOn", e."CreatedBy", e."EditedOn", e."EditedBy", e."RecycledBy", e."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted", e."Notes" FROM "DO_EmergencyTeachers" e JOIN "Teacher" t ON t."TeacherID" = e."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE e."CalendarID" = "calendarid" AND e."RecycledOn" IS NULL ORDER BY e."Order", t."Code";
    RETURN NEXT c11;

    OPEN c12 FOR SELECT x.* FROM "DO_CalendarActivities" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c12;

    OPEN c13 FOR SELECT x.* FROM "DO_CalendarActivityDays" x WHERE x."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);
    RETURN NEXT c13;

    OPEN c14 FOR SELECT x.* FROM "DO_CalendarActivityTimeframes" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);
    RETURN NEXT c14;

    OPEN c15 FOR SELECT x.* FROM "DO_CalendarActivityRollClasses" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityID" IN (SELECT a."Id" FROM "DO_CalendarActivities" a WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL);
    RETURN NEXT c15;

    OPEN c16 FOR SELECT x.* FROM "DO_CalendarActivityRooms" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);
    RETURN NEXT c16;

    OPEN c17 FOR SELECT x.* FROM "DO_CalendarActivityTeachers" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);
    RETURN NEXT c17;

    OPEN c18 FOR SELECT x.* FROM "DO_CalendarActivityStudents" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);
    RETURN NEXT c18;

    OPEN c19 FOR SELECT x.* FROM "DO_CalendarActivityTeacherRoomLinks" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);
    RETURN NEXT c19;

    OPEN c20 FOR SELECT x.* FROM "DO_RoomAvailability" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c20;

    OPEN c21 FOR SELECT r.* FROM "DO_RoomReplacements" r JOIN "DO_RoomAvailability" a ON a."Id" = r."RoomAvailabilityID" WHERE a."CalendarID" = "calendarid" AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL;
    RETURN NEXT c21;

    OPEN c22 FOR SELECT x.* FROM "DO_TeacherAbsences" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c22;

    OPEN c23 FOR SELECT r.* FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = "calendarid" AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL;
    RETURN NEXT c23;

    OPEN c24 FOR SELECT x.* FROM "DO_EmergencyTeacherAvailability" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c24;

    OPEN c25 FOR SELECT x.* FROM "DO_LessonCancellations" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c25;

    OPEN c26 FOR SELECT x.* FROM "DO_YardDutyCancellations" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c26;

    OPEN c27 FOR SELECT x.* FROM "DO_StudentAttendanceChange" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c27;

    OPEN c28 FOR SELECT x.* FROM "DO_LoadAdjustments" x WHERE x."CalendarID" = "calendarid" AND x."RecycledOn" IS NULL;
    RETURN NEXT c28;

    OPEN c29 FOR SELECT x.* FROM "DO_TeacherUncounted" x WHERE x."CalendarID" = "calendarid";
    RETURN NEXT c29;
END
$$;
