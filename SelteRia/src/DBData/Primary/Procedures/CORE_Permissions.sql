-- A user's permissions: those of the user's session when a session token is given, else those of the user's groups
-- (each mask OR-ed over the groups the user is a member of, as the sign-in builds a session's); with whether the user
-- is an administrator (AdminUser), support (AdminSystemUser) or a student (a student of the user's person).
CREATE PROCEDURE [dbo].[CORE_Permissions]
    @UserID INT,
    @SessionToken UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @IsAdmin INT = CASE WHEN EXISTS (SELECT 1 FROM [dbo].[AdminUser] WHERE [UserID] = @UserID) THEN 1 ELSE 0 END;
    DECLARE @IsSupport INT = CASE WHEN EXISTS (SELECT 1 FROM [dbo].[AdminSystemUser] WHERE [UserID] = @UserID) THEN 1 ELSE 0 END;
    DECLARE @IsStudent BIT = CASE WHEN EXISTS (SELECT 1 FROM [dbo].[User] u JOIN [dbo].[Student] s ON s.[PersonID] = u.[PersonID]
        WHERE u.[UserID] = @UserID AND s.[IsDeleted] = 0) THEN 1 ELSE 0 END;
    IF @SessionToken IS NOT NULL
        SELECT s.[ClientSystemID], s.[UserID], s.[ImpersonatingID], CAST(s.[AuthenticationToken] AS NVARCHAR(36)) AS [AuthenticationToken],
            s.[SessionID], s.[Created], s.[LastAccess], s.[ReadSinglePermissions], s.[ReadMultiPermissions], s.[ReadAdminPermissions],
            s.[WriteSinglePermissions], s.[WriteMultiPermissions], s.[WriteAdminPermissions], s.[SchoolID],
            @IsSupport AS [IsSupport], @IsAdmin AS [IsAdmin], @IsStudent AS [IsStudent]
        FROM [dbo].[UserSessions] s
        WHERE s.[UserID] = @UserID AND s.[AuthenticationToken] = @SessionToken;
    ELSE
        -- The OR of a mask over the groups: the sum of the distinct bit values (bits 0 to 62) set in any of them.
        SELECT @UserID AS [UserID],
            ISNULL(SUM(DISTINCT g.[ReadSinglePermissions] & b.[Bit]), 0) AS [ReadSinglePermissions],
            ISNULL(SUM(DISTINCT g.[ReadMultiPermissions] & b.[Bit]), 0) AS [ReadMultiPermissions],
            ISNULL(SUM(DISTINCT g.[ReadAdminPermissions] & b.[Bit]), 0) AS [ReadAdminPermissions],
            ISNULL(SUM(DISTINCT g.[WriteSinglePermissions] & b.[Bit]), 0) AS [WriteSinglePermissions],
            ISNULL(SUM(DISTINCT g.[WriteMultiPermissions] & b.[Bit]), 0) AS [WriteMultiPermissions],
            ISNULL(SUM(DISTINCT g.[WriteAdminPermissions] & b.[Bit]), 0) AS [WriteAdminPermissions],
            @IsSupport AS [IsSupport], @IsAdmin AS [IsAdmin], @IsStudent AS [IsStudent]
        FROM [dbo].[UserGroupMemberships] m
        JOIN [dbo].[UserGroups] g ON g.[ID] = m.[GroupID]
        CROSS JOIN (SELECT POWER(CAST(2 AS BIGINT), h.[N] * 8 + l.[N]) AS [Bit]
            FROM (VALUES (0), (1), (2), (3), (4), (5), (6), (7)) h([N])
            CROSS JOIN (VALUES (0), (1), (2), (3), (4), (5), (6), (7)) l([N])
            WHERE h.[N] * 8 + l.[N] < 63) b
        WHERE m.[UserID] = @UserID;
END
