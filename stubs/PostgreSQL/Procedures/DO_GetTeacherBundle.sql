-- Stand-in form of DO_GetTeacherBundle for PostgreSQL (SQL Server's stand-in).
-- Teacher absences, their replacements, lesson and yard duty cancellations and uncounted loads of a calendar (of one date when @Date is given).
DROP FUNCTION IF EXISTS DO_GetTeacherBundle;
CREATE FUNCTION DO_GetTeacherBundle("calendarid" integer, "date" timestamp DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    c1 refcursor;
    c2 refcursor;
    c3 refcursor;
    c4 refcursor;
    c5 refcursor;
BEGIN

    OPEN c1 FOR SELECT a.* FROM "DO_TeacherAbsences" a WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(a."Date" AS date) = CAST("date" AS date)) ORDER BY a."Date", a."TimeframeOrderNo";
    RETURN NEXT c1;

    OPEN c2 FOR SELECT r.* FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = "calendarid" AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(a."Date" AS date) = CAST("date" AS date));
    RETURN NEXT c2;

    OPEN c3 FOR SELECT l.* FROM "DO_LessonCancellations" l WHERE l."CalendarID" = "calendarid" AND l."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(l."Date" AS date) = CAST("date" AS date));
    RETURN NEXT c3;

    OPEN c4 FOR SELECT y.* FROM "DO_YardDutyCancellations" y WHERE y."CalendarID" = "calendarid" AND y."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(y."Date" AS date) = CAST("date" AS date));
    RETURN NEXT c4;

    OPEN c5 FOR SELECT u.* FROM "DO_TeacherUncounted" u WHERE u."CalendarID" = "calendarid" AND ("date" IS NULL OR CAST(u."Date" AS date) = CAST("date" AS date));
    RETURN NEXT c5;
END
$$;
