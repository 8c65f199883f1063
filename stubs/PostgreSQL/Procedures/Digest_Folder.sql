-- Stand-in form of Digest_Folder for PostgreSQL (SQL Server's stand-in): the OUTPUT text is the function's value.
DROP FUNCTION IF EXISTS Digest_Folder;
CREATE FUNCTION Digest_Folder(SchoolID integer, FolderID integer) RETURNS text LANGUAGE sql AS $$
    SELECT COALESCE(string_agg(concat(i."Type", ':', i."ID", ':', i."EditedOn", ':', i."Name"), ';' ORDER BY i."Type", i."ID"), '')
    FROM (
        SELECT 3 AS "Type", "ID", "EditedOn", "Name" FROM "Folder" WHERE "ParentID" = FolderID AND "SchoolID" = SchoolID AND "RecycledOn" IS NULL
        UNION ALL
        SELECT 1, "ID", "EditedOn", "Name" FROM "TDFX" WHERE "FolderID" = FolderID AND "SchoolID" = SchoolID AND "RecycledOn" IS NULL
        UNION ALL
        SELECT 2, "ID", "EditedOn", "Name" FROM "SOFX" WHERE "FolderID" = FolderID AND "SchoolID" = SchoolID AND "RecycledOn" IS NULL
        UNION ALL
        SELECT 4, "ID", "EditedOn", "Name" FROM "DOF" WHERE "FolderID" = FolderID AND "SchoolID" = SchoolID AND "RecycledOn" IS NULL
    ) i;
$$;
