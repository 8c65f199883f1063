SET QUOTED_IDENTIFIER ON
GO
-- DO_GetLessonDigest over every day of the timetable cycle that holds @Date.
CREATE PROCEDURE [dbo].[DO_GetLessonDigestCycle]
    @CalendarID int,
    @Date datetime
AS
BEGIN
    SET NOCOUNT ON;

    SELECT cd."CalendarID" AS "CalendarID", CAST(cd."Date" AS datetime) AS "Date", l."TimeframeOrderNo" AS "TimeframeOrderNo", l."GroupRowID" AS "GroupRowID", CAST(NULL AS varchar(50)) AS "FacultyCode", CAST(NULL AS varchar(50)) AS "FacultyGroupCode", CAST(NULL AS int) AS "RollClassID", CAST(NULL AS varchar(50)) AS "RollClassCode", CAST(NULL AS varchar(50)) AS "RollClassName", CAST(NULL AS int) AS "RollClassOrder", CAST(NULL AS int) AS "MRCGID", CAST(NULL AS int) AS "ClassID", l."ClassCode" AS "ClassCode", l."ClassName" AS "ClassName", l."ClassOrder" AS "ClassOrder", CAST(NULL AS int) AS "TeacherID", l."TeacherCode" AS "TeacherCode", CAST(NULL AS int) AS "RoomID", l."RoomCode" AS "RoomCode", l."RoomName" AS "RoomName", CAST(NULL AS int) AS "RoomOrder", CAST(NULL AS int) AS "RoomSite", CAST(NULL AS int) AS "YardDutyID", l."YardDutyCode" AS "YardDutyCode", CAST(NULL AS int) AS "YardDutyAreaID", CAST(NULL AS varchar(50)) AS "YardDutyArea", CAST(NULL AS int) AS "YardDutyOrder", CAST(NULL AS int) AS "Students", CAST(NULL AS int) AS "MeetingID", CAST(NULL AS varchar(50)) AS "MeetingCode", CAST(NULL AS varchar(50)) AS "MeetingArea", CAST(NULL AS int) AS "MeetingOrder", o."CancellationID" AS "CancellationID", o."AbsenceID" AS "AbsenceID", o."AbsencesCounted" AS "AbsencesCounted", l."ClassOrder" AS "Order", o."Load" AS "Load" FROM "DO_CalendarDays" cd JOIN "Archive_LessonDigest" l ON l."Archive_TDID" = cd."Archive_TDID" AND l."DayCode" = cd."DayCode" LEFT JOIN "DO_LessonDigestOverlay" o ON o."CalendarID" = cd."CalendarID" AND CAST(o."Date" AS date) = cd."Date" AND o."TimeframeOrderNo" = l."TimeframeOrderNo" AND o."GroupRowID" = l."GroupRowID" AND o."TeacherCode" = l."TeacherCode" WHERE cd."CalendarID" = @CalendarID AND cd."CycleStart" = (SELECT TOP 1 c2."CycleStart" FROM "DO_CalendarDays" c2 WHERE c2."CalendarID" = @CalendarID AND c2."Date" = CAST(@Date AS date) ) ORDER BY cd."Date", l."TimeframeOrderNo", l."ClassOrder";
END
