-- A text that changes whenever one of the school's timetable files changes: each file not deleted (id, edit time,
-- name), in order; empty when there are none.
CREATE PROCEDURE [dbo].[Digest_Timetable]
    @SchoolID INT,
    @Digest NVARCHAR(MAX) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @Digest = ISNULL(STRING_AGG(CAST(CONCAT([ID], N':', CONVERT(NVARCHAR(23), [EditedOn], 126), N':', [Name]) AS NVARCHAR(MAX)), N';')
        WITHIN GROUP (ORDER BY [ID]), N'')
    FROM [dbo].[TDFX]
    WHERE [SchoolID] = @SchoolID AND [Deleted] = 0;
END
