-- Stand-in form of DailyOrganiser_FinaliseDOActivityImport for PostgreSQL (SQL Server's stand-in).
-- After an activity import: activity days without a timetable day code take the code of their calendar day, and the calendar's teacher cache is dropped.
DROP FUNCTION IF EXISTS DailyOrganiser_FinaliseDOActivityImport;
CREATE FUNCTION DailyOrganiser_FinaliseDOActivityImport("calendarid" integer)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    "_n" integer;
BEGIN
    UPDATE "DO_CalendarActivityDays" SET "TimetableDayCode" = (SELECT  cd."DayCode" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = "calendarid" AND cd."Date" = CAST("DO_CalendarActivityDays"."Date" AS date) LIMIT 1) WHERE ("TimetableDayCode" IS NULL OR "TimetableDayCode" = '') AND "CalendarActivityID" IN (SELECT a."Id" FROM "DO_CalendarActivities" a WHERE a."CalendarID" = "calendarid") AND EXISTS (SELECT 1 FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = "calendarid" AND cd."Date" = CAST("DO_CalendarActivityDays"."Date" AS date));
    DELETE FROM "DO_TeacherCache" WHERE "CalendarID" = "calendarid";
    RETURN 0;
END
$$;
