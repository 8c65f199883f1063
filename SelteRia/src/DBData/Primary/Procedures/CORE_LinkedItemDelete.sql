-- Removes, a batch at a time, the links of the school's deleted people: the school links of deleted students and
-- teachers, the school group memberships of deleted users and the organisation links of deleted persons; returns how
-- many it removed, so the caller repeats it until none are left.
CREATE PROCEDURE [dbo].[CORE_LinkedItemDelete]
    @SchoolID INT,
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Count INT = 0;
    DELETE TOP (1000) l FROM [dbo].[SchoolStudents] l
    JOIN [dbo].[Student] s ON s.[StudentID] = l.[StudentID]
    WHERE l.[SchoolID] = @SchoolID AND s.[IsDeleted] = 1;
    SET @Count += @@ROWCOUNT;
    DELETE TOP (1000) l FROM [dbo].[SchoolTeachers] l
    JOIN [dbo].[Teacher] t ON t.[TeacherID] = l.[TeacherID]
    WHERE l.[SchoolID] = @SchoolID AND t.[IsDeleted] = 1;
    SET @Count += @@ROWCOUNT;
    DELETE TOP (1000) m FROM [dbo].[UserGroupMemberships] m
    JOIN [dbo].[UserGroups] g ON g.[ID] = m.[GroupID]
    JOIN [dbo].[User] u ON u.[UserID] = m.[UserID]
    WHERE g.[SchoolID] = @SchoolID AND u.[IsDeleted] = 1;
    SET @Count += @@ROWCOUNT;
    DELETE TOP (1000) o FROM [dbo].[OrganisationPeople] o
    JOIN [dbo].[OrganisationUnit] u ON u.[ID] = o.[OrganisationID]
    JOIN [dbo].[Person] p ON p.[ID] = o.[PersonID]
    WHERE u.[SchoolID] = @SchoolID AND p.[IsDeleted] = 1;
    SET @Count += @@ROWCOUNT;
    RETURN @Count;
END
