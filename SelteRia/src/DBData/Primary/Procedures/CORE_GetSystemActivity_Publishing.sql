-- The school files waiting to be published or being published (NeedsPublish, or a publish status set), not deleted,
-- most recently edited first; Type is the SystemFileType of the file (1 timetable, 2 student options, 4 daily organiser).
CREATE PROCEDURE [dbo].[CORE_GetSystemActivity_Publishing]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT f.[Type], f.[ID], f.[SchoolID], s.[Name] AS [School], f.[FileName], f.[Status], f.[StatusMessage], f.[PublishStatus], f.[EditedOn]
    FROM (
        SELECT 1 AS [Type], [ID], [SchoolID], [Name] AS [FileName], [Status], [StatusMessage], [PublishStatus], [EditedOn], [NeedsPublish], [Deleted] FROM [dbo].[TDFX]
        UNION ALL
        SELECT 2, [ID], [SchoolID], [Name], [Status], [StatusMessage], [PublishStatus], [EditedOn], [NeedsPublish], [Deleted] FROM [dbo].[SOFX]
        UNION ALL
        SELECT 4, [ID], [SchoolID], [Name], [Status], [StatusMessage], [PublishStatus], [EditedOn], [NeedsPublish], [Deleted] FROM [dbo].[DOF]
    ) f
    JOIN [dbo].[School] s ON s.[ID] = f.[SchoolID]
    WHERE f.[Deleted] = 0 AND (f.[NeedsPublish] = 1 OR f.[PublishStatus] IS NOT NULL)
    ORDER BY f.[EditedOn] DESC;
END
