using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using ZenvaFen;
using TDSPrimary = SelteRia.DBData.Primary.Model;
using TDSAuth = SelteRia.DBData.Authentication.Model;

namespace SelteRia.Business
{
  public partial class ClientSystemData
  {
    //we want this static as it isnt going to change
    static class ClientSystemGroupMappings
    {
      /// <summary>
      /// Maps a client system name to the user group ids tied to it. The first id in each array is
      /// the group that SetAppAcessMemberUserIds treats as the system's group. "Staffing" spans
      /// groups 9, 8 and 11, so it counts as an other app for the Desktop Client (8) and for
      /// Timetabling (9).
      /// </summary>
      public static Dictionary<string, int[]> Mappings { get; set; } = new Dictionary<string, int[]>()
      {
        { "Management Portal", new int[]{1} },
        { "Daily Organiser", new int[]{5} },
        { "Teacher Portal", new int[]{6} },
        { "Student Portal", new int[]{7} },
        { "Desktop Client", new int[]{8} },
        { "Staffing", new int[]{9, 8, 11} },
        { "Timetabling", new int[]{9} },
      };
    }
    /// <summary>
    /// Get the number of client system that the school has
    /// </summary>
    public static async Task<int> GetClientSystemCount(int schoolId, int requestorId)
    {
      await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

      bool isSystemAdmin = await AuthenticationData.CheckHasAdminOrSupport(requestorId);

      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // Counts the same set GetClientSystemList returns. System 1 and recycled rows are always
        // left out. Shared rows (SchoolID 0) count only if they have at least one product
        // subscription or the requestor is an admin or support user.
        return await ctx.ClientSystems.Include(a => a.ProductSubscriptions).Where(a => !a.RecycledOn.HasValue && a.ID != 1 &&
            (a.SchoolID == schoolId || (a.SchoolID == 0 && (a.ProductSubscriptions.Any() || isSystemAdmin)))).OrderBy(a => a.Order)
            .Select(Model.ClientSystem.Projection).CountAsync();
      }
    }

    /// <summary>
    /// Gets the authentication service client application corrosponding to the requested client system id
    /// </summary>
    /// <param name="id">the client system id requested</param>
    /// <param name="requestorId">The user requesting the application object</param>
    public static async Task<TDSAuth.ClientApplication> GetApplication(int id, int requestorId)
    {
      using (var ctx = await AuthContext.GetContext())
      {
        long[] userSchools = await ctx.Users.Include(a => a.Schools).Where(a => a.UserID == requestorId)
            .SelectMany(a => a.Schools).Select(a => a.SchoolID).ToArrayAsync();
        // Applications with no SchoolID are visible to every requestor. Otherwise the requestor
        // must belong to the owning school. Returns null when nothing matches.
        return await ctx.Applications.FirstOrDefaultAsync(a => a.ApplicationID == id && (!a.SchoolID.HasValue || userSchools.Contains(a.SchoolID.Value)));
      }
    }

    /// <summary>
    /// Gets the authentication service client application corrosponding to the requested client system identification token
    /// </summary>
    /// <param name="indentificaitonToken">the identification token requested</param>
    /// <param name="requestorId">The user requesting the application object</param>
    public static async Task<TDSAuth.ClientApplication> GetApplication(Guid indentificaitonToken, int requestorId)
    {
      using (var ctx = await AuthContext.GetContext())
      {
        long[] userSchools = await ctx.Users.Include(a => a.Schools).Where(a => a.UserID == requestorId)
            .SelectMany(a => a.Schools).Select(a => a.SchoolID).ToArrayAsync();

        // Same visibility rule as the id overload, but matched on the application token.
        return await ctx.Applications.FirstOrDefaultAsync(a => a.ApplicationToken == indentificaitonToken && (!a.SchoolID.HasValue || userSchools.Contains(a.SchoolID.Value)));
      }
    }

