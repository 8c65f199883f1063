-- Stand-in form of CORE_GetSystemActivity_Publishing for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS CORE_GetSystemActivity_Publishing;
CREATE FUNCTION CORE_GetSystemActivity_Publishing()
RETURNS TABLE ("Type" integer, "ID" integer, "SchoolID" integer, "School" text, "FileName" text, "Status" integer,
    "StatusMessage" text, "PublishStatus" integer, "EditedOn" timestamp) LANGUAGE sql AS $$
    SELECT f."Type", f."ID", f."SchoolID", s."Name", f."FileName", f."Status", f."StatusMessage", f."PublishStatus", f."EditedOn"
    FROM (
        SELECT 1 AS "Type", "ID", "SchoolID", "Name" AS "FileName", "Status", "StatusMessage", "PublishStatus", "EditedOn", "NeedsPublish", "Deleted" FROM "TDFX"
        UNION ALL
        SELECT 2, "ID", "SchoolID", "Name", "Status", "StatusMessage", "PublishStatus", "EditedOn", "NeedsPublish", "Deleted" FROM "SOFX"
        UNION ALL
        SELECT 4, "ID", "SchoolID", "Name", "Status", "StatusMessage", "PublishStatus", "EditedOn", "NeedsPublish", "Deleted" FROM "DOF"
    ) f
    JOIN "School" s ON s."ID" = f."SchoolID"
    WHERE NOT f."Deleted" AND (f."NeedsPublish" OR f."PublishStatus" IS NOT NULL)
    ORDER BY f."EditedOn" DESC;
$$;
