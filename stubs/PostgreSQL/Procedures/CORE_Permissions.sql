-- Stand-in form of CORE_Permissions for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS CORE_Permissions;
CREATE FUNCTION CORE_Permissions(UserID integer, SessionToken uuid)
RETURNS TABLE ("ClientSystemID" integer, "UserID" integer, "ImpersonatingID" integer, "AuthenticationToken" text, "SessionID" uuid,
    "Created" timestamp, "LastAccess" timestamp, "ReadSinglePermissions" bigint, "ReadMultiPermissions" bigint, "ReadAdminPermissions" bigint,
    "WriteSinglePermissions" bigint, "WriteMultiPermissions" bigint, "WriteAdminPermissions" bigint, "SchoolID" integer,
    "IsSupport" integer, "IsAdmin" integer, "IsStudent" boolean) LANGUAGE sql AS $$
    WITH flags AS (
        SELECT (SELECT count(*) FROM "AdminSystemUser" a WHERE a."UserID" = UserID)::integer AS support,
            (SELECT count(*) FROM "AdminUser" a WHERE a."UserID" = UserID)::integer AS admin,
            EXISTS (SELECT 1 FROM "User" u JOIN "Student" s ON s."PersonID" = u."PersonID" WHERE u."UserID" = UserID AND NOT s."IsDeleted") AS student)
    SELECT s."ClientSystemID", s."UserID", s."ImpersonatingID", s."AuthenticationToken"::text, s."SessionID", s."Created", s."LastAccess",
        s."ReadSinglePermissions", s."ReadMultiPermissions", s."ReadAdminPermissions", s."WriteSinglePermissions", s."WriteMultiPermissions", s."WriteAdminPermissions",
        s."SchoolID", f.support, f.admin, f.student
    FROM "UserSessions" s, flags f
    WHERE SessionToken IS NOT NULL AND s."UserID" = UserID AND s."AuthenticationToken" = SessionToken
    UNION ALL
    SELECT NULL, UserID, NULL, NULL, NULL, NULL, NULL,
        COALESCE(bit_or(g."ReadSinglePermissions"), 0), COALESCE(bit_or(g."ReadMultiPermissions"), 0), COALESCE(bit_or(g."ReadAdminPermissions"), 0),
        COALESCE(bit_or(g."WriteSinglePermissions"), 0), COALESCE(bit_or(g."WriteMultiPermissions"), 0), COALESCE(bit_or(g."WriteAdminPermissions"), 0),
        NULL, min(f.support), min(f.admin), bool_or(f.student)
    FROM flags f
    LEFT JOIN "UserGroupMemberships" m ON m."UserID" = UserID
    LEFT JOIN "UserGroups" g ON g."ID" = m."GroupID"
    HAVING SessionToken IS NULL;
$$;
