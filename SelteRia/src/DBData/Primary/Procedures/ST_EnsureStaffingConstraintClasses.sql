SET QUOTED_IDENTIFIER ON
GO
-- Keeps a staffing file's constraint classes sound: a split that is not the constraint's own (or is recycled) is cleared, and repeated class links of a constraint are dropped.
CREATE PROCEDURE [dbo].[ST_EnsureStaffingConstraintClasses]
    @FileID int
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE "ST_ConstraintClass" SET "ST_SplitID" = NULL WHERE "ST_FileID" = @FileID AND "ST_SplitID" IS NOT NULL AND NOT EXISTS (SELECT 1 FROM "ST_ConstraintSplit" p WHERE p."ID" = "ST_ConstraintClass"."ST_SplitID" AND p."ST_ConstraintID" = "ST_ConstraintClass"."ST_ConstraintID" AND p."RecycledOn" IS NULL);
    DELETE FROM "ST_ConstraintClass" WHERE "ST_FileID" = @FileID AND "ID" NOT IN (SELECT MIN(c."ID") FROM "ST_ConstraintClass" c WHERE c."ST_FileID" = @FileID GROUP BY c."ST_ConstraintID", c."ST_ClassID", c."ST_SplitID");
    RETURN 0;
END
