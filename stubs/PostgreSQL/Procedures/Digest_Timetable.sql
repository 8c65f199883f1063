-- Stand-in form of Digest_Timetable for PostgreSQL (SQL Server's stand-in): the OUTPUT text is the function's value.
DROP FUNCTION IF EXISTS Digest_Timetable;
CREATE FUNCTION Digest_Timetable(SchoolID integer) RETURNS text LANGUAGE sql AS $$
    SELECT COALESCE(string_agg(concat("ID", ':', "EditedOn", ':', "Name"), ';' ORDER BY "ID"), '')
    FROM "TDFX"
    WHERE "SchoolID" = SchoolID AND NOT "Deleted";
$$;
