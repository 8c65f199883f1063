SET QUOTED_IDENTIFIER ON
GO
-- The change log of a daily organiser file (SystemLog rows of file type DOF = 2, ImportExport.FileType).
CREATE PROCEDURE [dbo].[DO_GetSystemLogs]
    @DOFID int
AS
BEGIN
    SET NOCOUNT ON;

    SELECT s."ID" AS "ID", s."Operation" AS "Operation", s."DataType" AS "DataType", s."SchoolID" AS "SchoolID", s."FileType" AS "FileType", s."FileID" AS "FileID", s."DataID" AS "DataID", s."SecondaryDataID" AS "SecondaryDataID", s."DataName" AS "DataName", s."DataCode" AS "DataCode", s."FieldName" AS "FieldName", s."StartValue" AS "StartValue", s."EndValue" AS "EndValue", s."ActionUser" AS "ActionUser", s."ActionDate" AS "ActionDate" FROM "SystemLog" s WHERE s."FileID" = @DOFID AND s."FileType" = 2 ORDER BY s."ActionDate", s."ID";
END
