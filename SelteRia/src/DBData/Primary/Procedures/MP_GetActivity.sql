-- The user's daily organiser activities on the report date, in which the user takes part as a teacher (the teacher of
-- the user's person, by code), in the school's calendars: name, start and end, in start order.
CREATE PROCEDURE [dbo].[MP_GetActivity]
    @SchoolID INT,
    @ReportDate DATETIME,
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.[Name], d.[StartTime] AS [ActivityStart], d.[EndTime] AS [ActivityEnd]
    FROM [dbo].[DO_CalendarActivities] a
    JOIN [dbo].[DO_Calendars] c ON c.[Id] = a.[CalendarID]
    JOIN [dbo].[DO_CalendarActivityDays] d ON d.[CalendarActivityID] = a.[Id]
    WHERE c.[SchoolID] = @SchoolID AND d.[Date] = CAST(@ReportDate AS DATE)
        AND c.[RecycledOn] IS NULL AND a.[RecycledOn] IS NULL AND d.[RecycledOn] IS NULL
        AND EXISTS (SELECT 1 FROM [dbo].[DO_CalendarActivityTeachers] t
            JOIN [dbo].[Teacher] te ON te.[Code] = t.[TeacherCode]
            JOIN [dbo].[User] u ON u.[PersonID] = te.[PersonID]
            WHERE t.[CalendarActivityDayID] = d.[Id] AND t.[RecycledOn] IS NULL AND te.[IsDeleted] = 0 AND u.[UserID] = @UserID)
    ORDER BY d.[StartTime];
END
