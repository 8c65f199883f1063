-- Stand-in form of DO_GetSystemLogs for PostgreSQL (SQL Server's stand-in).
-- The change log of a daily organiser file (SystemLog rows of file type DOF = 2, ImportExport.FileType).
DROP FUNCTION IF EXISTS DO_GetSystemLogs;
CREATE FUNCTION DO_GetSystemLogs("dofid" integer)
RETURNS TABLE ("ID" bigint, "Operation" integer, "DataType" integer, "SchoolID" integer, "FileType" integer, "FileID" integer, "DataID" bigint, "SecondaryDataID" bigint, "DataName" text, "DataCode" text, "FieldName" text, "StartValue" text, "EndValue" text, "ActionUser" integer, "ActionDate" timestamp)
LANGUAGE sql AS $$
SELECT s."ID" AS "ID", s."Operation" AS "Operation", s."DataType" AS "DataType", s."SchoolID" AS "SchoolID", s."FileType" AS "FileType", s."FileID" AS "FileID", s."DataID" AS "DataID", s."SecondaryDataID" AS "SecondaryDataID", s."DataName" AS "DataName", s."DataCode" AS "DataCode", s."FieldName" AS "FieldName", s."StartValue" AS "StartValue", s."EndValue" AS "EndValue", s."ActionUser" AS "ActionUser", s."ActionDate" AS "ActionDate" FROM "SystemLog" s WHERE s."FileID" = "dofid" AND s."FileType" = 2 ORDER BY s."ActionDate", s."ID"
$$;
