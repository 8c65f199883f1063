-- Stand-in form of CORE_LinkedItemRestore for PostgreSQL (SQL Server's stand-in): the count is the function's value.
DROP FUNCTION IF EXISTS CORE_LinkedItemRestore;
CREATE FUNCTION CORE_LinkedItemRestore(SchoolID integer, UserID integer) RETURNS integer LANGUAGE sql AS $$
    WITH folders AS (
        UPDATE "Folder" SET "RecycledOn" = NULL, "RecycledBy" = NULL WHERE "ID" IN (
            SELECT c."ID" FROM "Folder" c JOIN "Folder" p ON p."ID" = c."ParentID"
            WHERE c."SchoolID" = SchoolID AND c."RecycledOn" IS NOT NULL AND p."RecycledOn" IS NULL
                AND NOT EXISTS (SELECT 1 FROM "RecycledFolderSourceFolder" r WHERE r."FolderID" = c."ID") LIMIT 1000)
        RETURNING 1),
    timetables AS (
        UPDATE "TDFX" SET "RecycledOn" = NULL, "RecycledBy" = NULL WHERE "ID" IN (
            SELECT f."ID" FROM "TDFX" f JOIN "Folder" p ON p."ID" = f."FolderID"
            WHERE f."SchoolID" = SchoolID AND f."RecycledOn" IS NOT NULL AND NOT f."Deleted" AND p."RecycledOn" IS NULL
                AND NOT EXISTS (SELECT 1 FROM "RecycledTDFXSourceFolder" r WHERE r."TDFXID" = f."ID") LIMIT 1000)
        RETURNING 1),
    options AS (
        UPDATE "SOFX" SET "RecycledOn" = NULL, "RecycledBy" = NULL WHERE "ID" IN (
            SELECT f."ID" FROM "SOFX" f JOIN "Folder" p ON p."ID" = f."FolderID"
            WHERE f."SchoolID" = SchoolID AND f."RecycledOn" IS NOT NULL AND NOT f."Deleted" AND p."RecycledOn" IS NULL
                AND NOT EXISTS (SELECT 1 FROM "RecycledSOFXSourceFolder" r WHERE r."SOFXID" = f."ID") LIMIT 1000)
        RETURNING 1),
    organisers AS (
        UPDATE "DOF" SET "RecycledOn" = NULL, "RecycledBy" = NULL WHERE "ID" IN (
            SELECT f."ID" FROM "DOF" f JOIN "Folder" p ON p."ID" = f."FolderID"
            WHERE f."SchoolID" = SchoolID AND f."RecycledOn" IS NOT NULL AND NOT f."Deleted" AND p."RecycledOn" IS NULL
                AND NOT EXISTS (SELECT 1 FROM "RecycledDOFSourceFolder" r WHERE r."DOFID" = f."ID") LIMIT 1000)
        RETURNING 1)
    SELECT ((SELECT count(*) FROM folders) + (SELECT count(*) FROM timetables) + (SELECT count(*) FROM options) + (SELECT count(*) FROM organisers))::integer;
$$;
