SET QUOTED_IDENTIFIER ON
GO
-- The calendar's teachers with their person and load details; Uncounted and CycleLimit as set for the calendar up to @Date (DO_TeacherUncounted), ArchiveId the published timetable of @Date.
CREATE PROCEDURE [dbo].[DO_GetTeacherDetails]
    @CalendarID int,
    @Date datetime = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT d."Id", d."SchoolID", d."CalendarID", t."TeacherID", p."ID", COALESCE((SELECT TOP 1 cd."Archive_TDID" FROM "DO_CalendarDays" cd WHERE cd."CalendarID" = @CalendarID AND cd."Date" = CAST(@Date AS date) ), (SELECT TOP 1 x."ID" FROM "Archive_TD" x JOIN "DO_Calendars" c ON c."ArchiveGroupID" = x."ArchiveGroupID" WHERE c."Id" = @CalendarID AND x."StartDate" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY x."StartDate" DESC )), p."Title", p."FirstName", p."LastName", p."OtherNames", p."MiddleName", p."Gender", t."Code", t."Eligible", t."Priority", COALESCE((SELECT TOP 1 u."Uncounted" FROM "DO_TeacherUncounted" u WHERE u."CalendarID" = d."CalendarID" AND u."TeacherID" = t."TeacherID" AND u."Date" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY u."Date" DESC ), t."Uncounted"), COALESCE((SELECT TOP 1 u."CycleLimit" FROM "DO_TeacherUncounted" u WHERE u."CalendarID" = d."CalendarID" AND u."TeacherID" = t."TeacherID" AND u."Date" <= CAST(COALESCE(@Date, GETDATE()) AS date) ORDER BY u."Date" DESC ), t."CycleLimit"), t."OverallLimit", t."ProposedAllotment", t."ProposedLoad", t."DaysUnavailable", t."PeriodsUnavailable", t."ConsecutivePeriods", t."MaxYDLoad", t."ActualLoad", t."FinalLoad", t."PeriodsOff", t."Number", d."Order", 0, NULL AS "PhoneNumber", NULL AS "MobileNumber", NULL AS "OtherNumber", NULL AS "EmailAddress", NULL AS "Phone", NULL AS "Mobile", NULL AS "OtherPhone", NULL AS "Email", t."SpareField1", t."SpareField2", t."SpareField3", d."CreatedOn", d."CreatedBy", d."EditedOn", d."EditedBy", d."RecycledOn", d."RecycledBy", p."OtherNames", t."IsDeleted", p."ID" FROM "DO_TeacherDetails" d JOIN "Teacher" t ON t."TeacherID" = d."TeacherID" JOIN "Person" p ON p."ID" = t."PersonID" WHERE d."CalendarID" = @CalendarID AND d."RecycledOn" IS NULL ORDER BY d."Order", t."Code";
END
