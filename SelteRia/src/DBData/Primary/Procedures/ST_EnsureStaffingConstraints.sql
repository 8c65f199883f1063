SET QUOTED_IDENTIFIER ON
GO
-- Clears what recycled constraints, classes and subjects leave behind in a staffing file's constraints: constraint-constraint and constraint-class links, and subject/class targets.
CREATE PROCEDURE [dbo].[ST_EnsureStaffingConstraints]
    @FileID int
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM "ST_ConstraintConstraint" WHERE "ST_FileID" = @FileID AND ("ST_ParentConstraintID" IN (SELECT c."ID" FROM "ST_Constraint" c WHERE c."RecycledOn" IS NOT NULL) OR "ST_ChildConstraintID" IN (SELECT c."ID" FROM "ST_Constraint" c WHERE c."RecycledOn" IS NOT NULL));
    DELETE FROM "ST_ConstraintClass" WHERE "ST_FileID" = @FileID AND ("ST_ConstraintID" IN (SELECT c."ID" FROM "ST_Constraint" c WHERE c."RecycledOn" IS NOT NULL) OR "ST_ClassID" IN (SELECT c."ID" FROM "ST_Class" c WHERE c."RecycledOn" IS NOT NULL));
    UPDATE "ST_Constraint" SET "SubjectClassID" = NULL WHERE "ST_FileID" = @FileID AND "Type" IN (2, 6) AND "SubjectClassID" IN (SELECT c."ID" FROM "ST_Class" c WHERE c."RecycledOn" IS NOT NULL);
    UPDATE "ST_Constraint" SET "SubjectClassID" = NULL WHERE "ST_FileID" = @FileID AND "Type" IN (1, 3) AND "SubjectClassID" IN (SELECT c."ID" FROM "ST_Subject" c WHERE c."RecycledOn" IS NOT NULL);
    RETURN 0;
END
