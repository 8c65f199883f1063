-- Stand-in form of DO_GetFileUncounted for PostgreSQL (SQL Server's stand-in).
-- Uncounted replacement load of each replacing teacher in each timetable cycle of the calendar.
DROP FUNCTION IF EXISTS DO_GetFileUncounted;
CREATE FUNCTION DO_GetFileUncounted("calendarid" integer)
RETURNS TABLE ("ReplacementTeacherCode" text, "CycleStart" timestamp, "CycleEnd" timestamp, "Uncount" numeric)
LANGUAGE sql AS $$
SELECT r."ReplacementTeacherCode" AS "ReplacementTeacherCode", CAST(cd."CycleStart" AS timestamp) AS "CycleStart", CAST(cd."CycleEnd" AS timestamp) AS "CycleEnd", SUM(r."Uncount") AS "Uncount" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" JOIN "DO_CalendarDays" cd ON cd."CalendarID" = a."CalendarID" AND cd."Date" = a."Date" WHERE a."CalendarID" = "calendarid" AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL GROUP BY r."ReplacementTeacherCode", cd."CycleStart", cd."CycleEnd" ORDER BY r."ReplacementTeacherCode", cd."CycleStart"
$$;