    /// <summary>
    /// gets the client system corrosponding to the requested id
    /// </summary>
    /// <param name="id">the client system id requested</param>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<Model.ClientSystem> GetClientSystem(int id, int requestorId)
    {
      await DataAccessSecurity.CheckClientSystemAccess(id, requestorId);

      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // Returns null when the system is recycled, missing, or is system 1, even after the access
        // check passes.
        return await ctx.ClientSystems.Where(a => a.ID == id && !a.RecycledOn.HasValue && a.ID != 1)
            .OrderBy(a => a.Order).Select(Model.ClientSystem.Projection).FirstOrDefaultAsync();
      }
    }

    /// <summary>
    /// gets the client system corrosponding to the requested name
    /// </summary>
    /// <param name="name">the client system name requested</param>
    public static async Task<Model.ClientSystem> GetClientSystem(string name)
    {
      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // No access check is made here, so callers get any non-recycled system with this name. If
        // names repeat, the one with the lowest Order wins.
        return await ctx.ClientSystems.Where(a => a.Name == name && !a.RecycledOn.HasValue && a.ID != 1)
            .OrderBy(a => a.Order).Select(Model.ClientSystem.Projection).FirstOrDefaultAsync();
      }
    }

    /// <summary>
    /// gets the client system corrosponding to the requested indentification token
    /// </summary>
    /// <param name="indentificaitonToken">the client system indentification requested</param>
    public static async Task<Model.ClientSystem> GetClientSystem(Guid indentificaitonToken)
    {
      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // No access check is made here; the identification token alone selects the system.
        return await ctx.ClientSystems.Where(a => a.IdentificationToken == indentificaitonToken && !a.RecycledOn.HasValue && a.ID != 1)
            .OrderBy(a => a.Order).Select(Model.ClientSystem.Projection).FirstOrDefaultAsync();
      }
    }

    /// <summary>
    /// The identification token of the client system with this id as the primary database knows it (the token
    /// sign-in takes); null when there is none.
    /// </summary>
    public static async Task<Guid?> GetIdentificationToken(int id)
    {
      using (var ctx = new TDSContext(ZenvaFen.Settings.Settings.GetSetting("PrimaryDatabaseName", ""), false, false))
      {
        return await ctx.ClientSystems.Where(a => a.ID == id).Select(a => (Guid?)a.IdentificationToken).FirstOrDefaultAsync();
      }
    }

    /// <summary>
    /// gets a list of all the client systems
    /// </summary>
    /// <param name="schoolId">The school who owns the client system</param>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<IEnumerable<Model.ClientSystem>> GetClientSystemList(int schoolId, int requestorId)
    {
      await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

      bool isSystemAdmin = await AuthenticationData.CheckHasAdminOrSupport(requestorId);

      using (var authCtx = await AuthContext.GetContext())
      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // Loaded up front so each client system can be matched to its authentication application
        // in memory. The application id is the same number as the client system id.
        var applications = await authCtx.Applications.Include(a => a.Versions).Where(a => (a.SchoolID == schoolId || !a.SchoolID.HasValue) && a.ApplicationID != 1).ToArrayAsync();
        var result = await ctx.ClientSystems.Include(a => a.ProductSubscriptions).Where(a => !a.RecycledOn.HasValue && a.ID != 1 &&
            (a.SchoolID == schoolId || (a.SchoolID == 0 && (a.ProductSubscriptions.Any() || isSystemAdmin)))).OrderBy(a => a.Order)
            .Select(Model.ClientSystem.Projection).ToArrayAsync();

        foreach (Model.ClientSystem system in result)
        {
          // A system with no matching authentication application gets its paths and logo cleared
          // below, rather than keeping the values from the projection.
          TDSAuth.ClientApplication app = applications.FirstOrDefault(a => a.ApplicationID == system.ID);

          if (app != null)
          {
            system.ApplicationPath = app.ApplicationPath;
            system.ApplicationLoginPath = app.LoginPath;
            system.ApplicationResponsePath = app.ResponsePath;
            // The authentication store keeps the logo as base64 text, while the model holds raw
            // bytes.
            system.LogoFile = app.LogoFile != null ? Convert.FromBase64String(app.LogoFile) : null;
          }
          else
          {
            system.ApplicationPath = null;
            system.ApplicationLoginPath = null;
            system.ApplicationResponsePath = null;
            system.LogoFile = null;
          }
        }

        return result;
      }
    }

    /// <summary>
    /// gets a list of all the client systems
    /// </summary>
    /// <param name="schoolId">The school who owns the client system</param>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<IEnumerable<Model.ClientSystem>> GetClientSystemAll(int schoolId, int requestorId)
    {
      await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // Unlike GetClientSystemList, shared systems are returned whether or not they have
        // subscriptions.
        return await ctx.ClientSystems.Where(a => !a.RecycledOn.HasValue && a.ID != 1 &&
            (a.SchoolID == schoolId || a.SchoolID == 0)).OrderBy(a => a.Order)
            .Select(Model.ClientSystem.Projection).ToArrayAsync();
      }
    }

    /// <summary>
    /// gets a list of the live client systems
    /// </summary>
    /// <param name="schoolId">The school who owns the client system</param>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<IEnumerable<Model.ClientSystem>> GetClientSystemListLive(int schoolId, int requestorId)
    {
      await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // Only systems flagged Live are returned, whether shared or owned by the school.
        return await ctx.ClientSystems.Where(a => !a.RecycledOn.HasValue && a.ID != 1 && a.Live &&
            (a.SchoolID == 0 || a.SchoolID == schoolId)).OrderBy(a => a.Order).Select(Model.ClientSystem.Projection).ToArrayAsync();
      }
    }

    /// <summary>
    /// gets a list of the live client systems
    /// </summary>
    /// <param name="userId">The user requesting the client system object</param>
    public static async Task<IEnumerable<Model.ClientSystem>> GetClientSystemListForUser(int userId)
    {
      var school = await UserData.GetUserSchool(userId, userId);
      bool isAdmin = await AuthenticationData.CheckHasAdminOrSupport(userId);

      using (var authCtx = await AuthContext.GetContext())
      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // Version preferences are stored per user as rows named "System_<id>", whose Value holds
        // the chosen version string.
        IEnumerable<TDSPrimary.UserPreference> dashboardIdsDoc = (await ctx.UserPreferences.Where(a => a.UserID == userId && a.Name.Contains("System_")).ToArrayAsync());

        TDSAuth.ClientApplication[] applications = await authCtx.Applications.Include(a => a.Versions).Where(a => a.ApplicationID != 1).ToArrayAsync();

        var installedProducts = await ctx.ClientSystems.Where(a => !a.RecycledOn.HasValue && a.ID != 1 &&
              (a.SchoolID == school.ID || a.SchoolID == 0))
              .OrderBy(a => a.Order)
              .Select(a => new { a.ID, a.Name, a.Description, a.LogoFile, a.Order }).ToArrayAsync();

        // Left-joins each system to the user's "System_<id>" preference, then inner-joins it to
        // its authentication application, so systems without an application are dropped. An
        // application with no versions is kept with a null Version and uses the application's own
        // paths. Otherwise a version survives only if it matches the preference value, or is the
        // Default one when there is no preference. For example, with a preference of "2.1", only
        // version "2.1" passes. If no version passes, the system drops out of the list. GroupBy
        // then keeps one row per system when several rows pass.
        IEnumerable<Model.ClientSystem> result = installedProducts
            .GroupJoin(dashboardIdsDoc, a => "System_" + a.ID.ToString(), b => b.Name, (a, b) => new { ClientSytem = a, Preferences = b })
            .SelectMany(a => a.Preferences.DefaultIfEmpty(), (a, b) => new { a.ClientSytem, Preference = b })
            .Join(applications, a => (long)a.ClientSytem.ID, c => c.ApplicationID, (a, c) => new { a.ClientSytem, a.Preference, Application = c })
            .SelectMany(a => a.Application.Versions.DefaultIfEmpty(), (a, d) => new { a.ClientSytem, a.Preference, a.Application, Version = d })
            .Where(a => a.Version == null || (a.Preference == null ? a.Version.Default : a.Version.Version == a.Preference.Value))
            .OrderBy(a => a.ClientSytem.Order)
            .Select(a => new Model.ClientSystem()
            {
              ID = a.ClientSytem.ID,
              Name = a.ClientSytem.Name,
              Description = a.ClientSytem.Description,
              ApplicationPath = a.Version?.ApplicationPath ?? a.Application.ApplicationPath,
              ApplicationLoginPath = a.Version?.LoginPath ?? a.Application.LoginPath,
              ApplicationResponsePath = a.Version?.ResponsePath ?? a.Application.ResponsePath,
              LogoFile = a.ClientSytem.LogoFile
            })
          .GroupBy(a => a.ID).Select(a => a.First())
          .ToArray();

        return result;
      }
    }

    /// <summary>
    /// gets a list of all the client systems paths
    /// </summary>
    public static async Task<IEnumerable<Uri>> GetClientSystemPathList()
    {
      using (var ctx = await AuthContext.GetContext())
      {
        // Yields one Uri per version when versions exist, otherwise the application's own path.
        // The "[domain]" placeholder is stripped before parsing. A malformed path makes the Uri
        // constructor throw.
        return (await ctx.Applications.Include(a => a.Versions).Where(a => a.ApplicationID != 1).ToArrayAsync()).SelectMany(a =>
        {
          if (!a.Versions.Any())
          {
            // An application with no versions and an empty path adds nothing to the list.
            if (string.IsNullOrEmpty(a.ApplicationPath)) return new List<Uri>();
            else return new List<Uri>()
            {
              new Uri(a.ApplicationPath.Replace("[domain]", ""))
            };
          }
          else return a.Versions.Select(b => new Uri(b.ApplicationPath.Replace("[domain]", "")));
        }).ToArray();
      }
    }

    /// <summary>
    /// Gets a new client system and a setup default values
    /// </summary>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<Model.ClientSystem> GetNewClientSystem(int requestorId)
    {
      TDSPrimary.ClientSystem data = new SelteRia.DBData.Primary.Model.ClientSystem();
      // Both tokens are fresh Guids. AddClientSystem replaces them again when the system is
      // stored.
      data.IdentificationToken = Guid.NewGuid();
      data.AuthenticationToken = Guid.NewGuid();

      data.Name = "New Client System Integration";
      // All six permission masks start at 0, so a new system has no permissions until they are
      // edited.
      data.ReadSinglePermissions = 0;
      data.ReadMultiPermissions = 0;
      data.ReadAdminPermissions = 0;
      data.WriteSinglePermissions = 0;
      data.WriteMultiPermissions = 0;
      data.WriteAdminPermissions = 0;

      data.CreatedBy = requestorId;
      data.CreatedOn = DatesAndTimes.Now;
      data.EditedBy = requestorId;
      data.EditedOn = DatesAndTimes.Now;

      // The new system defaults to the requestor's own school. AddClientSystem overwrites this
      // with its schoolId argument.
      var school = await UserData.GetUserSchool(requestorId, requestorId);
      data.SchoolID = school.ID;

      return new Model.ClientSystem(data, false);
    }

    /// <summary>
    /// Inserts a client system into the data store.
    /// This function checks the caller's security to ensure that they have access to the school.
    /// </summary>
    /// <param name="systemName">The name of the client system to insert</param>
    /// <param name="schoolId">The school that will own the client system</param>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<Model.ClientSystem> AddClientSystem(string systemName, int schoolId, int requestorId)
    {
      Model.ClientSystem system = await GetNewClientSystem(requestorId);
      system.Name = systemName;
      system.CreatedOn = DatesAndTimes.Now;
      system.CreatedBy = requestorId;
      system.EditedOn = DatesAndTimes.Now;
      system.EditedBy = requestorId;

      return await AddClientSystem(system, schoolId, requestorId);
    }

    /// <summary>
    /// Inserts a client system into the data store.
    /// This function checks the caller's security to ensure that they have access to the school.
    /// </summary>
    /// <param name="system">The client system object to insert</param>
    /// <param name="schoolId">The school that will own the client system</param>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<Model.ClientSystem> AddClientSystem(Model.ClientSystem system, int schoolId, int requestorId)
    {
      await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

      // Only unsaved systems (ID 0 or less) may be inserted; a positive ID means the row already
      // exists.
      if (system.ID > 0)
      {
        throw new Exception("An existing client system cannot be inserted, it must be updated");
      }

      Model.User user = await UserData.GetUser(requestorId, requestorId, false);

      // Beyond the school access check, the requestor must be listed as a user of the target
      // school.
      if (!user.Schools.Contains(schoolId)) { throw new Exception($"You cannot add client systems to the school {schoolId} as you are not a user for that school"); }

      // A self-signed certificate is generated only when none is supplied. Its base64 bytes,
      // fingerprint and NotAfter expiry are stored together.
      if (system.Certificate == null)
      {
        System.Security.Cryptography.X509Certificates.X509Certificate2 cert = ZenvaFen.Security.Certificates.GenerateSelfSignedCertificate("CN=portal.example, C=AU, ST=Victoria",
            "CN=portal.example, C=AU, ST=Victoria");

        system.Certificate = Convert.ToBase64String(ZenvaFen.Security.Certificates.GetCertificateBytes(cert));
        system.CertificateFingerprint = ZenvaFen.Security.Certificates.GetLongCertificateFingerprint(cert);
        system.CertificateExpiry = cert.NotAfter;
      }

      // One token pair, made here, goes to both stores and back to the caller.
      system.IdentificationToken = Guid.NewGuid();
      system.AuthenticationToken = Guid.NewGuid();
      var data = system.ClientSystemData;
      data.SchoolID = schoolId;

      using (var ctx = await AuthContext.GetContext())
      {
        // The authentication application is saved first, because its generated ApplicationID
        // becomes the client system's ID.
        TDSAuth.ClientApplication authApp = new TDSAuth.ClientApplication()
        {
          Name = data.Name,
          Description = data.Description,
          ApplicationToken = data.IdentificationToken,
          SharedSecret = data.AuthenticationToken,
          ApplicationPath = data.ApplicationPath,
          LoginPath = data.ApplicationLoginPath,
          ResponsePath = data.ApplicationResponsePath,
          Certificate = data.Certificate,
          CertificateFingerprint = data.CertificateFingerprint,
          CertificateExpiry = data.CertificateExpiry,
          ReadSinglePermissions = data.ReadSinglePermissions,
          ReadMultiPermissions = data.ReadMultiPermissions,
          ReadAdminPermissions = data.ReadAdminPermissions,
          WriteSinglePermissions = data.WriteSinglePermissions,
          WriteMultiPermissions = data.WriteMultiPermissions,
          WriteAdminPermissions = data.WriteAdminPermissions,
          LogoFile = data.LogoFile != null ? Convert.ToBase64String(data.LogoFile) : null,
          StrictPaths = data.EnforceStrictPaths,
          SchoolID = data.SchoolID,
          Shared = data.SchoolID == 0,
          Live = data.Live,
          Order = data.Order
        };

        //add the application.
        await ctx.Applications.AddAsync(authApp);

        //save the changes
        await ctx.SaveChangesAsync();

        // Copying the id keeps both stores on the same key. The list and update methods match
        // ApplicationID against the client system ID.
        data.ID = (int)authApp.ApplicationID;
      }

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        data.SchoolID = schoolId;
        db.ClientSystems.Add(data);
        await db.SaveChangesAsync();

        // Copies the ids assigned by the save back onto the returned model.
        system.RefreshIds();
      }

      await Log.AddLog(Log.Operation.Add, Log.DataType.ClientSystem, system.ID, system.Name, system.Name, "Name", null,
          system.Name, requestorId);

      return system;
    }

    /// <summary>
    /// Updates a client system in the data store.
    /// This function checks the caller's security to ensure that they have access to the school.
    /// </summary>
    /// <param name="system">The client system object to update</param>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<Model.ClientSystem> UpdateClientSystem(Model.ClientSystem system, int requestorId)
    {
      LogChangeSet changeSet = new LogChangeSet();

      // ID 0 marks an unsaved system, which must go through AddClientSystem instead.
      if (system.ID == 0)
        throw new Exception("A new user group cannot be updated, it must be inserted");
      // SchoolID 0 marks a shared system, and these are never edited through this method.
      if (system.SchoolID == 0) throw new Exception("You cannot update this user groups details as it is a system group");

      await DataAccessSecurity.CheckSchoolAccess(system.SchoolID, requestorId);

      // A null certificate is replaced with a newly generated one, as on insert.
      if (system.Certificate == null)
      {
        System.Security.Cryptography.X509Certificates.X509Certificate2 cert = ZenvaFen.Security.Certificates.GenerateSelfSignedCertificate("CN=portal.example, C=AU, ST=Victoria",
            "CN=portal.example, C=AU, ST=Victoria");

        system.Certificate = Convert.ToBase64String(ZenvaFen.Security.Certificates.GetCertificateBytes(cert));
        system.CertificateFingerprint = ZenvaFen.Security.Certificates.GetLongCertificateFingerprint(cert);
        system.CertificateExpiry = cert.NotAfter;
      }

      using (var ctx = await AuthContext.GetContext())
      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        var data = system.ClientSystemData;

        // FirstAsync throws when no application has this id and school, so a mismatched SchoolID
        // fails before anything is changed.
        TDSAuth.ClientApplication authData =
                    await ctx.Applications.FirstAsync(a => a.ApplicationID == system.ID && a.SchoolID == system.SchoolID);



        authData.Name = data.Name;
        authData.Description = data.Description;
        authData.Certificate = data.Certificate;
        authData.CertificateFingerprint = data.CertificateFingerprint;
        authData.CertificateExpiry = data.CertificateExpiry;
        authData.ReadSinglePermissions = data.ReadSinglePermissions;
        authData.ReadMultiPermissions = data.ReadMultiPermissions;
        authData.ReadAdminPermissions = data.ReadAdminPermissions;
        authData.WriteSinglePermissions = data.WriteSinglePermissions;
        authData.WriteMultiPermissions = data.WriteMultiPermissions;
        authData.WriteAdminPermissions = data.WriteAdminPermissions;
        authData.ApplicationPath = data.ApplicationPath;
        authData.LoginPath = data.ApplicationLoginPath;
        authData.ResponsePath = data.ApplicationResponsePath;
        authData.StrictPaths = data.EnforceStrictPaths;
        authData.LogoFile = data.LogoFile != null ? Convert.ToBase64String(data.LogoFile) : null;

        // The client system row must exist and not be recycled, or FirstAsync throws.
        TDSPrimary.ClientSystem dbData = await db.ClientSystems.Where(p => p.ID.Equals(data.ID) && !p.RecycledOn.HasValue).FirstAsync();

        foreach (TDSPrimary.RegisteredApplication app in dbData.RegisteredApplications)
        {
          // Setting every consumer session token of the system's registered applications to
          // Guid.Empty happens on every update.
          foreach (TDSPrimary.ConsumerSession session in app.ConsumerSessions) session.AuthenticationToken = Guid.Empty;
        }

        //need to do this bcause we cant null the field otherwise
        data.Description = data.Description ?? "";

        // Each LoggedChange compares the stored row with the incoming values for that property,
        // for the change log written after saving.
        changeSet.LoggedChange(dbData, data, "Name");
        changeSet.LoggedChange(dbData, data, "Description");
        changeSet.LoggedChange(dbData, data, "Certificate");
        changeSet.LoggedChange(dbData, data, "CertificateFingerprint");
        changeSet.LoggedChange(dbData, data, "CertificateExpiry");
        changeSet.LoggedChange(dbData, data, "ReadSinglePermissions");
        changeSet.LoggedChange(dbData, data, "ReadMultiPermissions");
        changeSet.LoggedChange(dbData, data, "ReadAdminPermissions");
        changeSet.LoggedChange(dbData, data, "WriteSinglePermissions");
        changeSet.LoggedChange(dbData, data, "WriteMultiPermissions");
        changeSet.LoggedChange(dbData, data, "WriteAdminPermissions");
        changeSet.LoggedChange(dbData, data, "ApplicationPath");
        changeSet.LoggedChange(dbData, data, "ApplicationLoginPath");
        changeSet.LoggedChange(dbData, data, "ApplicationResponsePath");
        changeSet.LoggedChange(dbData, data, "EnforceStrictPaths");
        changeSet.LoggedChange(dbData, data, "LogoFile");

        // Edit stamps are set on the stored row, not on the incoming model.
        dbData.EditedOn = DatesAndTimes.Now;
        dbData.EditedBy = requestorId;

        // The authentication store is saved first. If the primary save then fails, the two stores
        // differ.
        await ctx.SaveChangesAsync();
        await db.SaveChangesAsync();
      }

      await Log.LogChangeSet(Log.Operation.Edit, Log.DataType.ClientSystem, system.ID, system.Name, system.Name,
          changeSet, requestorId);

      return system;
    }

    /// <summary>
    /// Revokes client system's current response certificate, and creates a new one in its place.
    /// </summary>
    /// <param name="id">The client system's id</param>
    /// <param name="requestorId">The user requesting the client system object</param>
    public static async Task<Model.ClientSystem> ReissueCertificate(int id, int requestorId)
    {
      Model.ClientSystem system;
      // Only the admin flag from CheckHasAdmin is passed to the model constructor below; the
      // school access check controls whether the reissue may happen.
      bool isSystemAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

      using (var ctx = await AuthContext.GetContext())
      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Both the application and the non-recycled client system must exist, or FirstAsync throws
        // before any certificate is made.
        TDSAuth.ClientApplication authData =
                    await ctx.Applications.FirstAsync(a => a.ApplicationID == id);

        TDSPrimary.ClientSystem dbData = await db.ClientSystems.Where(a => a.ID == id && !a.RecycledOn.HasValue).FirstAsync();

        await DataAccessSecurity.CheckSchoolAccess(dbData.SchoolID, requestorId);

        await DataAccessSecurity.CheckSchoolAccess(dbData.SchoolID, requestorId);

        // A single certificate is written to both stores, so their fingerprint and expiry match.
        System.Security.Cryptography.X509Certificates.X509Certificate2 cert = ZenvaFen.Security.Certificates.GenerateSelfSignedCertificate("CN=portal.example, C=AU, ST=Victoria",
            "CN=portal.example, C=AU, ST=Victoria");

        authData.Certificate = Convert.ToBase64String(ZenvaFen.Security.Certificates.GetCertificateBytes(cert));
        authData.CertificateFingerprint = ZenvaFen.Security.Certificates.GetLongCertificateFingerprint(cert);
        authData.CertificateExpiry = cert.NotAfter;

        dbData.Certificate = Convert.ToBase64String(ZenvaFen.Security.Certificates.GetCertificateBytes(cert));
        dbData.CertificateFingerprint = ZenvaFen.Security.Certificates.GetLongCertificateFingerprint(cert);
        dbData.CertificateExpiry = cert.NotAfter;

        dbData.EditedOn = DatesAndTimes.Now;
        dbData.EditedBy = requestorId;

        // The authentication store is saved first, then the primary store.
        await ctx.SaveChangesAsync();
        await db.SaveChangesAsync();

        system = new Model.ClientSystem(dbData, isSystemAdmin);
      }

      return system;
    }

    /// <summary>
    /// Deletes client systems from the data store.
    /// This function checks the caller's security to ensure that they have access to the client systems
    /// </summary>
    /// <param name="ids">The ids of the client system objects to delete</param>
    /// <param name="requestorId">The user requesting the client system delete</param>
    public static async Task DeleteClientSystem(int[] ids, int requestorId)
    {
      bool isSystemAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

      // Access is checked for the whole id set before anything is removed.
      await DataAccessSecurity.CheckClientSystemAccess(ids, requestorId);

      int count = ids.Count();

      List<Model.ClientSystem> systems = new List<Model.ClientSystem>();

      using (var ctx = await AuthContext.GetContext())
      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Rows are removed from both stores. Client systems are deleted outright here, not
        // recycled. Ids with no row are skipped quietly.
        foreach (TDSAuth.ClientApplication app in await ctx.Applications
                    .Where(a => ids.Contains((int)a.ApplicationID)).ToArrayAsync())
        {
          ctx.Applications.Remove(app);
        }

        foreach (TDSPrimary.ClientSystem system in await db.ClientSystems.Where(a => ids.Contains(a.ID)).ToArrayAsync())
        {
          // The models are captured before removal so the delete log can still read their names.
          systems.Add(new Model.ClientSystem(system, isSystemAdmin));

          db.ClientSystems.Remove(system);
        }

        await ctx.SaveChangesAsync();
        await db.SaveChangesAsync();
      }

      // The delete log is written only after both saves succeed.
      await Log.MultiLog(Log.Operation.Delete, Log.DataType.Student,
          "ID", "Name", "Name", "Name", systems.ToArray(), requestorId);
    }

    /// <summary>
    /// Gets a list of the client system ids that the user is a member of
    /// </summary>
    /// <param name="userId">The user to get the client system IDs  for</param>
    /// <param name="requestorId">The user requesting the schools and user information</param>
    public static async Task<IEnumerable<int>> GetUserMemberClientSystemIds(int userId, int requestorId)
    {
      await DataAccessSecurity.CheckUserAccess(userId, requestorId);

      int[] result = new int[0];

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Only active, non-recycled memberships are returned, and system 1 is included if present.
        result = await db.UserSystemAccesses.Where(p => p.UserID.Equals(userId) && !p.RecycledOn.HasValue)
            .Select(p => p.SystemID).ToArrayAsync();
      }

      return result;
    }

    /// <summary>
    /// Gets a list of the user ids who are members of the client system
    /// </summary>
    /// <param name="clientSystemId">The client system to get the user IDs  for</param>
    /// <param name="schoolId">The school that the user and client system belongs to</param>
    /// <param name="requestorId">The user requesting the schools and user information</param>
    public static async Task<IEnumerable<int>> GetClientSystemMemberUserIds(int schoolId, int clientSystemId, int requestorId)
    {
      await DataAccessSecurity.CheckClientSystemAccess(clientSystemId, requestorId);

      int[] result = new int[0];

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // The join to Users limits results to members whose school is schoolId.
        result = await db.UserSystemAccesses.Join(db.Users, p => p.UserID, u => u.UserID, (p, u) => new { p, u })
            .Where(a => a.p.SystemID.Equals(clientSystemId) && !a.p.RecycledOn.HasValue && a.u.Person.SchoolPeople.Any(s => s.SchoolID == schoolId))
            .Select(a => a.p.UserID).ToArrayAsync();
      }

      return result;
    }

    /// <summary>
    /// Gets the user ids who are members of each of the client systems
    /// </summary>
    /// <param name="schoolId">The school that the user belongs to</param>
    /// <param name="clientSystemIds">The client systems to get the users for</param>
    /// <param name="requestorId">The user requesting the user and school information</param>
    public static async Task<Dictionary<int, IEnumerable<int>>> GetSelectClientSystemMemberUserIds(int schoolId, int[] clientSystemIds, int requestorId)
    {
      await DataAccessSecurity.CheckClientSystemAccess(clientSystemIds, requestorId);

      Dictionary<int, IEnumerable<int>> result = new Dictionary<int, IEnumerable<int>>();

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Grouping runs in memory after the query. Systems with no active members for the school
        // have no key in the dictionary, and duplicate user ids are removed.
        result = db.UserSystemAccesses.Join(db.Users, p => p.UserID, u => u.UserID, (p, u) => new { p, u })
            .Where(a => clientSystemIds.Contains(a.p.SystemID) && !a.p.RecycledOn.HasValue && a.u.Person.SchoolPeople.Any(s => s.SchoolID == schoolId))
            .AsEnumerable().GroupBy(a => a.p.SystemID, a => a.p.UserID)
            .Select(a => new { SystemID = a.Key, Users = a.Distinct().ToArray() })
            .ToDictionary(a => a.SystemID, a => a.Users.AsEnumerable());
      }

      return result;
    }

    /// <summary>
    /// Sets a list of the user ids who are members of the client system
    /// </summary>
    /// <param name="schoolId">The school that the user and client system belongs to</param>
    /// <param name="clientSystemId">The client system to set the users for</param>
    /// <param name="userIds">The user ids to set against the client system</param>
    /// <param name="requestorId">The user requesting the user and school information</param>
    public static async Task SetClientSystemMemberUserIds(int schoolId, int clientSystemId, IEnumerable<int> userIds, int requestorId)
    {
      await DataAccessSecurity.CheckClientSystemAccess(clientSystemId, requestorId);

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // The existence check runs per user when AddRange enumerates it. Users who already hold an
        // active row for the system are not added again.
        db.UserSystemAccesses.AddRange(userIds.Where(a =>
            !db.UserSystemAccesses.Any(b => b.UserID.Equals(a) && b.SystemID.Equals(clientSystemId) && !b.RecycledOn.HasValue))
            .Select(a => new TDSPrimary.UserSystemAccess
            {
              SystemID = clientSystemId,
              UserID = a,
              CreatedOn = DatesAndTimes.Now,
              CreatedBy = requestorId,
              EditedOn = DatesAndTimes.Now,
              EditedBy = requestorId
            }));

        // Captured before recycling so the log below can record which users lost membership.
        int[] removedUsers = await db.UserSystemAccesses.Where(a => !userIds.Contains(a.UserID) && a.SystemID.Equals(clientSystemId) && !a.RecycledOn.HasValue).Select(a => a.UserID).ToArrayAsync();

        foreach (TDSPrimary.UserSystemAccess access in await db.UserSystemAccesses.Where(a => !userIds.Contains(a.UserID) && a.SystemID.Equals(clientSystemId) && !a.RecycledOn.HasValue).ToArrayAsync())
        {
          access.RecycledOn = DatesAndTimes.Now;
          access.RecycledBy = requestorId;
        }

        // Users who had a recycled row are restored rather than getting a second row.
        foreach (TDSPrimary.UserSystemAccess access in await db.UserSystemAccesses.Where(a => userIds.Contains(a.UserID) && a.SystemID.Equals(clientSystemId) && a.RecycledOn.HasValue).ToArrayAsync())
        {
          access.RecycledOn = null;
          access.RecycledBy = null;
        }

        // Loaded before saving because its Name is used in the log. This throws if the system is
        // recycled, since GetClientSystem then returns null.
        Model.ClientSystem system = await GetClientSystem(clientSystemId, requestorId);

        await db.SaveChangesAsync();

        // Kept users are logged with true and removed users with false, with the true entries
        // first; an edit is logged an entry at a time (MultiLog takes no edits).
        foreach (var change in userIds.Select(a => new { UserID = (long)a, Membership = true }).Union(removedUsers.Select(a => new { UserID = (long)a, Membership = false })))
          await Log.AddLog(Log.Operation.Edit, Log.DataType.Student, change.UserID, system.Name, system.Name, "Membership", !change.Membership, change.Membership, requestorId);
      }
    }

    /// <summary>
    /// Tests to see if a user has organisation level permissions to the client system
    /// </summary>
    /// <param name="userId">The id of the user.</param>
    /// <param name="clientSystemId">The id of the client system being tested</param>
    public static async Task<bool> UserIsClientSystemMember(int userId, int clientSystemId)
    {
      bool isMember = false;

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // True only for an active (non-recycled) access row. Subscriptions are not checked here.
        isMember = await db.UserSystemAccesses.AnyAsync(m => m.UserID.Equals(userId) && m.SystemID.Equals(clientSystemId) && !m.RecycledOn.HasValue);
      }

      return isMember;
    }

    /// <summary>
    /// Tests to see if a user has organisation level permissions to the client system
    /// </summary>
    /// <param name="userId">The id of the user.</param>
    /// <param name="clientSystemId">The id of the client system being tested</param>
    public static async Task<bool> UserIsClientSystemMember(int userId, Guid clientSystemId)
    {
      bool isMember = false;

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Matches on the client system's identification token instead of its numeric id.
        isMember = await db.UserSystemAccesses.Include(a => a.System).AnyAsync(m => m.UserID.Equals(userId) && m.System.IdentificationToken.Equals(clientSystemId) && !m.RecycledOn.HasValue);
      }

      return isMember;
    }


    /// <summary>
    /// A list of response reasons an app can be rejected for
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SchoolAppAccessResponse
    {
      Access,
      NoSubscription,
      NoAccess
    }

    /// <summary>
    /// Tests to see if a school user has organisation level permissions to the client system and that their school has an active subscription
    /// </summary>
    /// <param name="userId">The id of the user.</param>
    /// <param name="clientSystemId">The id of the client system being tested</param>
    /// <param name="schoolId">The id of the school being tested</param>
    public static async Task<SchoolAppAccessResponse> UserIsClientSystemMember(int userId, int clientSystemId, int schoolId)
    {
      // Wait blocks until the check finishes. A failed check surfaces wrapped in an
      // AggregateException rather than as the original exception.
      DataAccessSecurity.CheckUserAccess(userId, userId).Wait();
      bool isSysAdmin = await AuthenticationData.CheckHasAdmin(userId);

      SchoolAppAccessResponse result = SchoolAppAccessResponse.Access;

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Admins always count as subscribed. Otherwise a non-recycled subscription for this school
        // and system must not have expired.
        bool isSubscribed = isSysAdmin || await db.ProductSubscriptions.AnyAsync(s => !s.RecycledOn.HasValue && s.SchoolID.Equals(schoolId) && s.ClientSystemID.Equals(clientSystemId)
        && s.ExpiryDate > DatesAndTimes.Now);
        if (isSubscribed)
        {
          // A subscribed school still returns NoAccess when the user has no active access row for
          // the system.
          if (!(await db.UserSystemAccesses.AnyAsync(m => m.UserID.Equals(userId) && m.SystemID.Equals(clientSystemId) && !m.RecycledOn.HasValue)))
          {
            result = SchoolAppAccessResponse.NoAccess;
          }
        }
        else
        {
          // The access row is never checked without a subscription, so NoSubscription takes
          // priority over NoAccess.
          result = SchoolAppAccessResponse.NoSubscription;
        }
      }

      return result;
    }

    /// <summary>
    /// gets a list of all the client systems assigned to a user
    /// </summary>
    /// <param name="userId">The user to get the client systems for</param>
    /// <param name="requestorId">The user requesting the client systems object</param>
    public static async Task<Model.ClientSystem[]> GetUserMemberClientSystems(int userId, int requestorId)
    {
      bool isSystemAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

      await DataAccessSecurity.CheckUserAccess(userId, requestorId);

      List<Model.ClientSystem> filteredResult = new List<Model.ClientSystem>();

      using (var ctx =
          new TDSContext(TDSContext.ConnectionType.Primary, editTracking: false))
      {
        // All access rows for the user are included, recycled ones too; only recycled or id 1
        // systems are filtered out.
        foreach (TDSPrimary.ClientSystem access in await ctx.UserSystemAccesses
                    .Where(a => a.UserID.Equals(userId) &&
                        !a.System.RecycledOn.HasValue && a.System.ID != 1)
                    .OrderBy(a => a.System.Order).Select(a => a.System).ToArrayAsync())
        {
          filteredResult.Add(new Model.ClientSystem(access, isSystemAdmin));
        }
      }

      return filteredResult.ToArray();
    }

    /// <summary>
    /// Sets a list of the client system ids that a user is part of
    /// </summary>
    /// <param name="schoolId">The school of the user that the user belongs to</param>
    /// <param name="userId">The user to set the school details for</param>
    /// <param name="systemIds">The client systems to set the user for</param>
    /// <param name="requestorId">The user requesting the client systems object</param>
    public static async Task SetUserMemberClientSystemIds(int schoolId, int userId, int[] systemIds, int requestorId)
    {
      await DataAccessSecurity.CheckUserAccess(userId, requestorId);
      await DataAccessSecurity.CheckClientSystemAccess(systemIds, requestorId);

      // Each requested system is checked against its user limit before any change. The first
      // system over its limit throws and nothing is saved.
      foreach (int entry in systemIds)
      {
        await CheckClientSystemUserLimit(schoolId, entry, new int[] { userId }, requestorId);
      }

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // System 1 is always added to the target set. The recycle loop below also skips system 1,
        // so it is never taken away.
        systemIds = systemIds.Union(new[] { 1 }).ToArray();

        foreach (TDSPrimary.UserSystemAccess kvp in db.UserSystemAccesses
                    .Where(p => p.UserID.Equals(userId)
                        && !systemIds.Contains(p.SystemID) && !p.RecycledOn.HasValue && p.SystemID != 1))
        {
          kvp.RecycledOn = DatesAndTimes.Now;
          kvp.RecycledBy = requestorId;
        }

        // Recycled rows for wanted systems are restored instead of duplicated.
        foreach (TDSPrimary.UserSystemAccess kvp in db.UserSystemAccesses
                    .Where(p => p.UserID.Equals(userId)
                        && systemIds.Contains(p.SystemID) && p.RecycledOn.HasValue))
        {
          kvp.RecycledOn = null;
          kvp.RecycledBy = null;
        }

        // New rows are added only for systems where the user has no row at all, active or
        // recycled.
        foreach (
            var systemId in
                systemIds.Where(
                    p =>
                        !(from q in db.UserSystemAccesses
                          where q.UserID.Equals(userId)
                          select q.SystemID).Contains(p)))
        {
          db.UserSystemAccesses.Add(new TDSPrimary.UserSystemAccess
          {
            UserID = userId,
            SystemID = systemId,
            CreatedBy = requestorId,
            EditedBy = requestorId,
            CreatedOn = DatesAndTimes.Now,
            EditedOn = DatesAndTimes.Now
          });
        }

        await db.SaveChangesAsync();
      }
    }

    /// <summary>
    /// Adds to a list of the client system ids that a user is part of
    /// </summary>
    /// <param name="schoolId">The school of the user that the user belongs to</param>
    /// <param name="userId">The user to set the school details for</param>
    /// <param name="systemIds">The client systems to set the user for</param>
    /// <param name="requestorId">The user requesting the client systems object</param>
    public static async Task AddUserMemberClientSystemIds(int schoolId, int userId, int[] systemIds, int requestorId)
    {
      await DataAccessSecurity.CheckUserAccess(userId, requestorId);
      await DataAccessSecurity.CheckClientSystemAccess(systemIds, requestorId);

      foreach (int entry in systemIds)
      {
        await CheckClientSystemUserLimit(schoolId, entry, new int[] { userId }, requestorId);
      }

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Nothing is recycled here, because this method only grants access. System 1 is still
        // added to the set.
        systemIds = systemIds.Union(new[] { 1 }).ToArray();

        foreach (TDSPrimary.UserSystemAccess kvp in db.UserSystemAccesses
                    .Where(p => p.UserID.Equals(userId)
                        && systemIds.Contains(p.SystemID) && p.RecycledOn.HasValue))
        {
          kvp.RecycledOn = null;
          kvp.RecycledBy = null;
        }

        foreach (
            var systemId in
                systemIds.Where(
                    p =>
                        !(from q in db.UserSystemAccesses
                          where q.UserID.Equals(userId)
                          select q.SystemID).Contains(p)))
        {
          db.UserSystemAccesses.Add(new TDSPrimary.UserSystemAccess
          {
            UserID = userId,
            SystemID = systemId,
            CreatedBy = requestorId,
            EditedBy = requestorId,
            CreatedOn = DatesAndTimes.Now,
            EditedOn = DatesAndTimes.Now
          });
        }

        await db.SaveChangesAsync();
      }
    }

    /// <summary>
    /// sets a list of the client system ids that a user is part of
    /// </summary>
    /// <param name="schoolId">The school of the users</param>
    /// <param name="userSystemIds">A list of user ids and the client systems to set the user for</param>
    /// <param name="requestorId">The user requesting the client systems object</param>
    public static async Task SetUserMemberClientSystemIds(int schoolId, Dictionary<int, int[]> userSystemIds, int requestorId)
    {
      // Every user and system set is checked before any change is made. No user limit check is
      // done on this path.
      foreach (KeyValuePair<int, int[]> userSys in userSystemIds)
      {
        await DataAccessSecurity.CheckUserAccess(userSys.Key, requestorId);
        await DataAccessSecurity.CheckClientSystemAccess(userSys.Value, requestorId);
      }

      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        foreach (KeyValuePair<int, int[]> entry in userSystemIds)
        {
          // System 1 is never recycled, even when a user's list leaves it out.
          foreach (TDSPrimary.UserSystemAccess kvp in db.UserSystemAccesses
                      .Where(p => p.UserID.Equals(entry.Key)
                          && !entry.Value.Contains(p.SystemID) && !p.RecycledOn.HasValue && p.SystemID != 1))
          {
            kvp.RecycledOn = DatesAndTimes.Now;
            kvp.RecycledBy = requestorId;
          }

          foreach (TDSPrimary.UserSystemAccess kvp in db.UserSystemAccesses
                      .Where(p => p.UserID.Equals(entry.Key)
                          && entry.Value.Contains(p.SystemID) && p.RecycledOn.HasValue))
          {
            kvp.RecycledOn = null;
            kvp.RecycledBy = null;
          }

          foreach (var systemId in entry.Value.Where(p => !db.UserSystemAccesses.Where(q => q.UserID.Equals(entry.Key)).Select(q => q.SystemID).Contains(p)))
          {
            db.UserSystemAccesses.Add(new TDSPrimary.UserSystemAccess
            {
              UserID = entry.Key,
              SystemID = systemId,
              CreatedBy = requestorId,
              EditedBy = requestorId,
              CreatedOn = DatesAndTimes.Now,
              EditedOn = DatesAndTimes.Now
            });
          }
        }

        await db.SaveChangesAsync();
      }
    }

    /// <summary>
    /// Checks if adding a user to a system goes passed the clients system user limit
    /// </summary>
    /// <param name="schoolId">The school that owns the system being checked</param>
    /// <param name="clientSystemId">The client system being checked for a user limit</param>
    /// <param name="proposedUserIds">The users that are about to be added to the client system</param>
    /// <param name="requestorId">The user requesting the user limit check</param>
    public static async Task CheckClientSystemUserLimit(int schoolId, int clientSystemId, IEnumerable<int> proposedUserIds, int requestorId)
    {
      // An empty proposal can never exceed a limit, so no query is made.
      if (proposedUserIds.Count() == 0) return;

      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        //obtain the client system object
        TDSPrimary.ClientSystem system = db.ClientSystems.Where(p => p.ID.Equals(clientSystemId) && !p.RecycledOn.HasValue)
            .Include(a => a.ProductSubscriptions).First();

        // Uses the LicenceCount of the first non-recycled subscription of this school that has not
        // expired. Null or 0 means no limit.
        int? userLimit = system.ProductSubscriptions.FirstOrDefault(a => !a.RecycledOn.HasValue && a.SchoolID == schoolId && a.ExpiryDate > DatesAndTimes.Now)?.LicenceCount;

        if (userLimit.HasValue && userLimit.Value > 0)
        {
          // Proposed users are left out of the count so users who already have access are not
          // counted twice. For example, with a limit of 10 and 9 other active users, adding 1
          // gives 10 and is allowed, but adding 2 gives 11 and throws.
          TDSPrimary.UserSystemAccess[] appUsers = await db.UserSystemAccesses.Include(a => a.System).Where(a => !a.RecycledOn.HasValue && a.System.SchoolID == schoolId && !proposedUserIds.Contains(a.UserID) && a.SystemID == clientSystemId).ToArrayAsync();

          if (appUsers.Length + proposedUserIds.Count() > userLimit.Value)
          {
            throw new Exception($"You cannot assign more users for the product '{system.Name}' as your school has reached its user limit");
          }
        }
      }
    }
  }
}
