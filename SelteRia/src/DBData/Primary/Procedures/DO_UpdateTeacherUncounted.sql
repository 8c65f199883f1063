SET QUOTED_IDENTIFIER ON
GO
-- Gives every teacher of the calendar without an uncounted load row one from the calendar's start, taken from the teacher (Teacher.Uncounted, CycleLimit). Returns the rows added, -1 when there is no such calendar.
CREATE PROCEDURE [dbo].[DO_UpdateTeacherUncounted]
    @CalendarID int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Inserted int = 0;
    IF NOT EXISTS (SELECT 1 FROM "DO_Calendars" c WHERE c."Id" = @CalendarID)
    BEGIN
        RETURN -1;
    END
    INSERT INTO "DO_TeacherUncounted" ("CalendarID", "Date", "TeacherID", "Uncounted", "CycleLimit", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") SELECT c."Id", c."StartDate", t."TeacherID", t."Uncounted", t."CycleLimit", c."EditedBy", GETDATE(), c."EditedBy", GETDATE() FROM "DO_Calendars" c JOIN "DO_TeacherDetails" d ON d."CalendarID" = c."Id" AND d."RecycledOn" IS NULL JOIN "Teacher" t ON t."TeacherID" = d."TeacherID" WHERE c."Id" = @CalendarID AND NOT EXISTS (SELECT 1 FROM "DO_TeacherUncounted" u WHERE u."CalendarID" = c."Id" AND u."TeacherID" = t."TeacherID");
    SET @Inserted = @@ROWCOUNT;
    DELETE FROM "DO_TeacherCache" WHERE "CalendarID" = @CalendarID;
    RETURN @Inserted;
END
