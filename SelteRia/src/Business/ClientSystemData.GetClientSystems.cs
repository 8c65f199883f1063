/*
 * Builds the list of client systems a user can open, tied to their school's applications and their
 * saved preferences. It finds the user's school, reads their preferences from the school database
 * and loads the school's applications from the authentication store. It then runs four queries on
 * the primary store: direct access or role membership, each for systems with and without versions.
 * Results are joined to preferences and application versions, ordered, and reduced to one entry
 * per system ID.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;

namespace SelteRia.Business {
    public partial class ClientSystemData {

        public async static Task<IEnumerable<Model.ClientSystem>> GetClientSystems (int userId, bool country)
        {
            var school = await AuthenticationData.GetSchool(userId);
            // Nothing can run without the school, because it selects both the preference database
            // and the application filter.
            if (school == null) throw new Exception("Could not identify user school");

            // Admins skip the per-user access check in the two direct-access queries only; the
            // role-membership queries ignore this flag.
            bool isAdmin = await AuthenticationData.CheckHasAdmin(userId);

            DBData.Primary.Model.UserPreference[] preferences;
            using (var tds = new TDSContext(school.Database, noTracking: true))
            {
                // Read into an array so the data stays usable after this short-lived school
                // context is disposed.
                preferences = await tds.UserPreferences.Where(a => a.UserID == userId).ToArrayAsync();
            }

            using var authCon = await AuthContext.GetContext();
            using var priCon = new TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, noTracking: true);

            // Applications whose SchoolID is null are shared by all schools. Their Versions are
            // loaded so the final query can require a matching version.
            var applications = await authCon.Applications.Include(a => a.Versions).Where(a => (a.SchoolID == school.SchoolID || a.SchoolID == null) && a.ApplicationID != 1).ToArrayAsync();
            // Unversioned systems give one row each, with Version "" and Default true, so every
            // query produces the same anonymous shape and Union can combine them.
            var systems1 = await priCon.ClientSystems
                                        .Include(a => a.ClientSystemVersions)
                                        .Include(a => a.UserSystemAccesses)
                                        .Where(a => a.ID != 1 && a.RecycledOn == null && a.ApplicationPath != null && a.ApplicationPath.Length > 0 && !a.ClientSystemVersions.Any() && (isAdmin == true || a.UserSystemAccesses.Any(b => b.RecycledOn == null && b.UserID == userId)))
                                        .Select(a => new { a.ID, a.Name, a.Description, a.ApplicationPath, a.ApplicationLoginPath, a.ApplicationResponsePath, a.LogoFile, a.Order, Version = "", Default = true}).ToArrayAsync();
            // Versioned systems give one row per ClientSystemVersion. Each row uses that version's
            // paths and the parent system's name, description, logo and order.
            var systems2 = await priCon.ClientSystems.Include(a => a.ClientSystemVersions).Include(a => a.UserSystemAccesses).Where(a => a.ID != 1 && a.RecycledOn == null && a.ApplicationPath != null && a.ApplicationPath.Length > 0 && a.ClientSystemVersions.Any() && (isAdmin == true || a.UserSystemAccesses.Any(b => b.RecycledOn == null && b.UserID == userId)))
                                                             .SelectMany(a => a.ClientSystemVersions).Select(a => new { ID = a.ClientSystemID, a.ClientSystem.Name, a.ClientSystem.Description, a.ApplicationPath, a.ApplicationLoginPath, a.ApplicationResponsePath, a.ClientSystem.LogoFile, a.ClientSystem.Order, a.Version, a.Default }).ToArrayAsync();
            var applications2 = systems1.Union(systems2);
            // Same as the unversioned direct-access query, but access comes from membership of a
            // role linked to the system.
            var systems3 = await priCon.ClientSystems.Include(a => a.ClientSystemVersions).Include(a => a.UserRole_Apps).ThenInclude(a => a.UserRole).ThenInclude(a => a.UserRole_Memberships).Where(a => a.ID != 1 && a.RecycledOn == null && a.ApplicationPath != null && a.ApplicationPath.Length > 0 && !a.ClientSystemVersions.Any() && a.UserRole_Apps.Any(b => b.UserRole.UserRole_Memberships.Any(c => c.UserID == userId)))
                                                             .Select(a => new { a.ID, a.Name, a.Description, a.ApplicationPath, a.ApplicationLoginPath, a.ApplicationResponsePath, a.LogoFile, a.Order, Version = "", Default = true}).ToArrayAsync();
            var applications3 = applications2.Union(systems3);
            // Role-based access for versioned systems, one row per version.
            var systems4 = await priCon.ClientSystems.Include(a => a.ClientSystemVersions).Include(a => a.UserRole_Apps).ThenInclude(a => a.UserRole).ThenInclude(a => a.UserRole_Memberships).Where(a => a.ID != 1 && a.RecycledOn == null && a.ApplicationPath != null && a.ApplicationPath.Length > 0 && a.ClientSystemVersions.Any() && a.UserRole_Apps.Any(b => b.UserRole.UserRole_Memberships.Any(c => c.UserID == userId)))
                                                             .SelectMany(a => a.ClientSystemVersions).Select(a => new { ID = a.ClientSystemID, a.ClientSystem.Name, a.ClientSystem.Description, a.ApplicationPath, a.ApplicationLoginPath, a.ApplicationResponsePath, a.ClientSystem.LogoFile, a.ClientSystem.Order, a.Version, a.Default }).ToArrayAsync();
            var applications4 = applications3.Union(systems4);
            // Preferences are left-joined on a string key: ID 5 with Version "" gives "5_", so
            // Preferences is null when none is saved. The application join is inner, so a system
            // with no application of the same ID, or no application version equal to its Version,
            // is dropped.
            var result = (from a in applications4
                          join b in preferences on a.ID + "_" + a.Version equals b.ClientSystemID + "_" + b.Version into c
                          from pref in c.DefaultIfEmpty()
                          join app in applications on (long)a.ID equals app.ApplicationID
                          from version in app.Versions
                          where version.Version == a.Version
                          orderby a.Order
                          select new Model.ClientSystem
                          {
                              ID = a.ID,
                              Name = a.Name,
                              Description = a.Description,
                              ApplicationPath = a.ApplicationPath,
                              ApplicationLoginPath = a.ApplicationLoginPath,
                              ApplicationResponsePath = a.ApplicationResponsePath,
                              Version = a.Version,
                              Order = a.Order,
                              LogoFile = a.LogoFile,
                              LogoFileBase64 = a.LogoFile == null ? null : Convert.ToBase64String(a.LogoFile),
                              UsePopup = a.ApplicationPath.EndsWith(".js") || a.ApplicationPath.EndsWith(".ashx"),
                              Default = a.Default,
                              Preferences = pref
                          }).GroupBy(a => a.ID).Select(a => a.First());

            return result;
        }

    }
}
