SET QUOTED_IDENTIFIER ON
GO
-- Moves a calendar's daily organiser records from an emergency teacher's old code to the new one.
CREATE PROCEDURE [dbo].[DO_UpdateEmergencyTeacherCode]
    @CalendarID int,
    @OldCode nvarchar(50),
    @NewCode nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE "DO_TeacherReplacements" SET "ReplacementTeacherCode" = @NewCode WHERE "ReplacementTeacherCode" = @OldCode AND "TeacherAbsenceID" IN (SELECT a."Id" FROM "DO_TeacherAbsences" a WHERE a."CalendarID" = @CalendarID);
    UPDATE "DO_TeacherAbsences" SET "TeacherCode" = @NewCode WHERE "CalendarID" = @CalendarID AND "TeacherCode" = @OldCode;
    UPDATE "DO_YardDutyCancellations" SET "TeacherCode" = @NewCode WHERE "CalendarID" = @CalendarID AND "TeacherCode" = @OldCode;
    UPDATE "DO_LoadAdjustments" SET "TeacherCode" = @NewCode WHERE "CalendarID" = @CalendarID AND "TeacherCode" = @OldCode;
    UPDATE "DO_CalendarActivityTeachers" SET "TeacherCode" = @NewCode WHERE "TeacherCode" = @OldCode AND "CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID);
    UPDATE "DO_CalendarActivityTeacherRoomLinks" SET "TeacherCode" = @NewCode WHERE "TeacherCode" = @OldCode AND "CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID);
    UPDATE "DO_LessonDigestOverlay" SET "TeacherCode" = @NewCode WHERE "CalendarID" = @CalendarID AND "TeacherCode" = @OldCode;
    RETURN 0;
END
