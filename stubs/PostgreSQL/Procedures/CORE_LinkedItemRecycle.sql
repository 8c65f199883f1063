-- Stand-in form of CORE_LinkedItemRecycle for PostgreSQL (SQL Server's stand-in): the count is the function's value.
DROP FUNCTION IF EXISTS CORE_LinkedItemRecycle;
CREATE FUNCTION CORE_LinkedItemRecycle(SchoolID integer, UserID integer) RETURNS integer LANGUAGE sql AS $$
    WITH folders AS (
        UPDATE "Folder" c SET "RecycledOn" = p."RecycledOn", "RecycledBy" = UserID FROM "Folder" p
        WHERE p."ID" = c."ParentID" AND c."ID" IN (
            SELECT c."ID" FROM "Folder" c JOIN "Folder" p ON p."ID" = c."ParentID"
            WHERE c."SchoolID" = SchoolID AND p."RecycledOn" IS NOT NULL AND c."RecycledOn" IS NULL LIMIT 1000)
        RETURNING 1),
    timetables AS (
        UPDATE "TDFX" f SET "RecycledOn" = p."RecycledOn", "RecycledBy" = UserID FROM "Folder" p
        WHERE p."ID" = f."FolderID" AND f."ID" IN (
            SELECT f."ID" FROM "TDFX" f JOIN "Folder" p ON p."ID" = f."FolderID"
            WHERE f."SchoolID" = SchoolID AND p."RecycledOn" IS NOT NULL AND f."RecycledOn" IS NULL LIMIT 1000)
        RETURNING 1),
    options AS (
        UPDATE "SOFX" f SET "RecycledOn" = p."RecycledOn", "RecycledBy" = UserID FROM "Folder" p
        WHERE p."ID" = f."FolderID" AND f."ID" IN (
            SELECT f."ID" FROM "SOFX" f JOIN "Folder" p ON p."ID" = f."FolderID"
            WHERE f."SchoolID" = SchoolID AND p."RecycledOn" IS NOT NULL AND f."RecycledOn" IS NULL LIMIT 1000)
        RETURNING 1),
    organisers AS (
        UPDATE "DOF" f SET "RecycledOn" = p."RecycledOn", "RecycledBy" = UserID FROM "Folder" p
        WHERE p."ID" = f."FolderID" AND f."ID" IN (
            SELECT f."ID" FROM "DOF" f JOIN "Folder" p ON p."ID" = f."FolderID"
            WHERE f."SchoolID" = SchoolID AND p."RecycledOn" IS NOT NULL AND f."RecycledOn" IS NULL LIMIT 1000)
        RETURNING 1)
    SELECT ((SELECT count(*) FROM folders) + (SELECT count(*) FROM timetables) + (SELECT count(*) FROM options) + (SELECT count(*) FROM organisers))::integer;
$$;
