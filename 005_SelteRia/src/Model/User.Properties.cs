using System;
using System.Text.Json.Serialization;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using ZenvaFen.Security;
using digestData = SelteRia.DBData.Authentication.Model;
using detailData = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

public partial class User
{
    /// <summary>
    /// Pairs the authentication record with the primary record for the same user.
    /// </summary>
    public class UserProjectType
    {
        public digestData.User Auth;
        public detailData.User User;
    }
    public enum UserType
    {
        User,
        Teacher,
        Student
    }
}

public class UserDigest
{
    public long ID { get; set; }

    public string Username { get; set; }

    public string Title { get; set; }

    public string FirstName { get; set; }

    public string MiddleName { get; set; }

    public string LastName { get; set; }

    public string ProfilePicture { get; set; }

    /// <summary>
    /// Expression form so Entity Framework can translate it into SQL; MiddleName and ProfilePicture
    /// stay null here.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<SelteRia.DBData.Authentication.Model.User, UserDigest>> Basic
    {
        get
        {
            return user =>
            new UserDigest()
            {
                ID = user.UserID,
                Username = user.Username,
                Title = user.Title,
                FirstName = user.FirstName,
                LastName = user.LastName
            };
        }
    }
    /// <summary>
    /// Full digest projection that also includes MiddleName and ProfilePicture.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<SelteRia.DBData.Authentication.Model.User, UserDigest>> Projection
    {
        get
        {
            return user =>
                new UserDigest()
                {
                    ID = user.UserID,
                    Username = user.Username,
                    Title = user.Title,
                    FirstName = user.FirstName,
                    MiddleName = user.MiddleName,
                    LastName = user.LastName,
                    ProfilePicture = user.ProfilePicture
                };
        }
    }
}
