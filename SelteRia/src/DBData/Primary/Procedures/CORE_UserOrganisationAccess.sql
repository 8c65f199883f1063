-- The school's organisation units the user belongs to (through the user's person), and with Multi every unit beneath
-- them too.
CREATE PROCEDURE [dbo].[CORE_UserOrganisationAccess]
    @SchoolID INT,
    @UserID INT,
    @Multi BIT
AS
BEGIN
    SET NOCOUNT ON;
    WITH [Units] AS (
        SELECT o.[ID], o.[SchoolID], o.[ParentID], o.[Name], o.[Type]
        FROM [dbo].[OrganisationUnit] o
        JOIN [dbo].[OrganisationPeople] p ON p.[OrganisationID] = o.[ID]
        JOIN [dbo].[User] u ON u.[PersonID] = p.[PersonID]
        WHERE u.[UserID] = @UserID AND o.[SchoolID] = @SchoolID
        UNION ALL
        SELECT c.[ID], c.[SchoolID], c.[ParentID], c.[Name], c.[Type]
        FROM [dbo].[OrganisationUnit] c
        JOIN [Units] p ON c.[ParentID] = p.[ID]
        WHERE @Multi = 1
    )
    SELECT DISTINCT [ID], [SchoolID], [ParentID], [Name], [Type] FROM [Units];
END
