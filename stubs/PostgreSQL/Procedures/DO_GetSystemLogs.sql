-- Stand-in form of DO_GetSystemLogs for PostgreSQL (SQL Server's stand-in).
-- The change log of a daily organiser file (SystemLog rows of file type DOF = 2, ImportExport.FileType).
DROP FUNCTION IF EXISTS DO_GetSystemLogs;
CREATE FUNCTION DO_GetSystemLogs("dofid" integer)
RETURNS TABLE ("ID" bigint, "Operation" integer, "DataType" integer, "SchoolID" integer, "FileType" integer, "FileID" integer, "DataID" bigint, "SecondaryDataID" bigint, "DataName" text, "DataCode" text, "FieldName" text, "StartValue" text, "EndValue" text, "ActionUser" integer, "ActionDate" timestamp)
LANGUAGE sql AS $$
SELECT s."ID", s."Operation", s."DataType", s."SchoolID", s."FileType", s."FileID", s."DataID", s."SecondaryDataID", s."DataName", s."DataCode", s."FieldName", s."StartValue", s."EndValue", s."ActionUser", s."ActionDate" FROM "SystemLog" s WHERE s."FileID" = "dofid" AND s."FileType" = 2 ORDER BY s."ActionDate", s."ID"
$$;
