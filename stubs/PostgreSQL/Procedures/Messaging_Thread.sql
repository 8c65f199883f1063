-- Stand-in form of Messaging_Thread for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS Messaging_Thread;
CREATE FUNCTION Messaging_Thread(UserID integer, Recipients text, Page integer, PageSize integer)
RETURNS TABLE ("Id" uuid, "Content" text, "Recipients" text, "CreateOn" timestamp, "Sender" integer, "Read" boolean) LANGUAGE sql AS $$
    SELECT m."Id", m."Content", k.recipients, m."CreateOn", m."Sender", NULL::boolean
    FROM "Messaging_Message" m
    CROSS JOIN LATERAL (SELECT string_agg(t.id::text, ',' ORDER BY t.id) AS recipients
        FROM (SELECT m."Sender" AS id UNION SELECT r."RecipientID" FROM "Messaging_Recipient" r WHERE r."MessageId" = m."Id" AND r."Type" = 0) t) k
    WHERE k.recipients = Messaging_Thread.Recipients AND ',' || Messaging_Thread.Recipients || ',' LIKE '%,' || UserID || ',%'
    ORDER BY m."CreateOn" DESC
    OFFSET Page * PageSize LIMIT PageSize;
$$;
