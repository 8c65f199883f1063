SET QUOTED_IDENTIFIER ON
GO
-- DO_GetLessonDigest over every day of the timetable cycle that holds @Date.
CREATE PROCEDURE [dbo].[DO_GetLessonDigestCycle]
    @CalendarID int,
    @Date datetime
AS
BEGIN
    SET NOCOUNT ON;

    SELECT cd."CalendarID", CAST(cd."Date" AS datetime), l."TimeframeOrderNo", l."GroupRowID", CAST(NULL AS varchar(50)), CAST(NULL AS varchar(50)), CAST(NULL AS int), CAST(NULL AS varchar(50)), CAST(NULL AS varchar(50)), CAST(NULL AS int), CAST(NULL AS int), CAST(NULL AS int), l."ClassCode", l."ClassName", l."ClassOrder", CAST(NULL AS int), l."TeacherCode", CAST(NULL AS int), l."RoomCode", l."RoomName", CAST(NULL AS int), CAST(NULL AS int), CAST(NULL AS int), l."YardDutyCode", CAST(NULL AS int), CAST(NULL AS varchar(50)), CAST(NULL AS int), CAST(NULL AS int), CAST(NULL AS int), CAST(NULL AS varchar(50)), CAST(NULL AS varchar(50)), CAST(NULL AS int), o."CancellationID", o."AbsenceID", o."AbsencesCounted", l."ClassOrder", o."Load" FROM "DO_CalendarDays" cd JOIN "Archive_LessonDigest" l ON l."Archive_TDID" = cd."Archive_TDID" AND l."DayCode" = cd."DayCode" LEFT JOIN "DO_LessonDigestOverlay" o ON o."CalendarID" = cd."CalendarID" AND CAST(o."Date" AS date) = cd."Date" AND o."TimeframeOrderNo" = l."TimeframeOrderNo" AND o."GroupRowID" = l."GroupRowID" AND o."TeacherCode" = l."TeacherCode" WHERE cd."CalendarID" = @CalendarID AND cd."CycleStart" = (SELECT TOP 1 c2."CycleStart" FROM "DO_CalendarDays" c2 WHERE c2."CalendarID" = @CalendarID AND c2."Date" = CAST(@Date AS date) ) ORDER BY cd."Date", l."TimeframeOrderNo", l."ClassOrder";
END
