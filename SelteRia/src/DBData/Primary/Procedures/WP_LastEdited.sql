SET QUOTED_IDENTIFIER ON
GO
-- When a preferences file was last edited, and how many of its records there are.
CREATE PROCEDURE [dbo].[WP_LastEdited]
    @FileID int = 0
AS
BEGIN
    SET NOCOUNT ON;

    SELECT MAX(e."EditedOn") AS "EditedOn", COUNT(*) AS "NumberOfRecords" FROM (SELECT x."EditedOn" FROM "WP_File" x WHERE x."ID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Subject" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Line" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Class" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Group" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_GroupSubject" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Stream" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_StreamGroup" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Constraint" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Rule" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_RuleChild" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_RuleParent" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_RuleGroup" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Student" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Receipt" x WHERE x."WP_FileID" = @FileID UNION ALL SELECT x."EditedOn" FROM "WP_Preference" x WHERE x."WP_FileID" = @FileID) e HAVING COUNT(*) > 0;
END
