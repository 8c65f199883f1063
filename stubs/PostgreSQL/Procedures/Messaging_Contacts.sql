-- Stand-in form of Messaging_Contacts for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS Messaging_Contacts;
CREATE FUNCTION Messaging_Contacts(SchoolID integer, UserID integer)
RETURNS TABLE ("UserID" integer, "Username" text, "FirstName" text, "LastName" text) LANGUAGE sql AS $$
    SELECT DISTINCT u."UserID", u."Username", p."FirstName", p."LastName"
    FROM "User" u
    JOIN "Person" p ON p."ID" = u."PersonID"
    JOIN "SchoolPeople" s ON s."PersonID" = p."ID"
    WHERE s."SchoolID" = SchoolID AND s."RecycledOn" IS NULL AND u."UserID" <> UserID
        AND NOT u."IsDeleted" AND u."RecycledOn" IS NULL AND p."Status" AND NOT p."IsDeleted" AND p."RecycledOn" IS NULL
    ORDER BY p."LastName", p."FirstName";
$$;
