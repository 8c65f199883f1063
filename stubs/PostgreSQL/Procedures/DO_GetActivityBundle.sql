-- Stand-in form of DO_GetActivityBundle for PostgreSQL (SQL Server's stand-in).
-- Calendar activities of a calendar with their days, timeframes, roll classes, rooms, teachers, students and teacher-room links (days of one date when @Date is given).
DROP FUNCTION IF EXISTS DO_GetActivityBundle;
CREATE FUNCTION DO_GetActivityBundle("calendarid" integer, "date" timestamp DEFAULT NULL)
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
BEGIN

    OPEN c1 FOR SELECT a.* FROM "DO_CalendarActivities" a WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND ("date" IS NULL OR EXISTS (SELECT 1 FROM "DO_CalendarActivityDays" d WHERE d."CalendarActivityID" = a."Id" AND d."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(d."Date" AS date) = CAST("date" AS date)))) ORDER BY a."Order";
    RETURN NEXT c1;

    OPEN c2 FOR SELECT d.* FROM "DO_CalendarActivityDays" d WHERE d."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(d."Date" AS date) = CAST("date" AS date))) ORDER BY d."Date", d."Order";
    RETURN NEXT c2;

    OPEN c3 FOR SELECT t.* FROM "DO_CalendarActivityTimeframes" t WHERE t."RecycledOn" IS NULL AND t."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(d."Date" AS date) = CAST("date" AS date)));
    RETURN NEXT c3;

    OPEN c4 FOR SELECT r.* FROM "DO_CalendarActivityRollClasses" r JOIN "DO_CalendarActivities" a ON a."Id" = r."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND ("date" IS NULL OR EXISTS (SELECT 1 FROM "DO_CalendarActivityDays" d WHERE d."CalendarActivityID" = a."Id" AND d."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(d."Date" AS date) = CAST("date" AS date))));
    RETURN NEXT c4;

    OPEN c5 FOR SELECT r.* FROM "DO_CalendarActivityRooms" r WHERE r."RecycledOn" IS NULL AND r."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(d."Date" AS date) = CAST("date" AS date)));
    RETURN NEXT c5;

    OPEN c6 FOR SELECT t.* FROM "DO_CalendarActivityTeachers" t WHERE t."RecycledOn" IS NULL AND t."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(d."Date" AS date) = CAST("date" AS date)));
    RETURN NEXT c6;

    OPEN c7 FOR SELECT s.* FROM "DO_CalendarActivityStudents" s WHERE s."RecycledOn" IS NULL AND s."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(d."Date" AS date) = CAST("date" AS date)));
    RETURN NEXT c7;

    OPEN c8 FOR SELECT l.* FROM "DO_CalendarActivityTeacherRoomLinks" l WHERE l."RecycledOn" IS NULL AND l."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(d."Date" AS date) = CAST("date" AS date)));
    RETURN NEXT c8;
END
$$;
