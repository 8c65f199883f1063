SET QUOTED_IDENTIFIER ON
GO
-- Copies a preferences group under a new name in the same file and streams: its subject choices when @CopySubjects, its yes/no questions when @CopyQuestions. Returns the new group's id, -1 when there is no such group.
CREATE PROCEDURE [dbo].[WP_CopyGroup]
    @GroupID int,
    @Name nvarchar(255),
    @UserID int,
    @CopySubjects bit = 1,
    @CopyQuestions bit = 1
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @NewID int = 0;
    IF NOT EXISTS (SELECT 1 FROM "WP_Group" g WHERE g."ID" = @GroupID)
    BEGIN
        RETURN -1;
    END
    INSERT INTO "WP_Group" ("AllowGenderBreach", "AllowMinPrfBreach", "AllowPrereqBreach", "AllowPrfncReorder", "Code", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "MinPreferences", "MinReserves", "Name", "Order", "PreferenceTotal", "RecycledBy", "RecycledOn", "ReserveTotal", "Status", "WP_FileID") SELECT s."AllowGenderBreach", s."AllowMinPrfBreach", s."AllowPrereqBreach", s."AllowPrfncReorder", s."Code", @UserID, GETDATE(), @UserID, GETDATE(), s."MinPreferences", s."MinReserves", @Name, (SELECT MAX(g."Order") + 1 FROM "WP_Group" g WHERE g."WP_FileID" = s."WP_FileID"), s."PreferenceTotal", NULL, NULL, s."ReserveTotal", s."Status", s."WP_FileID" FROM "WP_Group" s WHERE s."ID" = @GroupID;
    SET @NewID = SCOPE_IDENTITY();
    INSERT INTO "WP_GroupSubject" ("CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Locked", "Mandatory", "Multi", "MultiMode", "Options", "Order", "Prompt", "RecycledBy", "RecycledOn", "Subgrid", "WP_FileID", "WP_GroupID", "WP_SubjectID", "YesNo") SELECT @UserID, GETDATE(), @UserID, GETDATE(), s."Locked", s."Mandatory", s."Multi", s."MultiMode", s."Options", s."Order", s."Prompt", s."RecycledBy", s."RecycledOn", s."Subgrid", s."WP_FileID", @NewID, s."WP_SubjectID", s."YesNo" FROM "WP_GroupSubject" s WHERE s."WP_GroupID" = @GroupID AND s."RecycledOn" IS NULL AND ((@CopySubjects = 1 AND s."YesNo" = 0) OR (@CopyQuestions = 1 AND s."YesNo" = 1)) ORDER BY s."ID";
    INSERT INTO "WP_StreamGroup" ("WP_FileID", "WP_StreamID", "WP_GroupID", "Order", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") SELECT s."WP_FileID", s."WP_StreamID", @NewID, s."Order", @UserID, GETDATE(), @UserID, GETDATE() FROM "WP_StreamGroup" s WHERE s."WP_GroupID" = @GroupID AND s."RecycledOn" IS NULL;
    RETURN @NewID;
END
