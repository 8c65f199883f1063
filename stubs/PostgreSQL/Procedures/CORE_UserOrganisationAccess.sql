-- Stand-in form of CORE_UserOrganisationAccess for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS CORE_UserOrganisationAccess;
CREATE FUNCTION CORE_UserOrganisationAccess(SchoolID integer, UserID integer, Multi boolean)
RETURNS TABLE ("ID" integer, "SchoolID" integer, "ParentID" integer, "Name" text, "Type" integer) LANGUAGE sql AS $$
    WITH RECURSIVE units AS (
        SELECT o."ID", o."SchoolID", o."ParentID", o."Name", o."Type"
        FROM "OrganisationUnit" o
        JOIN "OrganisationPeople" p ON p."OrganisationID" = o."ID"
        JOIN "User" u ON u."PersonID" = p."PersonID"
        WHERE u."UserID" = UserID AND o."SchoolID" = SchoolID
        UNION
        SELECT c."ID", c."SchoolID", c."ParentID", c."Name", c."Type"
        FROM "OrganisationUnit" c
        JOIN units p ON c."ParentID" = p."ID"
        WHERE Multi
    )
    SELECT * FROM units;
$$;
