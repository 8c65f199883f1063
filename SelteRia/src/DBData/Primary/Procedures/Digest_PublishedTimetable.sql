-- A text that changes whenever the school's published timetables change: each archived timetable (id, start date,
-- source timetable file, archive group), in order; empty when there are none.
CREATE PROCEDURE [dbo].[Digest_PublishedTimetable]
    @SchoolID INT,
    @Digest NVARCHAR(MAX) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @Digest = ISNULL(STRING_AGG(CAST(CONCAT([ID], N':', CONVERT(NVARCHAR(10), [StartDate], 126), N':', [TDFID], N':', [ArchiveGroupID]) AS NVARCHAR(MAX)), N';')
        WITHIN GROUP (ORDER BY [ID]), N'')
    FROM [dbo].[Archive_TD]
    WHERE [SchoolID] = @SchoolID;
END
