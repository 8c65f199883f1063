SET QUOTED_IDENTIFIER ON
GO
-- The calendar's emergency (casual relief) teachers with their person and load details; Uncounted and CycleLimit as set for the calendar up to @Date, ArchiveId the published timetable of @Date.
CREATE PROCEDURE [dbo].[DO_GetEmergencyTeacherDetails]
    @CalendarID int,
    @Date datetime = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT e."Id", e."SchoolID", e."CalendarID", t."TeacherID", p."ID", COALESCE((SELECT TOP 1 cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST(@Date AS date) ), (SELECT TOP 1 x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID AND x."StartDate" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY x."StartDate" DESC )), p."Title", p."FirstName", p."LastName", p."OtherNames", p."MiddleName", p."Gender", t."Code", t."Eligible", t."Priority", COALESCE((SELECT TOP 1 u."Uncounted" FROM "DO_TeacherUncounted" u WHERE u."CalendarID" = e."CalendarID" AND u."TeacherID" = t."TeacherID" AND u."Date" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY u."Date" DESC ), t."Uncounted"), COALESCE((SELECT TOP 1 u."CycleLimit" FROM "DO_TeacherUncounted" u WHERE u."CalendarID" = e."CalendarID" AND u."TeacherID" = t."TeacherID" AND u."Date" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY u."Date" DESC ), t."CycleLimit"), t."OverallLimit", t."ProposedAllotment", t."ProposedLoad", t."DaysUnavailable", t."PeriodsUnavailable", t."ConsecutivePeriods", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Number", e."Order", 1, NULL AS "PhoneNumber", NULL AS "MobileNumber", NULL AS "OtherNumber", NULL AS "EmailAddress", NULL AS "Phone", NULL AS "Mobile", NULL AS "OtherPhone", NULL AS "Email", t."SpareField1", t."SpareField2", t."SpareField3", e."CreatedOn", e."CreatedBy", e."EditedOn", e."EditedBy", e."RecycledOn", e."RecycledBy", p."OtherNames", t."IsDeleted", e."Notes", NULL, NULL, NULL, NULL, NULL, NULL FROM "DO_EmergencyTeachers" e JOIN "Teacher" t ON t."TeacherID" = e."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE e."CalendarID" = @CalendarID AND e."RecycledOn" IS NULL ORDER BY e."Order", t."Code";
END
