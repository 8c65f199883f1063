-- Stand-in form of DO_ImportCalendar for PostgreSQL (SQL Server's stand-in).
-- Brings the chosen set-up parts of one calendar into another: each row the target lacks (by teacher, code or class) is copied. Returns 0, -1 when either calendar is missing.
DROP FUNCTION IF EXISTS DO_ImportCalendar;
CREATE FUNCTION DO_ImportCalendar("sourcecalendarid" integer, "targetcalendarid" integer, "userid" integer, "isimportingemergencyteacher" boolean, "isimportingcalendarsettings" boolean, "isimportinglessoncanreason" boolean, "isimportingroomavailbilityreason" boolean, "isimportingteacherabsencereson" boolean, "isimportingteacherdetails" boolean, "isimportingunsupervisedclass" boolean)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    "_n" integer;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM "DO_Calendars" c WHERE c."Id" = "sourcecalendarid") OR NOT EXISTS (SELECT 1 FROM "DO_Calendars" c WHERE c."Id" = "targetcalendarid") THEN
        RETURN -1;
    END IF;
    IF "isimportingemergencyteacher" = true THEN
        INSERT INTO "DO_EmergencyTeachers" ("CalendarID", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "EmergencyTeacherKey", "Notes", "Order", "RecycledBy", "RecycledOn", "SchoolID", "SpareField1", "SpareField2", "SpareField3", "TeacherID") SELECT "targetcalendarid", "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP, s."EmergencyTeacherKey", s."Notes", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = "targetcalendarid"), s."SpareField1", s."SpareField2", s."SpareField3", s."TeacherID" FROM "DO_EmergencyTeachers" s WHERE s."CalendarID" = "sourcecalendarid" AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_EmergencyTeachers" t WHERE t."CalendarID" = "targetcalendarid" AND t."RecycledOn" IS NULL AND t."TeacherID" = s."TeacherID") ORDER BY s."Id";
    END IF;
    IF "isimportingcalendarsettings" = true THEN
        INSERT INTO "DO_DOSettings" ("CalendarID", "CreatedBy", "CreatedOn", "DateFormat", "EditedBy", "EditedOn", "EmergencyTeacherSpareField1", "EmergencyTeacherSpareField2", "EmergencyTeacherSpareField3", "EmergencyTeacherTitle", "RecycledBy", "RecycledOn", "SchoolID") SELECT "targetcalendarid", "userid", LOCALTIMESTAMP, s."DateFormat", "userid", LOCALTIMESTAMP, s."EmergencyTeacherSpareField1", s."EmergencyTeacherSpareField2", s."EmergencyTeacherSpareField3", s."EmergencyTeacherTitle", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = "targetcalendarid") FROM "DO_DOSettings" s WHERE s."CalendarID" = "sourcecalendarid" AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_DOSettings" t WHERE t."CalendarID" = "targetcalendarid" AND t."RecycledOn" IS NULL AND t."SchoolID" = s."SchoolID") ORDER BY s."Id";
    END IF;
    IF "isimportinglessoncanreason" = true THEN
        INSERT INTO "DO_CancellationReasons" ("CalendarID", "Code", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Name", "Order", "RecycledBy", "RecycledOn", "SchoolID") SELECT "targetcalendarid", s."Code", "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP, s."Name", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = "targetcalendarid") FROM "DO_CancellationReasons" s WHERE s."CalendarID" = "sourcecalendarid" AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_CancellationReasons" t WHERE t."CalendarID" = "targetcalendarid" AND t."RecycledOn" IS NULL AND t."Code" = s."Code") ORDER BY s."Id";
    END IF;
    IF "isimportingroomavailbilityreason" = true THEN
        INSERT INTO "DO_RoomAvailabilityReasons" ("CalendarID", "Code", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Name", "Order", "RecycledBy", "RecycledOn", "SchoolID") SELECT "targetcalendarid", s."Code", "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP, s."Name", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = "targetcalendarid") FROM "DO_RoomAvailabilityReasons" s WHERE s."CalendarID" = "sourcecalendarid" AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_RoomAvailabilityReasons" t WHERE t."CalendarID" = "targetcalendarid" AND t."RecycledOn" IS NULL AND t."Code" = s."Code") ORDER BY s."Id";
    END IF;
    IF "isimportingteacherabsencereson" = true THEN
        INSERT INTO "DO_TeacherAbsenceReasons" ("CalendarID", "Code", "Counted", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Name", "Order", "RecycledBy", "RecycledOn", "SchoolID") SELECT "targetcalendarid", s."Code", s."Counted", "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP, s."Name", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = "targetcalendarid") FROM "DO_TeacherAbsenceReasons" s WHERE s."CalendarID" = "sourcecalendarid" AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_TeacherAbsenceReasons" t WHERE t."CalendarID" = "targetcalendarid" AND t."RecycledOn" IS NULL AND t."Code" = s."Code") ORDER BY s."Id";
    END IF;
    IF "isimportingteacherdetails" = true THEN
        INSERT INTO "DO_TeacherDetails" ("CalendarID", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "IsDeleted", "Order", "RecycledBy", "RecycledOn", "SchoolID", "TeacherID") SELECT "targetcalendarid", "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP, s."IsDeleted", s."Order", NULL, NULL, (SELECT c."SchoolID" FROM "DO_Calendars" c WHERE c."Id" = "targetcalendarid"), s."TeacherID" FROM "DO_TeacherDetails" s WHERE s."CalendarID" = "sourcecalendarid" AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_TeacherDetails" t WHERE t."CalendarID" = "targetcalendarid" AND t."RecycledOn" IS NULL AND t."TeacherID" = s."TeacherID") ORDER BY s."Id";
    END IF;
    IF "isimportingunsupervisedclass" = true THEN
        INSERT INTO "DO_UnsupervisedClasses" ("CalendarID", "ClassCode", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Order", "RecycledBy", "RecycledOn", "RollClassCode") SELECT "targetcalendarid", s."ClassCode", "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP, s."Order", NULL, NULL, s."RollClassCode" FROM "DO_UnsupervisedClasses" s WHERE s."CalendarID" = "sourcecalendarid" AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "DO_UnsupervisedClasses" t WHERE t."CalendarID" = "targetcalendarid" AND t."RecycledOn" IS NULL AND t."ClassCode" = s."ClassCode" AND t."RollClassCode" = s."RollClassCode") ORDER BY s."Id";
    END IF;
    RETURN 0;
END
$$;
