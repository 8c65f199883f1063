-- Stand-in form of Messaging_VerifyContacts for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS Messaging_VerifyContacts;
CREATE FUNCTION Messaging_VerifyContacts(SchoolID integer, UserID integer, RecipientIDs text)
RETURNS TABLE ("Recipients" text, "Invalid" text) LANGUAGE sql AS $$
    SELECT r.id, r.id
    FROM (SELECT trim(value) AS id FROM regexp_split_to_table(RecipientIDs, ',') value) r
    WHERE r.id <> ''
        AND NOT EXISTS (SELECT 1
            FROM "User" u
            JOIN "Person" p ON p."ID" = u."PersonID"
            JOIN "SchoolPeople" s ON s."PersonID" = p."ID"
            WHERE u."UserID"::text = r.id AND s."SchoolID" = SchoolID AND s."RecycledOn" IS NULL AND u."UserID" <> UserID
                AND NOT u."IsDeleted" AND u."RecycledOn" IS NULL AND p."Status" AND NOT p."IsDeleted" AND p."RecycledOn" IS NULL);
$$;
