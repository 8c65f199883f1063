SET QUOTED_IDENTIFIER ON
GO
-- Turns a staffing file's teacher allocations into constraints: each allocated teacher and class without one gets a "must take class" constraint (type 2, MustClass).
CREATE PROCEDURE [dbo].[ST_EnsureStaffingAllocationConstraints]
    @FileID int,
    @UserID int
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO "ST_Constraint" ("ST_FileID", "ST_TeacherID", "SubjectClassID", "Type", "Name", "Minimum", "Maximum", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") SELECT DISTINCT a."ST_FileID", a."ST_TeacherID", a."ST_ClassID", 2, c."Code", 0, 0, @UserID, GETDATE(), @UserID, GETDATE() FROM "ST_TeacherClass" a JOIN "ST_Class" c ON c."ID" = a."ST_ClassID" WHERE a."ST_FileID" = @FileID AND a."RecycledOn" IS NULL AND c."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "ST_Constraint" k WHERE k."ST_FileID" = a."ST_FileID" AND k."Type" = 2 AND k."ST_TeacherID" = a."ST_TeacherID" AND k."SubjectClassID" = a."ST_ClassID" AND k."RecycledOn" IS NULL);
    RETURN 0;
END
