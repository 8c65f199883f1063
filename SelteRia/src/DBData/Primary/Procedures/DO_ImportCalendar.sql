SET QUOTED_IDENTIFIER ON
GO
-- Brings the chosen set-up parts of one calendar into another: each row the target lacks (by teacher, code or class) is copied. Returns 0, -1 when either calendar is missing.
CREATE PROCEDURE [dbo].[DO_ImportCalendar]
    @SourceCalendarID int,
    @TargetCalendarID int,
    @UserID int,
    @IsImportingEmergencyTeacher bit,
    @IsImportingCalendarSettings bit,
    @IsImportingLessonCanReason bit,
    @IsImportingRoomAvailbilityReason bit,
    @IsImportingTeacherAbsenceReson bit,
    @IsImportingTeacherDetails bit,
    @IsImportingUnSupervisedClass bit
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM "DO_Calendars" c WHERE c."Id" = @SourceCalendarID) OR NOT EXISTS (SELECT 1 FROM "DO_Calendars" c WHERE c."Id" = @TargetCalendarID)
    BEGIN
        RETURN -1;
    END
    IF @IsImportingEmergencyTeacher = 1
    BEGIN
        INSERT INTO "DO_EmergencyTeachers" ("CalendarID", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "EmergencyTeacherKey", "Notes", "Order", "RecycledBy", "RecycledOn", "SchoolID", "SpareField1", "SpareField2", "SpareField3", "TeacherID") SELECT @TargetCalendarID, @UserID, GETDATE(), @UserID, GETDATE(), s."EmergencyTeacherKey", s."Notes", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = @TargetCalendarID), s."SpareField1", s."SpareField2", s."SpareField3", s."TeacherID" FROM "DO_EmergencyTeachers" s WHERE s."CalendarID" = @SourceCalendarID AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_EmergencyTeachers" t WHERE t."CalendarID" = @TargetCalendarID AND t."RecycledOn" IS NULL AND t."TeacherID" = s."TeacherID") ORDER BY s."Id";
    END
    IF @IsImportingCalendarSettings = 1
    BEGIN
        INSERT INTO "DO_DOSettings" ("CalendarID", "CreatedBy", "CreatedOn", "DateFormat", "EditedBy", "EditedOn", "EmergencyTeacherSpareField1", "EmergencyTeacherSpareField2", "EmergencyTeacherSpareField3", "EmergencyTeacherTitle", "RecycledBy", "RecycledOn", "SchoolID") SELECT @TargetCalendarID, @UserID, GETDATE(), s."DateFormat", @UserID, GETDATE(), s."EmergencyTeacherSpareField1", s."EmergencyTeacherSpareField2", s."EmergencyTeacherSpareField3", s."EmergencyTeacherTitle", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = @TargetCalendarID) FROM "DO_DOSettings" s WHERE s."CalendarID" = @SourceCalendarID AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_DOSettings" t WHERE t."CalendarID" = @TargetCalendarID AND t."RecycledOn" IS NULL AND t."SchoolID" = s."SchoolID") ORDER BY s."Id";
    END
    IF @IsImportingLessonCanReason = 1
    BEGIN
        INSERT INTO "DO_CancellationReasons" ("CalendarID", "Code", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Name", "Order", "RecycledBy", "RecycledOn", "SchoolID") SELECT @TargetCalendarID, s."Code", @UserID, GETDATE(), @UserID, GETDATE(), s."Name", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = @TargetCalendarID) FROM "DO_CancellationReasons" s WHERE s."CalendarID" = @SourceCalendarID AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_CancellationReasons" t WHERE t."CalendarID" = @TargetCalendarID AND t."RecycledOn" IS NULL AND t."Code" = s."Code") ORDER BY s."Id";
    END
    IF @IsImportingRoomAvailbilityReason = 1
    BEGIN
        INSERT INTO "DO_RoomAvailabilityReasons" ("CalendarID", "Code", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Name", "Order", "RecycledBy", "RecycledOn", "SchoolID") SELECT @TargetCalendarID, s."Code", @UserID, GETDATE(), @UserID, GETDATE(), s."Name", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = @TargetCalendarID) FROM "DO_RoomAvailabilityReasons" s WHERE s."CalendarID" = @SourceCalendarID AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_RoomAvailabilityReasons" t WHERE t."CalendarID" = @TargetCalendarID AND t."RecycledOn" IS NULL AND t."Code" = s."Code") ORDER BY s."Id";
    END
    IF @IsImportingTeacherAbsenceReson = 1
    BEGIN
        INSERT INTO "DO_TeacherAbsenceReasons" ("CalendarID", "Code", "Counted", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Name", "Order", "RecycledBy", "RecycledOn", "SchoolID") SELECT @TargetCalendarID, s."Code", s."Counted", @UserID, GETDATE(), @UserID, GETDATE(), s."Name", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = @TargetCalendarID) FROM "DO_TeacherAbsenceReasons" s WHERE s."CalendarID" = @SourceCalendarID AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_TeacherAbsenceReasons" t WHERE t."CalendarID" = @TargetCalendarID AND t."RecycledOn" IS NULL AND t."Code" = s."Code") ORDER BY s."Id";
    END
    IF @IsImportingTeacherDetails = 1
    BEGIN
        INSERT INTO "DO_TeacherDetails" ("CalendarID", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "IsDeleted", "Order", "RecycledBy", "RecycledOn", "SchoolID", "TeacherID") SELECT @TargetCalendarID, @UserID, GETDATE(), @UserID, GETDATE(), s."IsDeleted", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = @TargetCalendarID), s."TeacherID" FROM "DO_TeacherDetails" s WHERE s."CalendarID" = @SourceCalendarID AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_TeacherDetails" t WHERE t."CalendarID" = @TargetCalendarID AND t."RecycledOn" IS NULL AND t."TeacherID" = s."TeacherID") ORDER BY s."Id";
    END
    IF @IsImportingUnSupervisedClass = 1
    BEGIN
        INSERT INTO "DO_UnsupervisedClasses" ("CalendarID", "ClassCode", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Order", "RecycledBy", "RecycledOn", "RollClassCode") SELECT @TargetCalendarID, s."ClassCode", @UserID, GETDATE(), @UserID, GETDATE(), s."Order", NULL, NULL, s."RollClassCode" FROM "DO_UnsupervisedClasses" s WHERE s."CalendarID" = @SourceCalendarID AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_UnsupervisedClasses" t WHERE t."CalendarID" = @TargetCalendarID AND t."RecycledOn" IS NULL AND t."ClassCode" = s."ClassCode" AND t."RollClassCode" = s."RollClassCode") ORDER BY s."Id";
    END
    RETURN 0;
END
