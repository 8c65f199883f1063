-- The course changes recorded for a preference file between two times, of one student when a code is given, in the
-- order they were made; ChangeBy is the name of the person of the user who made the change.
CREATE PROCEDURE [dbo].[CM_GetFileChanges]
    @FileID INT,
    @StudentCode NVARCHAR(50) = NULL,
    @From DATETIME,
    @To DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT c.[Id], c.[BatchID], c.[SchoolID], c.[StudentCode], c.[SubjectCode], c.[ClassCode], c.[Order], c.[ChangeType], c.[ChangeDate],
        p.[FirstName] + N' ' + p.[LastName] AS [ChangeBy]
    FROM [dbo].[CM_CourseChange] c
    LEFT JOIN [dbo].[User] u ON u.[UserID] = c.[ChangeBy]
    LEFT JOIN [dbo].[Person] p ON p.[ID] = u.[PersonID]
    WHERE c.[WP_FileID] = @FileID AND (@StudentCode IS NULL OR c.[StudentCode] = @StudentCode)
        AND c.[ChangeDate] BETWEEN @From AND @To
    ORDER BY c.[ChangeDate], c.[BatchID], c.[Order];
END
