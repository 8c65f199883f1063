-- The signed-in session of an authentication token, when a session is required: its user, school, database and
-- whether the user is an administrator or support user; the session's last access is touched.
CREATE OR ALTER PROCEDURE [dbo].[CORE_GetSessionDetails]
    @AuthenticationToken UNIQUEIDENTIFIER,
    @SessionRequired BIT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [dbo].[UserSessions] SET [LastAccess] = GETUTCDATE() WHERE [AuthenticationID] = @AuthenticationToken AND @SessionRequired = 1;
    SELECT CAST(s.[UserID] AS INT) AS [UserID], u.[Username], u.[FirstName], u.[LastName], CAST(s.[SchoolID] AS INT) AS [SchoolID],
        s.[Database], s.[AuthenticationID] AS [AuthenticationToken],
        CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[AdminUsers] a WHERE a.[UserID] = s.[UserID]) THEN 1 ELSE 0 END AS BIT) AS [IsAdmin],
        CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[SupportUsers] a WHERE a.[UserID] = s.[UserID]) THEN 1 ELSE 0 END AS BIT) AS [IsSupport]
    FROM [dbo].[UserSessions] s
    JOIN [dbo].[Users] u ON u.[UserID] = s.[UserID]
    WHERE s.[AuthenticationID] = @AuthenticationToken AND @SessionRequired = 1;
END
