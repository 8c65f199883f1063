-- Stand-in form of WP_CopyGroup for PostgreSQL (SQL Server's stand-in).
-- Copies a preferences group under a new name in the same file and streams: its subject choices when @CopySubjects, its yes/no questions when @CopyQuestions. Returns the new group's id, -1 when there is no such group.
DROP FUNCTION IF EXISTS WP_CopyGroup;
CREATE FUNCTION WP_CopyGroup("groupid" integer, "name" text, "userid" integer, "copysubjects" boolean DEFAULT true, "copyquestions" boolean DEFAULT true)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    "_n" integer;
    "newid" integer := 0;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM "WP_Group" g WHERE g."ID" = "groupid") THEN
        RETURN -1;
    END IF;
    INSERT INTO "WP_Group" ("AllowGenderBreach", "AllowMinPrfBreach", "AllowPrereqBreach", "AllowPrfncReorder", "Code", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "MinPreferences", "MinReserves", "Name", "Order", "PreferenceTotal", "RecycledBy", "RecycledOn", "ReserveTotal", "Status", "WP_FileID") SELECT s."AllowGenderBreach", s."AllowMinPrfBreach", s."AllowPrereqBreach", s."AllowPrfncReorder", s."Code", "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP, s."MinPreferences", s."MinReserves", "name", (SELECT MAX(g."Order") + 1 FROM "WP_Group" g WHERE g."WP_FileID" = s."WP_FileID"), s."PreferenceTotal", NULL, NULL, s."ReserveTotal", s."Status", s."WP_FileID" FROM "WP_Group" s WHERE s."ID" = "groupid"
    RETURNING "ID" INTO "newid";
    INSERT INTO "WP_GroupSubject" ("CreatedBy", "CreatedOn", "EditedBy", "EditedOn", "Locked", "Mandatory", "Multi", "MultiMode", "Options", "Order", "Prompt", "RecycledBy", "RecycledOn", "Subgrid", "WP_FileID", "WP_GroupID", "WP_SubjectID", "YesNo") SELECT "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP, s."Locked", s."Mandatory", s."Multi", s."MultiMode", s."Options", s."Order", s."Prompt", s."RecycledBy", s."RecycledOn", s."Subgrid", s."WP_FileID", "newid", s."WP_SubjectID", s."YesNo" FROM "WP_GroupSubject" s WHERE s."WP_GroupID" = "groupid" AND s."RecycledOn" IS NULL AND (("copysubjects" = true AND s."YesNo" = false) OR ("copyquestions" = true AND s."YesNo" = true)) ORDER BY s."ID";
    INSERT INTO "WP_StreamGroup" ("WP_FileID", "WP_StreamID", "WP_GroupID", "Order", "CreatedBy", "CreatedOn", "EditedBy", "EditedOn") SELECT s."WP_FileID", s."WP_StreamID", "newid", s."Order", "userid", LOCALTIMESTAMP, "userid", LOCALTIMESTAMP FROM "WP_StreamGroup" s WHERE s."WP_GroupID" = "groupid" AND s."RecycledOn" IS NULL;
    RETURN "newid";
END
$$;
