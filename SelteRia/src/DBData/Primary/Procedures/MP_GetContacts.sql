-- The contacts on the school's dashboard: the names of the people of the contact widgets' entries (enabled widgets,
-- nothing recycled), in name order.
CREATE PROCEDURE [dbo].[MP_GetContacts]
    @SchoolID INT,
    @ReportDate DATETIME,
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT p.[FirstName] + N' ' + p.[LastName] AS [Name]
    FROM [dbo].[Dashboards] d
    JOIN [dbo].[Widgets] w ON w.[DashboardID] = d.[ID]
    JOIN [dbo].[WidgetContact] c ON c.[WidgetID] = w.[ID]
    JOIN [dbo].[Person] p ON p.[ID] = c.[PersonID]
    WHERE d.[SchoolID] = @SchoolID AND w.[Enabled] = 1 AND w.[RecycledOn] IS NULL AND c.[RecycledOn] IS NULL
    ORDER BY [Name];
END
