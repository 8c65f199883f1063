SET QUOTED_IDENTIFIER ON
GO
-- Drops the calendar's cached teacher rows (DO_TeacherCache), so they are worked out afresh.
CREATE PROCEDURE [dbo].[DO_ReleaseTeacherCache]
    @CalendarID int
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM "DO_TeacherCache" WHERE "CalendarID" = @CalendarID;
    RETURN 0;
END
