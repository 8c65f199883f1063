SET QUOTED_IDENTIFIER ON
GO
-- Gives each subject of a staffing file one class an instance (code = subject code and instance number). Unless @UpdateNewClassesOnly, generated classes past a subject's instances and classes of recycled subjects are recycled first.
CREATE PROCEDURE [dbo].[ST_EnsureStaffingSubjectClasses]
    @FileID int,
    @UpdateNewClassesOnly bit = 0
AS
BEGIN
    SET NOCOUNT ON;
    IF @UpdateNewClassesOnly = 0
    BEGIN
        UPDATE "ST_Class" SET "RecycledOn" = GETDATE(), "RecycledBy" = "EditedBy" WHERE "ST_FileID" = @FileID AND "Generated" = 1 AND "RecycledOn" IS NULL AND "InstanceNo" > (SELECT s."Instances" FROM "ST_Subject" s WHERE s."ID" = "ST_Class"."ST_SubjectID");
        UPDATE "ST_Class" SET "RecycledOn" = GETDATE(), "RecycledBy" = "EditedBy" WHERE "ST_FileID" = @FileID AND "RecycledOn" IS NULL AND "ST_SubjectID" IN (SELECT s."ID" FROM "ST_Subject" s WHERE s."RecycledOn" IS NOT NULL);
    END
    ;WITH n (i) AS (SELECT 1 UNION ALL SELECT n.i + 1 FROM n WHERE n.i < (SELECT COALESCE(MAX(x."Instances"), 0) FROM "ST_Subject" x WHERE x."ST_FileID" = @FileID)) INSERT INTO "ST_Class" ("ST_FileID", "ST_SubjectID", "Subgrid", "InstanceNo", "Code", "Name", "Generated", "GeneratedSubgrid", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") SELECT s."ST_FileID", s."ID", 0, n.i, j."Code" + CAST(n.i AS varchar(10)), j."Name", 1, 1, s."EditedBy", GETDATE(), s."EditedBy", GETDATE() FROM "ST_Subject" s JOIN "Subject" j ON j."ID" = s."SubjectID" JOIN n ON n.i <= s."Instances" WHERE s."ST_FileID" = @FileID AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "ST_Class" c WHERE c."ST_SubjectID" = s."ID" AND c."InstanceNo" = n.i AND c."RecycledOn" IS NULL);
    RETURN 0;
END
