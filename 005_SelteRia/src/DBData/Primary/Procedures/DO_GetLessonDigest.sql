SET QUOTED_IDENTIFIER ON
GO
-- The published timetable's lessons of the calendar's days (of one date when @Date is given), from the archive's lesson digest (PTD_BuildArchiveCache), with the day's overlay (cancellation, absence, load).
CREATE PROCEDURE [dbo].[DO_GetLessonDigest]
    @CalendarID int,
    @Date datetime = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT cd."CalendarID", CAST(cd."Date" AS datetime), cd."DayCode", l."TimeframeOrderNo", l."GroupRowID", CAST(NULL AS varchar(50)), CAST(NULL AS varchar(50)), CAST(NULL AS int), CAST(NULL AS varchar(50)), CAST(NULL AS varchar(50)), CAST(NULL AS int), CAST(NULL AS int), CAST(NULL AS int), l."ClassCode", l."ClassName", l."ClassOrder", CAST(NULL AS int), l."TeacherCode", CAST(NULL AS int), l."RoomCode", l."RoomName", CAST(NULL AS int), CAST(NULL AS int), CAST(NULL AS int), l."YardDutyCode", CAST(NULL AS int), CAST(NULL AS varchar(50)), CAST(NULL AS int), CAST(NULL AS int), CAST(NULL AS int), CAST(NULL AS varchar(50)), CAST(NULL AS varchar(50)), CAST(NULL AS int), o."CancellationID", o."AbsenceID", o."AbsencesCounted", l."ClassOrder", o."Load" FROM "DO_CalendarDays" cd JOIN "Archive_LessonDigest" l ON l."Archive_TDID" = cd."Archive_TDID" AND l."DayCode" = cd."DayCode" LEFT JOIN "DO_LessonDigestOverlay" o ON o."CalendarID" = cd."CalendarID" AND CAST(o."Date" AS date) = cd."Date" AND o."TimeframeOrderNo" = l."TimeframeOrderNo" AND o."GroupRowID" = l."GroupRowID" AND o."TeacherCode" = l."TeacherCode" WHERE cd."CalendarID" = @CalendarID AND (@Date IS NULL OR cd."Date" = CAST(@Date AS date)) ORDER BY cd."Date", l."TimeframeOrderNo", l."ClassOrder";
END
