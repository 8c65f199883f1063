-- Of the recipients (a comma-separated list of user IDs), those that are not among the user's contacts (as
-- Messaging_Contacts gives them): one row each, its ID in Recipients and in Invalid; no rows when all are contacts.
CREATE PROCEDURE [dbo].[Messaging_VerifyContacts]
    @SchoolID INT,
    @UserID INT,
    @RecipientIDs NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT LTRIM(RTRIM(r.[value])) AS [Recipients], LTRIM(RTRIM(r.[value])) AS [Invalid]
    FROM STRING_SPLIT(@RecipientIDs, N',') r
    WHERE LTRIM(RTRIM(r.[value])) <> N''
        AND NOT EXISTS (SELECT 1
            FROM [dbo].[User] u
            JOIN [dbo].[Person] p ON p.[ID] = u.[PersonID]
            JOIN [dbo].[SchoolPeople] s ON s.[PersonID] = p.[ID]
            WHERE u.[UserID] = TRY_CAST(r.[value] AS INT) AND s.[SchoolID] = @SchoolID AND s.[RecycledOn] IS NULL AND u.[UserID] <> @UserID
                AND u.[IsDeleted] = 0 AND u.[RecycledOn] IS NULL AND p.[Status] = 1 AND p.[IsDeleted] = 0 AND p.[RecycledOn] IS NULL);
END
