-- Stand-in form of Digest_PublishedTimetable for PostgreSQL (SQL Server's stand-in): the OUTPUT text is the function's value.
DROP FUNCTION IF EXISTS Digest_PublishedTimetable;
CREATE FUNCTION Digest_PublishedTimetable(SchoolID integer) RETURNS text LANGUAGE sql AS $$
    SELECT COALESCE(string_agg(concat("ID", ':', "StartDate", ':', "TDFID", ':', "ArchiveGroupID"), ';' ORDER BY "ID"), '')
    FROM "Archive_TD"
    WHERE "SchoolID" = SchoolID;
$$;
