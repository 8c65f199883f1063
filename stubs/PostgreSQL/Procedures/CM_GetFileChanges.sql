-- Stand-in form of CM_GetFileChanges for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS CM_GetFileChanges;
CREATE FUNCTION CM_GetFileChanges(FileID integer, StudentCode text, "from" timestamp, "to" timestamp)
RETURNS TABLE ("Id" uuid, "BatchID" uuid, "SchoolID" integer, "StudentCode" text, "SubjectCode" text, "ClassCode" text,
    "Order" smallint, "ChangeType" smallint, "ChangeDate" timestamp, "ChangeBy" text) LANGUAGE sql AS $$
    SELECT c."Id", c."BatchID", c."SchoolID", c."StudentCode", c."SubjectCode", c."ClassCode", c."Order", c."ChangeType", c."ChangeDate",
        p."FirstName" || ' ' || p."LastName"
    FROM "CM_CourseChange" c
    LEFT JOIN "User" u ON u."UserID" = c."ChangeBy"
    LEFT JOIN "Person" p ON p."ID" = u."PersonID"
    WHERE c."WP_FileID" = FileID AND (StudentCode IS NULL OR c."StudentCode" = StudentCode)
        AND c."ChangeDate" BETWEEN "from" AND "to"
    ORDER BY c."ChangeDate", c."BatchID", c."Order";
$$;
