SET QUOTED_IDENTIFIER ON
GO
-- Calendar activities of a calendar with their days, timeframes, roll classes, rooms, teachers, students and teacher-room links (days of one date when @Date is given).
CREATE PROCEDURE [dbo].[DO_GetActivityBundle]
    @CalendarID int,
    @Date datetime = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT a.* FROM "DO_CalendarActivities" a WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND (@Date IS NULL OR EXISTS (SELECT 1 FROM "DO_CalendarActivityDays" d WHERE d."CalendarActivityID" = a."Id" AND d."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(d."Date" AS date) = CAST(@Date AS date)))) ORDER BY a."Order";

    SELECT d.* FROM "DO_CalendarActivityDays" d WHERE d."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(d."Date" AS date) = CAST(@Date AS date))) ORDER BY d."Date", d."Order";

    SELECT t.* FROM "DO_CalendarActivityTimeframes" t WHERE t."RecycledOn" IS NULL AND t."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(d."Date" AS date) = CAST(@Date AS date)));

    SELECT r.* FROM "DO_CalendarActivityRollClasses" r JOIN "DO_CalendarActivities" a ON a."Id" = r."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND (@Date IS NULL OR EXISTS (SELECT 1 FROM "DO_CalendarActivityDays" d WHERE d."CalendarActivityID" = a."Id" AND d."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(d."Date" AS date) = CAST(@Date AS date))));

    SELECT r.* FROM "DO_CalendarActivityRooms" r WHERE r."RecycledOn" IS NULL AND r."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(d."Date" AS date) = CAST(@Date AS date)));

    SELECT t.* FROM "DO_CalendarActivityTeachers" t WHERE t."RecycledOn" IS NULL AND t."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(d."Date" AS date) = CAST(@Date AS date)));

    SELECT s.* FROM "DO_CalendarActivityStudents" s WHERE s."RecycledOn" IS NULL AND s."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(d."Date" AS date) = CAST(@Date AS date)));

    SELECT l.* FROM "DO_CalendarActivityTeacherRoomLinks" l WHERE l."RecycledOn" IS NULL AND l."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(d."Date" AS date) = CAST(@Date AS date)));
END
