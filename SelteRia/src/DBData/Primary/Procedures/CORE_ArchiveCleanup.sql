-- Removes, a batch at a time, the school's archived timetables whose archive group is recycled (their archived parts
-- go with them) and lesson digests left without an archived timetable; returns how many rows it removed, so the
-- caller repeats it until none are left.
CREATE PROCEDURE [dbo].[CORE_ArchiveCleanup]
    @SchoolID INT,
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Removed INT;
    DELETE TOP (1) t FROM [dbo].[Archive_TD] t
    JOIN [dbo].[ArchiveGroups] g ON g.[ID] = t.[ArchiveGroupID]
    WHERE t.[SchoolID] = @SchoolID AND g.[RecycledOn] IS NOT NULL;
    SET @Removed = @@ROWCOUNT;
    DELETE TOP (10000) d FROM [dbo].[Archive_LessonDigest] d
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Archive_TD] t WHERE t.[ID] = d.[Archive_TDID]);
    RETURN @Removed + @@ROWCOUNT;
END
