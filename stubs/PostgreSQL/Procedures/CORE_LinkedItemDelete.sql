-- Stand-in form of CORE_LinkedItemDelete for PostgreSQL (SQL Server's stand-in): the count is the function's value.
DROP FUNCTION IF EXISTS CORE_LinkedItemDelete;
CREATE FUNCTION CORE_LinkedItemDelete(SchoolID integer, UserID integer) RETURNS integer LANGUAGE sql AS $$
    WITH students AS (
        DELETE FROM "SchoolStudents" WHERE ("SchoolID", "StudentID") IN (
            SELECT l."SchoolID", l."StudentID" FROM "SchoolStudents" l JOIN "Student" s ON s."StudentID" = l."StudentID"
            WHERE l."SchoolID" = SchoolID AND s."IsDeleted" LIMIT 1000)
        RETURNING 1),
    teachers AS (
        DELETE FROM "SchoolTeachers" WHERE ("SchoolID", "TeacherID") IN (
            SELECT l."SchoolID", l."TeacherID" FROM "SchoolTeachers" l JOIN "Teacher" t ON t."TeacherID" = l."TeacherID"
            WHERE l."SchoolID" = SchoolID AND t."IsDeleted" LIMIT 1000)
        RETURNING 1),
    memberships AS (
        DELETE FROM "UserGroupMemberships" WHERE ("UserID", "GroupID") IN (
            SELECT m."UserID", m."GroupID" FROM "UserGroupMemberships" m JOIN "UserGroups" g ON g."ID" = m."GroupID" JOIN "User" u ON u."UserID" = m."UserID"
            WHERE g."SchoolID" = SchoolID AND u."IsDeleted" LIMIT 1000)
        RETURNING 1),
    organisations AS (
        DELETE FROM "OrganisationPeople" WHERE ("OrganisationID", "PersonID") IN (
            SELECT o."OrganisationID", o."PersonID" FROM "OrganisationPeople" o JOIN "OrganisationUnit" u ON u."ID" = o."OrganisationID" JOIN "Person" p ON p."ID" = o."PersonID"
            WHERE u."SchoolID" = SchoolID AND p."IsDeleted" LIMIT 1000)
        RETURNING 1)
    SELECT ((SELECT count(*) FROM students) + (SELECT count(*) FROM teachers) + (SELECT count(*) FROM memberships) + (SELECT count(*) FROM organisations))::integer;
$$;
