using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Session;
using Auth = SelteRia.DBData.Authentication.Model;

namespace SelteRia.Tests;

/// <summary>
/// A school database with school 1, its user 1 (a plain member, not an administrator) and that user's person, country
/// and state 1, and the sign-in database's school and user link; SignIn sets the session's claims as sign-in does.
/// </summary>
public abstract class SeededSchool
{
    public const int SchoolID = 1, UserID = 1;
    public string Database { get; }

    protected SeededSchool(string name)
    {
        using var db = StandIn.CreateSchoolDatabase(name);
        Database = StandIn.Prefix + "_" + name;
        var now = DateTime.UtcNow;
        db.Schools.Add(new School { ID = SchoolID, Name = "Seed School", DisplayName = "Seed School", Timezone = "UTC", Status = true });
        db.Countries.Add(new Country { ID = 1, Name = "Australia", Code = 36 });
        db.States.Add(new State { ID = 1, CountryID = 1, Name = "Victoria" });
        db.SaveChanges();
        // Person.CreatedBy and User.PersonID reference each other: the first pair goes in with the foreign keys unchecked.
        var person = new Person { Title = "Ms", FirstName = "Seed", LastName = "User", Gender = "F", Status = true, CreatedBy = UserID, EditedBy = UserID, CreatedOn = now, EditedOn = now };
        Seed(db, d =>
        {
            d.People.Add(person);
            d.SaveChanges();
            d.Users.Add(new User { UserID = UserID, PersonID = person.ID, Username = "seed.user", PasswordSalt = "", Password = "", WorkTitle = "", CreatedBy = UserID, EditedBy = UserID, CreatedOn = now, EditedOn = now });
        });
        db.SchoolPeople.Add(new SchoolPerson { SchoolID = SchoolID, PersonID = person.ID });
        db.SaveChanges();

        using var auth = StandIn.CreateAuthDatabase();
        auth.Schools.Add(new Auth.School { SchoolID = SchoolID, Name = "Seed School", Database = Database, Timezone = "UTC" });
        auth.Users.Add(new Auth.User { UserID = UserID, Username = "seed.user", Active = true });
        auth.SaveChanges();
        auth.Add(new Auth.UserSchoolLink { UserID = UserID, SchoolID = SchoolID });
        auth.SaveChanges();
        SignIn();
    }

    /// <summary>Adds rows with the foreign keys unchecked (session_replication_role replica), so a test makes only the rows its job reads.</summary>
    public static void Seed(TDSContext db, Action<TDSContext> add)
    {
        db.Database.OpenConnection();
        db.Database.ExecuteSqlRaw("SET session_replication_role = replica");
        add(db);
        db.SaveChanges();
        db.Database.ExecuteSqlRaw("SET session_replication_role = DEFAULT");
        db.Database.CloseConnection();
    }

    public void SignIn()
    {
        SessionAccess.Set("Database", Database);
        SessionAccess.Set("UserID", UserID);
        SessionAccess.Set("SchoolID", SchoolID);
    }
}
