SET QUOTED_IDENTIFIER ON
GO
-- A student's daily organiser: the calendar's absences, replacements, lesson cancellations and room changes, the student's calendar activities and attendance changes, and the casual relief teachers.
CREATE PROCEDURE [dbo].[SU_DailyOrganiserForStudent]
    @CalendarID int,
    @StudentCode nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT a.* FROM "DO_TeacherAbsences" a WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL;

    SELECT r.* FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL;

    SELECT l.* FROM "DO_LessonCancellations" l WHERE l."CalendarID" = @CalendarID AND l."RecycledOn" IS NULL;

    SELECT a.* FROM "DO_CalendarActivities" a WHERE a."Id" IN (SELECT d."CalendarActivityID" FROM "DO_CalendarActivityDays" d WHERE d."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityStudents" m WHERE m."CalendarActivityDayID" = d."Id" AND m."StudentCode" = @StudentCode AND m."RecycledOn" IS NULL)));

    SELECT d.* FROM "DO_CalendarActivityDays" d WHERE d."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityStudents" m WHERE m."CalendarActivityDayID" = d."Id" AND m."StudentCode" = @StudentCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityTeachers" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityStudents" m WHERE m."CalendarActivityDayID" = d."Id" AND m."StudentCode" = @StudentCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityTimeframes" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityStudents" m WHERE m."CalendarActivityDayID" = d."Id" AND m."StudentCode" = @StudentCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityRooms" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityStudents" m WHERE m."CalendarActivityDayID" = d."Id" AND m."StudentCode" = @StudentCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityTeacherRoomLinks" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityStudents" m WHERE m."CalendarActivityDayID" = d."Id" AND m."StudentCode" = @StudentCode AND m."RecycledOn" IS NULL));

    SELECT x.* FROM "DO_CalendarActivityStudents" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL AND EXISTS (SELECT 1 FROM "DO_CalendarActivityStudents" m WHERE m."CalendarActivityDayID" = d."Id" AND m."StudentCode" = @StudentCode AND m."RecycledOn" IS NULL));

    SELECT r.* FROM "DO_RoomReplacements" r JOIN "DO_RoomAvailability" a ON a."Id" = r."RoomAvailabilityID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL;

    SELECT a.* FROM "DO_RoomAvailability" a WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL;

    SELECT c.* FROM "DO_StudentAttendanceChange" c WHERE c."CalendarID" = @CalendarID AND c."RecycledOn" IS NULL AND c."StudentCode" = @StudentCode;

    SELECT e."Id" AS "ID", e."SchoolID", e."CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", e."Order", e."CreatedOn", e."CreatedBy", e."EditedOn", e."EditedBy", e."RecycledBy", e."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted", e."Notes" FROM "DO_EmergencyTeachers" e JOIN "Teacher" t ON t."TeacherID" = e."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE e."CalendarID" = @CalendarID AND e."RecycledOn" IS NULL ORDER BY e."Order", t."Code";
END
