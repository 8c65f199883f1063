/*
 * Clears the forced password-update flag for a school's users whose stored password already passes
 * validation. One authentication context finds every non-deleted user with an active link to the
 * school and a "PasswordUpdateRequired" key value of "1". For each such user it reads the
 * "Password" key value and passes it to ValidatePassword. The flag is removed through
 * DelPassForceUpdate only when validation reports nothing.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using BCrypt.Net;
using ZenvaFen.Security;
using User = SelteRia.Model.User;
using System.Net.Mail;
using System.Security.Policy;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.DBData;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using Exception = System.Exception;
using Authcontext = SelteRia.DBData.Authentication.AuthContext;
using Authcontext2 = SelteRia.DBData.Authentication.AuthContext;
using TDSContext = SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.Business;

public partial class UserData
{
    public static async Task ForcePasswordUpdates(int schoolId, int requestorId)
    {
        using var ctx = await Authcontext .GetContext(false);
        // Only user IDs are selected, so the Include has no effect on the returned data. Deleted
        // users and deleted school links are both excluded.
        var users = await ctx.UserApiKevValues
            .Include(m => m.User.Schools)
            .Where(m => m.UserApiKey.KeyCode == "PasswordUpdateRequired" 
                        && m.Value == "1"
                        && !m.User.IsDeleted
                        && m.User.Schools.Any(a => a.SchoolID == schoolId &&a.IsDeleted == false))
            .Select(m => m.UserID)
            .ToArrayAsync();
        foreach (var user in users)
        {
            // Take away forced update if possible
            var password = await ctx.UserApiKevValues
                .Include(m => m.User)
                .Where(m => m.UserApiKey.KeyCode == "Password" && m.User.UserID == user)
                .Select(m => m.Value)
                .FirstOrDefaultAsync();
            // A user with no stored "Password" value is skipped, and their flag stays set.
            if (password == null) continue;
            // An empty result from ValidatePassword counts as passing. Only then is the forced
            // update removed for that user.
            if (!(await UserData.ValidatePassword(schoolId, password, null, null, null, requestorId) as IEnumerable<int>).Any())
                await UserData.DelPassForceUpdate((int)user);
        }
    }


}
