SET QUOTED_IDENTIFIER ON
GO
-- Room availabilities and replacements of a calendar (of one date when @Date is given), and the rooms' calendar extensions.
CREATE PROCEDURE [dbo].[DO_GetRoomBundle]
    @CalendarID int,
    @Date datetime = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT a.* FROM "DO_RoomAvailability" a WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(a."Date" AS date) = CAST(@Date AS date));

    SELECT r.* FROM "DO_RoomReplacements" r JOIN "DO_RoomAvailability" a ON a."Id" = r."RoomAvailabilityID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(a."Date" AS date) = CAST(@Date AS date));

    SELECT e."Id" AS "ID", e."CalendarID", e."RoomID", e."ExamCapacity", m."Code", m."Name", m."Notes", m."SiteNo" AS "Site", m."Seats" AS "Capacity", m."Order", e."CreatedBy", e."CreatedOn", e."EditedBy", e."EditedOn", e."RecycledBy", e."RecycledOn" FROM "DO_RoomExtension" e JOIN "Archive_Rooms" m ON m."ID" = e."RoomID" WHERE e."CalendarID" = @CalendarID AND e."RecycledOn" IS NULL;
END
