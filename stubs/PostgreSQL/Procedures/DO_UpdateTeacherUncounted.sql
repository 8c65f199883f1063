-- Stand-in form of DO_UpdateTeacherUncounted for PostgreSQL (SQL Server's stand-in).
-- Gives every teacher of the calendar without an uncounted load row one from the calendar's start, taken from the teacher (Teacher.Uncounted, CycleLimit). Returns the rows added, -1 when there is no such calendar.
DROP FUNCTION IF EXISTS DO_UpdateTeacherUncounted;
CREATE FUNCTION DO_UpdateTeacherUncounted("calendarid" integer)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    "_n" integer;
    "inserted" integer := 0;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM "DO_Calendars" c WHERE c."Id" = "calendarid") THEN
        RETURN -1;
    END IF;
    INSERT INTO "DO_TeacherUncounted" ("CalendarID", "Date", "TeacherID", "Uncounted", "CycleLimit", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") SELECT c."Id", c."StartDate", t."TeacherID", t."Uncounted", t."CycleLimit", c."EditedBy", LOCALTIMESTAMP, c."EditedBy", LOCALTIMESTAMP FROM "DO_Calendars" c JOIN "DO_TeacherDetails" d ON d."CalendarID" = c."Id" AND d."RecycledOn" IS NULL JOIN "Teacher" t ON t."TeacherID" = d."TeacherID" WHERE c."Id" = "calendarid" AND NOT EXISTS (SELECT 1 FROM "DO_TeacherUncounted" u WHERE u."CalendarID" = c."Id" AND u."TeacherID" = t."TeacherID");
    GET DIAGNOSTICS "inserted" = ROW_COUNT;
    DELETE FROM "DO_TeacherCache" WHERE "CalendarID" = "calendarid";
    RETURN "inserted";
END
$$;
