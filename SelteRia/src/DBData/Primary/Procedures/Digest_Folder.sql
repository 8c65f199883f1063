-- A text that changes whenever what the folder holds changes: each sub-folder and file in it that is not recycled
-- (type, id, edit time, name), in order; empty for an empty folder.
CREATE PROCEDURE [dbo].[Digest_Folder]
    @SchoolID INT,
    @FolderID INT,
    @Digest NVARCHAR(MAX) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @Digest = ISNULL(STRING_AGG(CAST(CONCAT(i.[Type], N':', i.[ID], N':', CONVERT(NVARCHAR(23), i.[EditedOn], 126), N':', i.[Name]) AS NVARCHAR(MAX)), N';')
        WITHIN GROUP (ORDER BY i.[Type], i.[ID]), N'')
    FROM (
        SELECT 3 AS [Type], [ID], [EditedOn], [Name] FROM [dbo].[Folder] WHERE [ParentID] = @FolderID AND [SchoolID] = @SchoolID AND [RecycledOn] IS NULL
        UNION ALL
        SELECT 1, [ID], [EditedOn], [Name] FROM [dbo].[TDFX] WHERE [FolderID] = @FolderID AND [SchoolID] = @SchoolID AND [RecycledOn] IS NULL
        UNION ALL
        SELECT 2, [ID], [EditedOn], [Name] FROM [dbo].[SOFX] WHERE [FolderID] = @FolderID AND [SchoolID] = @SchoolID AND [RecycledOn] IS NULL
        UNION ALL
        SELECT 4, [ID], [EditedOn], [Name] FROM [dbo].[DOF] WHERE [FolderID] = @FolderID AND [SchoolID] = @SchoolID AND [RecycledOn] IS NULL
    ) i;
END
