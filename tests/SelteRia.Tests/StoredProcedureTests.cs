/*
 * Calls jobs that go through stored procedures, against a school database with InitialiseSPs
 * already applied. The Databases fixture creates that database and installs the procedures. It
 * then writes school 1, user 1 and client system 1 into it and registers the school in the
 * authentication database under that database name. The constructor puts the name in the session
 * under Database, so calls that take the database from the session reach this school. Each test
 * adds its own rows by raw SQL with IDs no other test uses, then calls Messaging or SystemIO and
 * checks the result.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using ZenvaFen.Session;

namespace SelteRia.Tests;

/// <summary>
/// The stored procedures on the stand-in: installed by InitialiseSPs, called through the jobs that use them.
/// </summary>
public class StoredProcedureTests : IClassFixture<StoredProcedureTests.Databases>
{
    /// <summary>A school database with its procedures installed, and the authentication database that names it.</summary>
    public class Databases
    {
        public readonly string School;

        public Databases()
        {
            // The context only creates the database and yields its name; it is disposed straight
            // after.
            using (var db = StandIn.CreateSchoolDatabase("sp"))
                School = db.Database.GetDbConnection().Database;
            // Wait blocks the fixture constructor until the procedures exist, because the
            // constructor cannot await.
            InitialiseSPs.InitialiseSingleSeparatedDB(School).Wait();
            using var auth = StandIn.CreateAuthDatabase();
            // School 1 with its user 1 (person 1, active) and client system 1, in both databases; the rows refer to
            // each other (a person's creator is a user), so they go in without the foreign-key checks.
            Execute(School, """
                SET session_replication_role = replica;
                INSERT INTO "School" ("ID", "Name", "DisplayName", "ExpiryMonth", "Status", "Timezone", "AuthenticationMode", "AutoAccountCreation") VALUES (1, 'School', 'School', 12, true, 'UTC', 0, false);
                INSERT INTO "Person" ("ID", "Title", "FirstName", "LastName", "Gender", "CreatedOn", "CreatedBy", "EditedOn", "EditedBy", "Status", "IsDeleted", "IsArchived") VALUES (1, '', 'Ada', 'Lovelace', 'F', now(), 1, now(), 1, true, false, false);
                INSERT INTO "User" ("UserID", "PersonID", "Username", "PasswordSalt", "Password", "WorkTitle", "FailAttempts", "Locked", "CreatedOn", "CreatedBy", "EditedOn", "EditedBy", "IsDeleted") VALUES (1, 1, 'ada', '', '', '', 0, false, now(), 1, now(), 1, false);
                INSERT INTO "SchoolPeople" ("SchoolID", "PersonID") VALUES (1, 1);
                INSERT INTO "ClientSystem" ("ID", "Name", "Description", "IdentificationToken", "AuthenticationToken", "ReadSinglePermissions", "ReadMultiPermissions", "ReadAdminPermissions", "WriteSinglePermissions", "WriteMultiPermissions", "WriteAdminPermissions", "SchoolID", "EnforceStrictPaths", "Order", "Live", "CreatedOn", "CreatedBy", "EditedOn", "EditedBy") VALUES (1, 'Console', '', gen_random_uuid(), gen_random_uuid(), 0, 0, 0, 0, 0, 0, 1, false, 1, true, now(), 1, now(), 1);
                """);
            // The Database column holds the school database's name, linking school 1 in the
            // authentication database to the database just built.
            Execute(StandIn.AuthDatabase, $"""
                INSERT INTO "Schools" ("SchoolID", "Name", "Database", "RequireTwoFactor", "RequireTwoFactorFido2", "SupportAccess", "AuthenticationMode") VALUES (1, 'School', '{School}', false, false, false, 0);
                INSERT INTO "Users" ("UserID", "Username", "FirstName", "LastName", "FailAttempts", "Active", "Locked", "PasswordUpdate") VALUES (1, 'ada', 'Ada', 'Lovelace', 0, true, false, false);
                INSERT INTO "UserSchoolLink" ("UserID", "SchoolID") VALUES (1, 1);
                """);
        }

        /// <summary>
        /// Opens a new connection for each batch, to StandIn.Server with the database name
        /// appended. A SET such as session_replication_role therefore lasts only for that batch's
        /// session and must be repeated in each script.
        /// </summary>
        public static void Execute(string database, string sql)
        {
            using var connection = new NpgsqlConnection(StandIn.Server + ";Database=" + database);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            command.ExecuteNonQuery();
        }
    }

    private readonly Databases databases;

    public StoredProcedureTests(Databases databases)
    {
        this.databases = databases;
        // Set on each test's new class instance, so every test runs against this school database.
        SessionAccess.Set("Database", databases.School);
    }

    [Fact]
    public async Task MessagingContactsAreTheSchoolsOtherUsers()
    {
        // A second person and user in school 1, inserted without foreign-key checks, gives user 1
        // exactly one other user to contact.
        Databases.Execute(databases.School, """
            SET session_replication_role = replica;
            INSERT INTO "Person" ("ID", "Title", "FirstName", "LastName", "Gender", "CreatedOn", "CreatedBy", "EditedOn", "EditedBy", "Status", "IsDeleted", "IsArchived") VALUES (2, '', 'Charles', 'Babbage', 'M', now(), 1, now(), 1, true, false, false);
            INSERT INTO "User" ("UserID", "PersonID", "Username", "PasswordSalt", "Password", "WorkTitle", "FailAttempts", "Locked", "CreatedOn", "CreatedBy", "EditedOn", "EditedBy", "IsDeleted") VALUES (2, 2, 'charles', '', '', '', 0, false, now(), 1, now(), 1, false);
            INSERT INTO "SchoolPeople" ("SchoolID", "PersonID") VALUES (1, 2);
            """);

        // With the arguments 1 and 1, the result holds only the added user, not user 1.
        var contacts = await SelteRia.Messaging.Messaging.GetContacts(1, 1);

        Assert.Equal(("charles", "Babbage"), contacts.Select(a => (a.Username, a.LastName)).Single());
        // VerifyContacts returns the IDs that are not contacts: 2 is a contact, 99 is not.
        Assert.Equal([99], await SelteRia.Messaging.Messaging.VerifyContacts(1, 1, [2, 99]));
    }

    [Fact]
    public async Task FolderDigestChangesWithTheFolder()
    {
        Databases.Execute(databases.School, """
            SET session_replication_role = replica;
            INSERT INTO "Folder" ("ID", "SchoolID", "Recycled", "Published", "Archive", "Name", "CreatedOn", "CreatedBy", "EditedOn", "EditedBy") VALUES (100, 1, false, false, false, 'Digest', now(), 1, now(), 1);
            """);
        // The digest of folder 100 while it is still empty, taken before any file is added.
        var empty = await SystemIO.FolderDigest(1, 100);
        Databases.Execute(databases.School, """
            SET session_replication_role = replica;
            INSERT INTO "TDFX" ("ID", "Name", "DisplayName", "SchoolID", "FolderID", "Status", "Version", "CreatedOn", "CreatedBy", "FileData", "EditedOn", "EditedBy", "NeedsPublish", "PublishedBy", "Deleted") VALUES (100, 'A', 'A', 1, 100, 0, 9, now(), 1, '', now(), 1, false, 1, false);
            """);

        // Two calls on unchanged data give the same digest, and adding file 100 changes it.
        Assert.Equal(await SystemIO.FolderDigest(1, 100), await SystemIO.FolderDigest(1, 100));
        Assert.NotEqual(empty, await SystemIO.FolderDigest(1, 100));
    }

    [Fact]
    public async Task RecyclingLinkedItemsRecyclesWhatARecycledFolderHolds()
    {
        // The folder has RecycledOn and RecycledBy set with Recycled false, and the file inside
        // has no RecycledOn yet.
        Databases.Execute(databases.School, """
            SET session_replication_role = replica;
            INSERT INTO "Folder" ("ID", "SchoolID", "Recycled", "Published", "Archive", "Name", "CreatedOn", "CreatedBy", "EditedOn", "EditedBy", "RecycledOn", "RecycledBy") VALUES (200, 1, false, false, false, 'Recycled', now(), 1, now(), 1, now(), 1);
            INSERT INTO "TDFX" ("ID", "Name", "DisplayName", "SchoolID", "FolderID", "Status", "Version", "CreatedOn", "CreatedBy", "FileData", "EditedOn", "EditedBy", "NeedsPublish", "PublishedBy", "Deleted") VALUES (200, 'B', 'B', 1, 200, 0, 9, now(), 1, '', now(), 1, false, 1, false);
            """);

        await SystemIO.UnifiedLinkedItemRecycle(1, 1);

        // A new context reads the row as the procedure left it.
        using var db = new TDSContext(databases.School, true, true);
        Assert.NotNull((await db.TDFXes.SingleAsync(a => a.ID == 200)).RecycledOn);
    }
}
