SET QUOTED_IDENTIFIER ON
GO
-- The change log of a daily organiser file (SystemLog rows of file type DOF = 2, ImportExport.FileType).
CREATE PROCEDURE [dbo].[DO_GetSystemLogs]
    @DOFID int
AS
BEGIN
    SET NOCOUNT ON;

    SELECT s."ID", s."Operation", s."DataType", s."SchoolID", s."FileType", s."FileID", s."DataID", s."SecondaryDataID", s."DataName", s."DataCode", s."FieldName", s."StartValue", s."EndValue", s."ActionUser", s."ActionDate" FROM "SystemLog" s WHERE s."FileID" = @DOFID AND s."FileType" = 2 ORDER BY s."ActionDate", s."ID";
END
