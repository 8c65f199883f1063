-- Stand-in form of DO_ReleaseTeacherCache for PostgreSQL (SQL Server's stand-in).
-- Drops the calendar's cached teacher rows (DO_TeacherCache), so they are worked out afresh.
DROP FUNCTION IF EXISTS DO_ReleaseTeacherCache;
CREATE FUNCTION DO_ReleaseTeacherCache("calendarid" integer)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    "_n" integer;
BEGIN
    DELETE FROM "DO_TeacherCache" WHERE "CalendarID" = "calendarid";
    RETURN 0;
END
$$;
