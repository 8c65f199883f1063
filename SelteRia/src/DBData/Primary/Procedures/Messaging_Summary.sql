-- The user's conversations, newest first: the latest message of each thread the user takes part in, a thread being
-- the messages of the same participants (the sender and the user recipients, as a sorted comma-separated list of IDs
-- in Recipients); Broadcast when the message also went to recipients other than users. No read state is stored, so
-- Read is NULL.
CREATE PROCEDURE [dbo].[Messaging_Summary]
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [Id], [Content], [Recipients], [CreateOn], [Sender], CAST(NULL AS BIT) AS [Read], [Broadcast]
    FROM (
        SELECT m.[Id], m.[Content], k.[Recipients], m.[CreateOn], m.[Sender],
            CAST(CASE WHEN EXISTS (SELECT 1 FROM [dbo].[Messaging_Recipient] r WHERE r.[MessageId] = m.[Id] AND r.[Type] <> 0) THEN 1 ELSE 0 END AS BIT) AS [Broadcast],
            ROW_NUMBER() OVER (PARTITION BY k.[Recipients] ORDER BY m.[CreateOn] DESC) AS [Latest]
        FROM [dbo].[Messaging_Message] m
        CROSS APPLY (SELECT STRING_AGG(CAST(t.[ID] AS NVARCHAR(MAX)), N',') WITHIN GROUP (ORDER BY t.[ID]) AS [Recipients]
            FROM (SELECT m.[Sender] AS [ID] UNION SELECT r.[RecipientID] FROM [dbo].[Messaging_Recipient] r WHERE r.[MessageId] = m.[Id] AND r.[Type] = 0) t) k
        WHERE m.[Sender] = @UserID
            OR EXISTS (SELECT 1 FROM [dbo].[Messaging_Recipient] r WHERE r.[MessageId] = m.[Id] AND r.[Type] = 0 AND r.[RecipientID] = @UserID)
    ) s
    WHERE [Latest] = 1
    ORDER BY [CreateOn] DESC;
END
