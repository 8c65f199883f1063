-- Stand-in form of Messaging_Unread for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS Messaging_Unread;
CREATE FUNCTION Messaging_Unread(UserID integer, TopRecords integer)
RETURNS TABLE ("Id" uuid, "Content" text, "Recipients" text, "CreateOn" timestamp, "Sender" integer, "Read" boolean, "Broadcast" boolean) LANGUAGE sql AS $$
    SELECT m."Id", m."Content", k.recipients, m."CreateOn", m."Sender", NULL::boolean,
        EXISTS (SELECT 1 FROM "Messaging_Recipient" r WHERE r."MessageId" = m."Id" AND r."Type" <> 0)
    FROM "Messaging_Message" m
    CROSS JOIN LATERAL (SELECT string_agg(t.id::text, ',' ORDER BY t.id) AS recipients
        FROM (SELECT m."Sender" AS id UNION SELECT r."RecipientID" FROM "Messaging_Recipient" r WHERE r."MessageId" = m."Id" AND r."Type" = 0) t) k
    WHERE m."Sender" <> UserID
        AND EXISTS (SELECT 1 FROM "Messaging_Recipient" r WHERE r."MessageId" = m."Id" AND r."Type" = 0 AND r."RecipientID" = UserID)
    ORDER BY m."CreateOn" DESC
    LIMIT TopRecords;
$$;
