SET QUOTED_IDENTIFIER ON
GO
-- Sets a teacher's uncounted load (and cycle limit) in a calendar from @Date on, and drops the calendar's teacher cache.
CREATE PROCEDURE [dbo].[DO_SetTeacherUncounted]
    @CalendarID int,
    @Date datetime,
    @TeacherID int,
    @Uncounted decimal(18, 4),
    @CycleLimit decimal(18, 4),
    @RequestorID int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Updated int;
    UPDATE "DO_TeacherUncounted" SET "Uncounted" = @Uncounted, "CycleLimit" = @CycleLimit, "EditedBy" = @RequestorID, "EditedOn" = GETDATE() WHERE "CalendarID" = @CalendarID AND "TeacherID" = @TeacherID AND "Date" = CAST(@Date AS date);
    SET @Updated = @@ROWCOUNT;
    IF @Updated = 0
    BEGIN
        INSERT INTO "DO_TeacherUncounted" ("CalendarID", "Date", "TeacherID", "Uncounted", "CycleLimit", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") VALUES (@CalendarID, CAST(@Date AS date), @TeacherID, @Uncounted, @CycleLimit, @RequestorID, GETDATE(), @RequestorID, GETDATE());
    END
    DELETE FROM "DO_TeacherCache" WHERE "CalendarID" = @CalendarID;
    RETURN 0;
END
