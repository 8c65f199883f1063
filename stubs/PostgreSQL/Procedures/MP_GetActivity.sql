-- Stand-in form of MP_GetActivity for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS MP_GetActivity;
CREATE FUNCTION MP_GetActivity(SchoolID integer, ReportDate timestamp, UserID integer)
RETURNS TABLE ("Name" text, "ActivityStart" timestamp, "ActivityEnd" timestamp) LANGUAGE sql AS $$
    SELECT a."Name", d."StartTime", d."EndTime"
    FROM "DO_CalendarActivities" a
    JOIN "DO_Calendars" c ON c."Id" = a."CalendarID"
    JOIN "DO_CalendarActivityDays" d ON d."CalendarActivityID" = a."Id"
    WHERE c."SchoolID" = SchoolID AND d."Date" = ReportDate::date
        AND c."RecycledOn" IS NULL AND a."RecycledOn" IS NULL AND d."RecycledOn" IS NULL
        AND EXISTS (SELECT 1 FROM "DO_CalendarActivityTeachers" t
            JOIN "Teacher" te ON te."Code" = t."TeacherCode"
            JOIN "User" u ON u."PersonID" = te."PersonID"
            WHERE t."CalendarActivityDayID" = d."Id" AND t."RecycledOn" IS NULL AND NOT te."IsDeleted" AND u."UserID" = UserID)
    ORDER BY d."StartTime";
$$;
