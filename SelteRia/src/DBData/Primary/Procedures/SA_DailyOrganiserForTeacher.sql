SET QUOTED_IDENTIFIER ON
GO
-- A teacher's daily organiser: the teacher's absences, the replacements the teacher gives or gets, yard duty cancellations and calendar activities; the calendar's lesson cancellations, room changes, attendance changes and casual relief teachers.
CREATE PROCEDURE [dbo].[SA_DailyOrganiserForTeacher]
    @CalendarID int,
    @TeacherCode nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT a.* FROM "DO_TeacherAbsences" a WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND a."TeacherCode" = @TeacherCode;

    SELECT r.* FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND (r."ReplacementTeacherCode" = @TeacherCode OR a."TeacherCode" = @TeacherCode);

    SELECT l.* FROM "DO_LessonCancellations" l WHERE l."CalendarID" = @CalendarID AND l."RecycledOn" IS NULL;

    SELECT y.* FROM "DO_YardDutyCancellations" y WHERE y."CalendarID" = @CalendarID AND y."RecycledOn" IS NULL AND y."TeacherCode" = @TeacherCode;

    SELECT a.* FROM "DO_CalendarActivities" a WHERE a."Id" IN (SELECT d."CalendarActivityID" FROM "DO_CalendarActivityDays" d WHERE d."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = @TeacherCode AND m."RecycledOn" IS NULL)));

    SELECT d.* FROM "DO_CalendarActivityDays" d WHERE d."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = @TeacherCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityTeachers" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = @TeacherCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityTimeframes" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = @TeacherCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityRooms" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = @TeacherCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityTeacherRoomLinks" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = @TeacherCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityStudents" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" m WHERE m."CalendarActivityDayID" = d."Id" AND m."TeacherCode" = @TeacherCode AND m."RecycledOn" IS NULL));

    SELECT r.* FROM "DO_RoomReplacements" r JOIN "DO_RoomAvailability" a ON a."Id" = r."RoomAvailabilityID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL;

    SELECT a.* FROM "DO_RoomAvailability" a WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL;

    SELECT c.* FROM "DO_StudentAttendanceChange" c WHERE c."CalendarID" = @CalendarID AND c."RecycledOn" IS NULL;

    SELECT e."Id" AS "ID", e."SchoolID", e."CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", e."Order", e."CreatedOn", e."CreatedBy", e."EditedOn", e."EditedBy", e."RecycledBy", e."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted", e."Notes" FROM "DO_EmergencyTeachers" e JOIN "Teacher" t ON t."TeacherID" = e."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE e."CalendarID" = @CalendarID AND e."RecycledOn" IS NULL ORDER BY e."Order", t."Code";
END
