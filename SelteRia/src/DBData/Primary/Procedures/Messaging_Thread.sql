-- The messages of one thread, its participants given in Recipients as Messaging_Summary lists them (the sender and the
-- user recipients, a sorted comma-separated list of IDs), newest first, a page (counted from 0) of PageSize at a time;
-- none unless the user is one of the participants. No read state is stored, so Read is NULL.
CREATE PROCEDURE [dbo].[Messaging_Thread]
    @UserID INT,
    @Recipients NVARCHAR(MAX),
    @Page INT,
    @PageSize INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT m.[Id], m.[Content], k.[Recipients], m.[CreateOn], m.[Sender], CAST(NULL AS BIT) AS [Read]
    FROM [dbo].[Messaging_Message] m
    CROSS APPLY (SELECT STRING_AGG(CAST(t.[ID] AS NVARCHAR(MAX)), N',') WITHIN GROUP (ORDER BY t.[ID]) AS [Recipients]
        FROM (SELECT m.[Sender] AS [ID] UNION SELECT r.[RecipientID] FROM [dbo].[Messaging_Recipient] r WHERE r.[MessageId] = m.[Id] AND r.[Type] = 0) t) k
    WHERE k.[Recipients] = @Recipients AND N',' + @Recipients + N',' LIKE N'%,' + CAST(@UserID AS NVARCHAR(12)) + N',%'
    ORDER BY m.[CreateOn] DESC
    OFFSET @Page * @PageSize ROWS FETCH NEXT @PageSize ROWS ONLY;
END
