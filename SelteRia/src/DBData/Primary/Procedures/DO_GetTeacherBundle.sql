SET QUOTED_IDENTIFIER ON
GO
-- Teacher absences, their replacements, lesson and yard duty cancellations and uncounted loads of a calendar (of one date when @Date is given).
CREATE PROCEDURE [dbo].[DO_GetTeacherBundle]
    @CalendarID int,
    @Date datetime = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT a.* FROM "DO_TeacherAbsences" a WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(a."Date" AS date) = CAST(@Date AS date)) ORDER BY a."Date", a."TimeframeOrderNo";

    SELECT r.* FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(a."Date" AS date) = CAST(@Date AS date));

    SELECT l.* FROM "DO_LessonCancellations" l WHERE l."CalendarID" = @CalendarID AND l."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(l."Date" AS date) = CAST(@Date AS date));

    SELECT y.* FROM "DO_YardDutyCancellations" y WHERE y."CalendarID" = @CalendarID AND y."RecycledOn" IS NULL AND (@Date IS NULL OR CAST(y."Date" AS date) = CAST(@Date AS date));

    SELECT u.* FROM "DO_TeacherUncounted" u WHERE u."CalendarID" = @CalendarID AND (@Date IS NULL OR CAST(u."Date" AS date) = CAST(@Date AS date));
END
