SET QUOTED_IDENTIFIER ON
GO
-- Uncounted replacement load of each replacing teacher in each timetable cycle of the calendar.
CREATE PROCEDURE [dbo].[DO_GetFileUncounted]
    @CalendarID int
AS
BEGIN
    SET NOCOUNT ON;

    SELECT r."ReplacementTeacherCode" AS "ReplacementTeacherCode", CAST(cd."CycleStart" AS datetime) AS "CycleStart", CAST(cd."CycleEnd" AS datetime) AS "CycleEnd", SUM(r."Uncount") AS "Uncount" FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" JOIN "DO_CalendarDays" cd ON cd."CalendarID" = a."CalendarID" AND cd."Date" = a."Date" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL GROUP BY r."ReplacementTeacherCode", cd."CycleStart", cd."CycleEnd" ORDER BY r."ReplacementTeacherCode", cd."CycleStart";
END
