SET QUOTED_IDENTIFIER ON
GO
-- Builds the lesson digest (Archive_LessonDigest) of a published timetable: one row a timetabled lesson (TimeframeType 0) and a yard duty (1) on its day and timeframe. Kept as it is when built already unless @Force. Returns the rows built, -1 when there is no such archive.
CREATE PROCEDURE [dbo].[PTD_BuildArchiveCache]
    @ArchiveTDID int,
    @Force bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Rows int = 0;
    IF NOT EXISTS (SELECT 1 FROM "Archive_TD" x WHERE x."ID" = @ArchiveTDID)
    BEGIN
        RETURN -1;
    END
    IF @Force = 0 AND EXISTS (SELECT 1 FROM "Archive_LessonDigest" l WHERE l."Archive_TDID" = @ArchiveTDID)
    BEGIN
        RETURN 0;
    END
    DELETE FROM "Archive_LessonDigest" WHERE "Archive_TDID" = @ArchiveTDID;
    INSERT INTO "Archive_LessonDigest" ("ID", "Archive_TDID", "DayCode", "TimeframeOrderNo", "TimeframeType", "GroupRowID", "ClassOrder", "ClassCode", "ClassName", "TeacherCode", "TeacherName", "RoomCode", "RoomName", "YardDutyCode", "YardDutySessionID", "TimetableYear") SELECT NEWID(), tt."Archive_TDID", d."Code", COALESCE(tf."Order", pe."Order"), 0, tt."GroupRowID", c."Order", c."Code", c."Name", t."Code", p."FirstName" + ' ' + p."LastName", r."Code", r."Name", NULL, NULL, NULL FROM "Archive_Timetables" tt JOIN "Archive_Periods" pe ON pe."ID" = tt."PeriodID" JOIN "Archive_Days" d ON d."ID" = pe."DayID" LEFT JOIN "Archive_Timeframes" tf ON tf."PeriodId" = pe."ID" LEFT JOIN "Archive_Classes" c ON c."ID" = tt."ClassID" LEFT JOIN "Archive_Teachers" at ON at."ID" = tt."TeacherID" LEFT JOIN "Teacher" t ON t."TeacherID" = at."TeacherID" LEFT JOIN "Person" p ON p."ID" = t."PersonID" LEFT JOIN "Archive_Rooms" r ON r."ID" = tt."RoomID" WHERE tt."Archive_TDID" = @ArchiveTDID;
    SET @Rows = @@ROWCOUNT;
    INSERT INTO "Archive_LessonDigest" ("ID", "Archive_TDID", "DayCode", "TimeframeOrderNo", "TimeframeType", "GroupRowID", "ClassOrder", "ClassCode", "ClassName", "TeacherCode", "TeacherName", "RoomCode", "RoomName", "YardDutyCode", "YardDutySessionID", "TimetableYear") SELECT NEWID(), y."Archive_TDID", d."Code", tf."Order", 1, NULL, y."Order", NULL, NULL, t."Code", p."FirstName" + ' ' + p."LastName", NULL, a."Name", a."Code", CAST(s."ID" AS varchar(20)), NULL FROM "Archive_YardDuties" y JOIN "Archive_YardDutySessions" s ON s."ID" = y."YardDutySessionID" JOIN "Archive_Timeframes" tf ON tf."YardDutySessionId" = s."ID" JOIN "Archive_Days" d ON d."ID" = tf."DayID" LEFT JOIN "Archive_YardDutyAreas" a ON a."ID" = y."YardDutyAreaID" LEFT JOIN "Archive_Teachers" at ON at."ID" = y."TeacherID" LEFT JOIN "Teacher" t ON t."TeacherID" = at."TeacherID" LEFT JOIN "Person" p ON p."ID" = t."PersonID" WHERE y."Archive_TDID" = @ArchiveTDID;
    SET @Rows = @Rows + @@ROWCOUNT;
    RETURN @Rows;
END
