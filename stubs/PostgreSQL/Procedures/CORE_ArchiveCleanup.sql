-- Stand-in form of CORE_ArchiveCleanup for PostgreSQL (SQL Server's stand-in): the count is the function's value.
DROP FUNCTION IF EXISTS CORE_ArchiveCleanup;
CREATE FUNCTION CORE_ArchiveCleanup(SchoolID integer, UserID integer) RETURNS integer LANGUAGE sql AS $$
    WITH archives AS (
        DELETE FROM "Archive_TD" WHERE "ID" IN (
            SELECT t."ID" FROM "Archive_TD" t JOIN "ArchiveGroups" g ON g."ID" = t."ArchiveGroupID"
            WHERE t."SchoolID" = SchoolID AND g."RecycledOn" IS NOT NULL LIMIT 1)
        RETURNING "ID"),
    digests AS (
        DELETE FROM "Archive_LessonDigest" WHERE "ID" IN (
            SELECT d."ID" FROM "Archive_LessonDigest" d
            WHERE NOT EXISTS (SELECT 1 FROM "Archive_TD" t WHERE t."ID" = d."Archive_TDID") LIMIT 10000)
        RETURNING "ID")
    SELECT ((SELECT count(*) FROM archives) + (SELECT count(*) FROM digests))::integer;
$$;
