-- The users the user may message in the school: every other user of an active person of the school (staff, students
-- and contacts alike), none deleted or recycled, in name order.
CREATE PROCEDURE [dbo].[Messaging_Contacts]
    @SchoolID INT,
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT u.[UserID], u.[Username], p.[FirstName], p.[LastName]
    FROM [dbo].[User] u
    JOIN [dbo].[Person] p ON p.[ID] = u.[PersonID]
    JOIN [dbo].[SchoolPeople] s ON s.[PersonID] = p.[ID]
    WHERE s.[SchoolID] = @SchoolID AND s.[RecycledOn] IS NULL AND u.[UserID] <> @UserID
        AND u.[IsDeleted] = 0 AND u.[RecycledOn] IS NULL AND p.[Status] = 1 AND p.[IsDeleted] = 0 AND p.[RecycledOn] IS NULL
    ORDER BY p.[LastName], p.[FirstName];
END
