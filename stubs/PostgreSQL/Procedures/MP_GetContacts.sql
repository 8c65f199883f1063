-- Stand-in form of MP_GetContacts for PostgreSQL (SQL Server's stand-in).
DROP FUNCTION IF EXISTS MP_GetContacts;
CREATE FUNCTION MP_GetContacts(SchoolID integer, ReportDate timestamp, UserID integer)
RETURNS TABLE ("Name" text) LANGUAGE sql AS $$
    SELECT DISTINCT p."FirstName" || ' ' || p."LastName" AS name
    FROM "Dashboards" d
    JOIN "Widgets" w ON w."DashboardID" = d."ID"
    JOIN "WidgetContact" c ON c."WidgetID" = w."ID"
    JOIN "Person" p ON p."ID" = c."PersonID"
    WHERE d."SchoolID" = SchoolID AND w."Enabled" AND w."RecycledOn" IS NULL AND c."RecycledOn" IS NULL
    ORDER BY name;
$$;
