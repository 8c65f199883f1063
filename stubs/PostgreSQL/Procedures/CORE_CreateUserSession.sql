-- Stand-in form of CORE_CreateUserSession for PostgreSQL (SQL Server's stand-in): the OUTPUT parameters
-- SessionID and AuthenticationToken come back as the columns of the one row.
DROP FUNCTION IF EXISTS CORE_CreateUserSession;
CREATE FUNCTION CORE_CreateUserSession(SessionID uuid, ClientSystemID integer, UserID integer,
    ReadSinglePermission bigint, ReadMultiPermission bigint, ReadAdminPermission bigint,
    WriteSinglePermission bigint, WriteMultiPermission bigint, WriteAdminPermission bigint, SchoolID integer)
RETURNS TABLE ("SessionID" uuid, "AuthenticationToken" uuid) LANGUAGE sql AS $$
    INSERT INTO "UserSessions" ("ClientSystemID", "UserID", "AuthenticationToken", "SessionID", "Created", "LastAccess",
        "ReadSinglePermissions", "ReadMultiPermissions", "ReadAdminPermissions", "WriteSinglePermissions", "WriteMultiPermissions", "WriteAdminPermissions", "SchoolID")
    VALUES (ClientSystemID, UserID, gen_random_uuid(), COALESCE(SessionID, gen_random_uuid()), now() AT TIME ZONE 'utc', now() AT TIME ZONE 'utc',
        ReadSinglePermission, ReadMultiPermission, ReadAdminPermission, WriteSinglePermission, WriteMultiPermission, WriteAdminPermission, SchoolID)
    RETURNING "SessionID", "AuthenticationToken";
$$;
