SET QUOTED_IDENTIFIER ON
GO
-- After an activity import: activity days without a timetable day code take the code of their calendar day, and the calendar's teacher cache is dropped.
CREATE PROCEDURE [dbo].[DailyOrganiser_FinaliseDOActivityImport]
    @CalendarID int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE "DO_CalendarActivityDays" SET "TimetableDayCode" = (SELECT TOP 1 cd."DayCode" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST("DO_CalendarActivityDays"."Date" AS date) ) WHERE ("TimetableDayCode" IS NULL OR "TimetableDayCode" = '') AND "CalendarActivityID" IN (SELECT a."Id" FROM "DO_CalendarActivities" a WHERE a."CalendarID" = @CalendarID) AND EXISTS (SELECT 1 FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST("DO_CalendarActivityDays"."Date" AS date));
    DELETE FROM "DO_TeacherCache" WHERE "CalendarID" = @CalendarID;
    RETURN 0;
END
