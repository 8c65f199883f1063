-- The latest messages others sent to the user (as a user recipient), newest first, at most TopRecords of them, with
-- their thread's participants in Recipients as Messaging_Summary lists them; no read state is stored, so each counts as
-- unread and Read is NULL.
CREATE PROCEDURE [dbo].[Messaging_Unread]
    @UserID INT,
    @TopRecords INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP (@TopRecords) m.[Id], m.[Content], k.[Recipients], m.[CreateOn], m.[Sender], CAST(NULL AS BIT) AS [Read],
        CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[Messaging_Recipient] r WHERE r.[MessageId] = m.[Id] AND r.[Type] <> 0) THEN 1 ELSE 0 END AS BIT) AS [Broadcast]
    FROM [dbo].[Messaging_Message] m
    CROSS APPLY (SELECT STRING_AGG(CAST(t.[ID] AS NVARCHAR(MAX)), N',') WITHIN GROUP (ORDER BY t.[ID]) AS [Recipients]
        FROM (SELECT m.[Sender] AS [ID] UNION SELECT r.[RecipientID] FROM [dbo].[Messaging_Recipient] r WHERE r.[MessageId] = m.[Id] AND r.[Type] = 0) t) k
    WHERE m.[Sender] <> @UserID
        AND EXISTS (SELECT 1 FROM [dbo].[Messaging_Recipient] r WHERE r.[MessageId] = m.[Id] AND r.[Type] = 0 AND r.[RecipientID] = @UserID)
    ORDER BY m.[CreateOn] DESC;
END
