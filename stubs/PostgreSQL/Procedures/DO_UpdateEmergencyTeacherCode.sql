-- Stand-in form of DO_UpdateEmergencyTeacherCode for PostgreSQL (SQL Server's stand-in).
-- Moves a calendar's daily organiser records from an emergency teacher's old code to the new one.
DROP FUNCTION IF EXISTS DO_UpdateEmergencyTeacherCode;
CREATE FUNCTION DO_UpdateEmergencyTeacherCode("calendarid" integer, "oldcode" text, "newcode" text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    "_n" integer;
BEGIN
    UPDATE "DO_TeacherReplacements" SET "ReplacementTeacherCode" = "newcode" WHERE "ReplacementTeacherCode" = "oldcode" AND "TeacherAbsenceID" IN (SELECT a."Id" FROM "DO_TeacherAbsences" a WHERE a."CalendarID" = "calendarid");
    UPDATE "DO_TeacherAbsences" SET "TeacherCode" = "newcode" WHERE "CalendarID" = "calendarid" AND "TeacherCode" = "oldcode";
    UPDATE "DO_YardDutyCancellations" SET "TeacherCode" = "newcode" WHERE "CalendarID" = "calendarid" AND "TeacherCode" = "oldcode";
    UPDATE "DO_LoadAdjustments" SET "TeacherCode" = "newcode" WHERE "CalendarID" = "calendarid" AND "TeacherCode" = "oldcode";
    UPDATE "DO_CalendarActivityTeachers" SET "TeacherCode" = "newcode" WHERE "TeacherCode" = "oldcode" AND "CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid");
    UPDATE "DO_CalendarActivityTeacherRoomLinks" SET "TeacherCode" = "newcode" WHERE "TeacherCode" = "oldcode" AND "CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid");
    UPDATE "DO_LessonDigestOverlay" SET "TeacherCode" = "newcode" WHERE "CalendarID" = "calendarid" AND "TeacherCode" = "oldcode";
    RETURN 0;
END
$$;
