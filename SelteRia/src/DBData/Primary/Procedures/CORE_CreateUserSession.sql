-- Opens a session of a user on a client system: a session identifier is made when none is given, the
-- authentication token is always new; both come back through the OUTPUT parameters.
CREATE PROCEDURE [dbo].[CORE_CreateUserSession]
    @SessionID UNIQUEIDENTIFIER OUTPUT,
    @ClientSystemID INT,
    @UserID INT,
    @ReadSinglePermission BIGINT,
    @ReadMultiPermission BIGINT,
    @ReadAdminPermission BIGINT,
    @WriteSinglePermission BIGINT,
    @WriteMultiPermission BIGINT,
    @WriteAdminPermission BIGINT,
    @SchoolID INT,
    @AuthenticationToken UNIQUEIDENTIFIER OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @SessionID = ISNULL(@SessionID, NEWID());
    SET @AuthenticationToken = NEWID();
    INSERT INTO [dbo].[UserSessions] ([ClientSystemID], [UserID], [AuthenticationToken], [SessionID], [Created], [LastAccess],
        [ReadSinglePermissions], [ReadMultiPermissions], [ReadAdminPermissions], [WriteSinglePermissions], [WriteMultiPermissions], [WriteAdminPermissions], [SchoolID])
    VALUES (@ClientSystemID, @UserID, @AuthenticationToken, @SessionID, GETUTCDATE(), GETUTCDATE(),
        @ReadSinglePermission, @ReadMultiPermission, @ReadAdminPermission, @WriteSinglePermission, @WriteMultiPermission, @WriteAdminPermission, @SchoolID);
END
