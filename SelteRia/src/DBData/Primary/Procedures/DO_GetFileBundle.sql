SET QUOTED_IDENTIFIER ON
GO
-- Everything a daily organiser file holds, one result set a kind, in the order StoredProcedureCollection.DO_GetFileBundle reads them.
CREATE PROCEDURE [dbo].[DO_GetFileBundle]
    @CalendarID int
AS
BEGIN
    SET NOCOUNT ON;

    SELECT x.* FROM "DO_ReminderMessage" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x."ID", x."StartDate", COALESCE(x."Comments", g."Name") AS "Name", x."StartDate" AS "CreatedOn" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" LEFT JOIN "ArchiveGroups" g ON g."ID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID ORDER BY x."StartDate";

    SELECT x.* FROM "DO_DOSettings" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_BulletinMessage" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_CalendarDayEdits" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_CancellationReasons" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_TeacherAbsenceReasons" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_RoomAvailabilityReasons" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_UnsupervisedClasses" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT d."Id" AS "ID", d."SchoolID", d."CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", d."Order", d."CreatedOn", d."CreatedBy", d."EditedOn", d."EditedBy", d."RecycledBy", d."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted" FROM "DO_TeacherDetails" d JOIN "Teacher" t ON t."TeacherID" = d."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE d."CalendarID" = @CalendarID AND d."RecycledOn" IS NULL ORDER BY d."Order", t."Code";

    SELECT e."Id" AS "ID", e."SchoolID", e."CalendarID", t."TeacherID", p."ID" AS "PersonID", t."Code", p."Title", p."FirstName", p."LastName", p."OtherNames" AS "PreferredName", p."MiddleName", p."Gender", t."ProposedLoad", t."ProposedAllotment", t."DaysUnavailable", t."PeriodsUnavailable", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Priority", t."Eligible", t."ConsecutivePeriods", t."Uncounted", t."CycleLimit", t."OverallLimit", e."Order", e."CreatedOn", e."CreatedBy", e."EditedOn", e."EditedBy", e."RecycledBy", e."RecycledOn", t."SpareField1", t."SpareField2", t."SpareField3", t."IsDeleted", e."Notes" FROM "DO_EmergencyTeachers" e JOIN "Teacher" t ON t."TeacherID" = e."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE e."CalendarID" = @CalendarID AND e."RecycledOn" IS NULL ORDER BY e."Order", t."Code";

    SELECT x.* FROM "DO_CalendarActivities" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_CalendarActivityDays" x WHERE x."Id" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);

    SELECT x.* FROM "DO_CalendarActivityTimeframes" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);

    SELECT x.* FROM "DO_CalendarActivityRollClasses" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityID" IN (SELECT a."Id" FROM "DO_CalendarActivities" a WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL);

    SELECT x.* FROM "DO_CalendarActivityRooms" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);

    SELECT x.* FROM "DO_CalendarActivityTeachers" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);

    SELECT x.* FROM "DO_CalendarActivityStudents" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);

    SELECT x.* FROM "DO_CalendarActivityTeacherRoomLinks" x WHERE x."RecycledOn" IS NULL AND x."CalendarActivityDayID" IN (SELECT d."Id" FROM "DO_CalendarActivityDays" d JOIN "DO_CalendarActivities" a ON a."Id" = d."CalendarActivityID" WHERE a."CalendarID" = @CalendarID AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL);

    SELECT x.* FROM "DO_RoomAvailability" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT r.* FROM "DO_RoomReplacements" r JOIN "DO_RoomAvailability" a ON a."Id" = r."RoomAvailabilityID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_TeacherAbsences" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT r.* FROM "DO_TeacherReplacements" r JOIN "DO_TeacherAbsences" a ON a."Id" = r."TeacherAbsenceID" WHERE a."CalendarID" = @CalendarID AND r."RecycledOn" IS NULL AND a."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_EmergencyTeacherAvailability" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_LessonCancellations" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_YardDutyCancellations" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_StudentAttendanceChange" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_LoadAdjustments" x WHERE x."CalendarID" = @CalendarID AND x."RecycledOn" IS NULL;

    SELECT x.* FROM "DO_TeacherUncounted" x WHERE x."CalendarID" = @CalendarID;
END
