-- Stand-in form of DO_GetRoomBundle for PostgreSQL (SQL Server's stand-in).
-- Room availabilities and replacements of a calendar (of one date when @Date is given), and the rooms' calendar extensions.
DROP FUNCTION IF EXISTS DO_GetRoomBundle;
CREATE FUNCTION DO_GetRoomBundle("calendarid" integer, "date" timestamp DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    c1 refcursor;
    c2 refcursor;
    c3 refcursor;
BEGIN

    OPEN c1 FOR SELECT a.* FROM "DO_RoomAvailability" a WHERE a."CalendarID" = "calendarid" AND a."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(a."Date" AS date) = CAST("date" AS date));
    RETURN NEXT c1;

    OPEN c2 FOR SELECT r.* FROM "DO_RoomReplacements" r JOIN "DO_RoomAvailability" a ON a."Id" = r."RoomAvailabilityID" WHERE a."CalendarID" = "calendarid" AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND ("date" IS NULL OR CAST(a."Date" AS date) = CAST("date" AS date));
    RETURN NEXT c2;

    OPEN c3 FOR SELECT e."Id" AS "ID", e."CalendarID", e."RoomID", e."ExamCapacity", m."Code", m."Name", m."Notes", m."Site", m."Capacity", m."Number" AS "Order", e."CreatedBy", e."CreatedOn", e."EditedBy", e."EditedOn", e."RecycledBy", e."RecycledOn" FROM "DO_RoomExtension" e JOIN "Room" m ON m."ID" = e."RoomID" WHERE e."CalendarID" = "calendarid" AND e."RecycledOn" IS NULL;
    RETURN NEXT c3;
END
$$;
