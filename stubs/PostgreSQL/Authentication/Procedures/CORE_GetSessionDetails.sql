-- Stand-in form of CORE_GetSessionDetails for PostgreSQL (SQL Server's stand-in), on the authentication database.
DROP FUNCTION IF EXISTS CORE_GetSessionDetails;
CREATE FUNCTION CORE_GetSessionDetails(AuthenticationToken uuid, SessionRequired boolean)
RETURNS TABLE ("UserID" integer, "Username" text, "FirstName" text, "LastName" text, "SchoolID" integer,
    "Database" text, "AuthenticationToken" uuid, "IsAdmin" boolean, "IsSupport" boolean) LANGUAGE sql AS $$
    UPDATE "UserSessions" SET "LastAccess" = now() AT TIME ZONE 'utc' WHERE "AuthenticationID" = AuthenticationToken AND SessionRequired;
    SELECT s."UserID"::integer, u."Username", u."FirstName", u."LastName", s."SchoolID"::integer, s."Database", s."AuthenticationID",
        EXISTS (SELECT 1 FROM "AdminUsers" a WHERE a."UserID" = s."UserID"),
        EXISTS (SELECT 1 FROM "SupportUsers" a WHERE a."UserID" = s."UserID")
    FROM "UserSessions" s
    JOIN "Users" u ON u."UserID" = s."UserID"
    WHERE s."AuthenticationID" = AuthenticationToken AND SessionRequired;
$$;
