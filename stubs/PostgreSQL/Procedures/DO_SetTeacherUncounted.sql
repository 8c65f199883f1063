-- Stand-in form of DO_SetTeacherUncounted for PostgreSQL (SQL Server's stand-in).
-- Sets a teacher's uncounted load (and cycle limit) in a calendar from @Date on, and drops the calendar's teacher cache.
DROP FUNCTION IF EXISTS DO_SetTeacherUncounted;
CREATE FUNCTION DO_SetTeacherUncounted("calendarid" integer, "date" timestamp, "teacherid" integer, "uncounted" numeric, "cyclelimit" numeric, "requestorid" integer)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    "_n" integer;
    "updated" integer;
BEGIN
    UPDATE "DO_TeacherUncounted" SET "Uncounted" = "uncounted", "CycleLimit" = "cyclelimit", "EditedBy" = "requestorid", "EditedOn" = LOCALTIMESTAMP WHERE "CalendarID" = "calendarid" AND "TeacherID" = "teacherid" AND "Date" = CAST("date" AS date);
    GET DIAGNOSTICS "updated" = ROW_COUNT;
    IF "updated" = 0 THEN
        INSERT INTO "DO_TeacherUncounted" ("CalendarID", "Date", "TeacherID", "Uncounted", "CycleLimit", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") VALUES ("calendarid", CAST("date" AS date), "teacherid", "uncounted", "cyclelimit", "requestorid", LOCALTIMESTAMP, "requestorid", LOCALTIMESTAMP);
    END IF;
    DELETE FROM "DO_TeacherCache" WHERE "CalendarID" = "calendarid";
    RETURN 0;
END
$$;
