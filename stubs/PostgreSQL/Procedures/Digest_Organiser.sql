-- Stand-in form of Digest_Organiser for PostgreSQL (SQL Server's stand-in): the OUTPUT text is the function's value.
DROP FUNCTION IF EXISTS Digest_Organiser;
CREATE FUNCTION Digest_Organiser(SchoolID integer) RETURNS text LANGUAGE sql AS $$
    SELECT COALESCE(string_agg(concat("ID", ':', "EditedOn", ':', "Name"), ';' ORDER BY "ID"), '')
    FROM "DOF"
    WHERE "SchoolID" = SchoolID AND NOT "Deleted";
$$;
