-- Stand-in form of ST_EnsureStaffingSubjectClasses for PostgreSQL (SQL Server's stand-in).
-- Gives each subject of a staffing file one class an instance (code = subject code and instance number). Unless @UpdateNewClassesOnly, generated classes past a subject's instances and classes of recycled subjects are recycled first.
DROP FUNCTION IF EXISTS ST_EnsureStaffingSubjectClasses;
CREATE FUNCTION ST_EnsureStaffingSubjectClasses("fileid" integer, "updatenewclassesonly" boolean DEFAULT false)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    "_n" integer;
BEGIN
    IF "updatenewclassesonly" = false THEN
        UPDATE "ST_Class" SET "RecycledOn" = LOCALTIMESTAMP, "RecycledBy" = "EditedBy" WHERE "ST_FileID" = "fileid" AND "Generated" = true AND "RecycledOn" IS NULL AND "InstanceNo" > (SELECT s."Instances" FROM "ST_Subject" s WHERE s."ID" = "ST_Class"."ST_SubjectID");
        UPDATE "ST_Class" SET "RecycledOn" = LOCALTIMESTAMP, "RecycledBy" = "EditedBy" WHERE "ST_FileID" = "fileid" AND "RecycledOn" IS NULL AND "ST_SubjectID" IN (SELECT s."ID" FROM "ST_Subject" s WHERE s."RecycledOn" IS NOT NULL);
    END IF;
    WITH RECURSIVE n (i) AS (SELECT 1 UNION ALL SELECT n.i + 1 FROM n WHERE n.i < (SELECT COALESCE(MAX(x."Instances"), 0) FROM "ST_Subject" x WHERE x."ST_FileID" = "fileid")) INSERT INTO "ST_Class" ("ST_FileID", "ST_SubjectID", "Subgrid", "InstanceNo", "Code", "Name", "Generated", "GeneratedSubgrid", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") SELECT s."ST_FileID", s."ID", 0, n.i, j."Code" || CAST(n.i AS varchar(10)), j."Name", true, true, s."EditedBy", LOCALTIMESTAMP, s."EditedBy", LOCALTIMESTAMP FROM "ST_Subject" s JOIN "Subject" j ON j."ID" = s."SubjectID" JOIN n ON n.i <= s."Instances" WHERE s."ST_FileID" = "fileid" AND s."RecycledOn" IS NULL AND NOT EXISTS (SELECT 1 FROM "ST_Class" c WHERE c."ST_SubjectID" = s."ID" AND c."InstanceNo" = n.i AND c."RecycledOn" IS NULL);
    RETURN 0;
END
$$;
