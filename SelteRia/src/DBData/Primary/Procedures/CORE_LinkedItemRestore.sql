-- Restores, a batch at a time, what was recycled along with its folder (sub-folders and files with no recycled-from
-- record of their own, files not deleted) once that folder is no longer recycled; returns how many it restored, so the
-- caller repeats it until none are left (each pass reaches one level further down).
CREATE PROCEDURE [dbo].[CORE_LinkedItemRestore]
    @SchoolID INT,
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Count INT = 0;
    UPDATE TOP (1000) c SET [RecycledOn] = NULL, [RecycledBy] = NULL
    FROM [dbo].[Folder] c JOIN [dbo].[Folder] p ON p.[ID] = c.[ParentID]
    WHERE c.[SchoolID] = @SchoolID AND c.[RecycledOn] IS NOT NULL AND p.[RecycledOn] IS NULL
        AND NOT EXISTS (SELECT 1 FROM [dbo].[RecycledFolderSourceFolder] r WHERE r.[FolderID] = c.[ID]);
    SET @Count += @@ROWCOUNT;
    UPDATE TOP (1000) f SET [RecycledOn] = NULL, [RecycledBy] = NULL
    FROM [dbo].[TDFX] f JOIN [dbo].[Folder] p ON p.[ID] = f.[FolderID]
    WHERE f.[SchoolID] = @SchoolID AND f.[RecycledOn] IS NOT NULL AND f.[Deleted] = 0 AND p.[RecycledOn] IS NULL
        AND NOT EXISTS (SELECT 1 FROM [dbo].[RecycledTDFXSourceFolder] r WHERE r.[TDFXID] = f.[ID]);
    SET @Count += @@ROWCOUNT;
    UPDATE TOP (1000) f SET [RecycledOn] = NULL, [RecycledBy] = NULL
    FROM [dbo].[SOFX] f JOIN [dbo].[Folder] p ON p.[ID] = f.[FolderID]
    WHERE f.[SchoolID] = @SchoolID AND f.[RecycledOn] IS NOT NULL AND f.[Deleted] = 0 AND p.[RecycledOn] IS NULL
        AND NOT EXISTS (SELECT 1 FROM [dbo].[RecycledSOFXSourceFolder] r WHERE r.[SOFXID] = f.[ID]);
    SET @Count += @@ROWCOUNT;
    UPDATE TOP (1000) f SET [RecycledOn] = NULL, [RecycledBy] = NULL
    FROM [dbo].[DOF] f JOIN [dbo].[Folder] p ON p.[ID] = f.[FolderID]
    WHERE f.[SchoolID] = @SchoolID AND f.[RecycledOn] IS NOT NULL AND f.[Deleted] = 0 AND p.[RecycledOn] IS NULL
        AND NOT EXISTS (SELECT 1 FROM [dbo].[RecycledDOFSourceFolder] r WHERE r.[DOFID] = f.[ID]);
    SET @Count += @@ROWCOUNT;
    RETURN @Count;
END
