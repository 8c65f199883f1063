-- Recycles, a batch at a time, what lies in a recycled folder and is not recycled itself (sub-folders, timetable,
-- student options and daily organiser files), with the folder's recycle time; returns how many it recycled, so the
-- caller repeats it until none are left (each pass reaches one level further down).
CREATE PROCEDURE [dbo].[CORE_LinkedItemRecycle]
    @SchoolID INT,
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Count INT = 0;
    UPDATE TOP (1000) c SET [RecycledOn] = p.[RecycledOn], [RecycledBy] = @UserID
    FROM [dbo].[Folder] c JOIN [dbo].[Folder] p ON p.[ID] = c.[ParentID]
    WHERE c.[SchoolID] = @SchoolID AND p.[RecycledOn] IS NOT NULL AND c.[RecycledOn] IS NULL;
    SET @Count += @@ROWCOUNT;
    UPDATE TOP (1000) f SET [RecycledOn] = p.[RecycledOn], [RecycledBy] = @UserID
    FROM [dbo].[TDFX] f JOIN [dbo].[Folder] p ON p.[ID] = f.[FolderID]
    WHERE f.[SchoolID] = @SchoolID AND p.[RecycledOn] IS NOT NULL AND f.[RecycledOn] IS NULL;
    SET @Count += @@ROWCOUNT;
    UPDATE TOP (1000) f SET [RecycledOn] = p.[RecycledOn], [RecycledBy] = @UserID
    FROM [dbo].[SOFX] f JOIN [dbo].[Folder] p ON p.[ID] = f.[FolderID]
    WHERE f.[SchoolID] = @SchoolID AND p.[RecycledOn] IS NOT NULL AND f.[RecycledOn] IS NULL;
    SET @Count += @@ROWCOUNT;
    UPDATE TOP (1000) f SET [RecycledOn] = p.[RecycledOn], [RecycledBy] = @UserID
    FROM [dbo].[DOF] f JOIN [dbo].[Folder] p ON p.[ID] = f.[FolderID]
    WHERE f.[SchoolID] = @SchoolID AND p.[RecycledOn] IS NOT NULL AND f.[RecycledOn] IS NULL;
    SET @Count += @@ROWCOUNT;
    RETURN @Count;
END
