/*
 * Stores, reads and deletes the records behind SIF and LISS integrations: SIF applications with
 * their client systems and consumer sessions, SIF and LISS consumptions, their error logs, and the
 * timetable and student-option files an integration produces. Almost every public method runs a
 * DataAccessSecurity check first, opens its own short-lived TDSContext, and returns model wrappers
 * built from the entity rows. Saving a LISS consumption and the Intiate methods send text commands
 * to the integration Service Bus queue named by the ServiceBusQueue_Integration setting, in the
 * form provider:database:action:id. The GetAll methods do no access check and return every
 * matching row across schools. The file and reference-table cleanups run several deletes in a
 * fixed order on one context, and some of them log failures instead of throwing.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DataManagers;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.Dependency;
using ZenvaFen.Security;
using ZenvaFen.Session;
using ZenvaFen.Settings;
using LISSConsumption = SelteRia.Model.LISSConsumption;
using SIFConsumption = SelteRia.Model.SIFConsumption;
using LISSResolutionRule = SelteRia.Model.LISSResolutionRule;

namespace SelteRia.Business
{
    /// <summary>
    /// Provides methods for retrieving and managing integration-related data, including SIF applications,
    /// SIF and LISS consumptions, error logs, and related entities. Encapsulates data access, business rules, and validation logic
    /// for integration operations across supported providers.
    /// </summary>
    public class IntegrationData
    {
        /// <summary>
        /// Counts the registered SIF applications whose client system belongs to the school, once
        /// the requestor passes the school access check.
        /// </summary>
        public static async Task<int> GetSIFApplicationCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var result = 0;

            using (var db = new TDSContext())
            {
                // The count is done by the database through CountAsync, so no rows are loaded into
                // memory.
                result = await db.RegisteredApplications
                    .Where(p => p.ClientSystem.SchoolID.Equals(schoolId))
                    .Distinct()
                    .CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Loads one registered application by ID and wraps it. Returns null when no row has that
        /// ID, but only after the access check for that ID has passed.
        /// </summary>
        public static async Task<SIFIntegratedApplication?> GetSIFApplication(int id, int requestorId)
        {
            await DataAccessSecurity.CheckSIFApplicationAccess(id, requestorId);
            SIFIntegratedApplication? result = null;

            using (var db = new TDSContext())
            {
                RegisteredApplication? query = await db.RegisteredApplications
                    .Where(p => p.ID.Equals(id))
                    .FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new SIFIntegratedApplication(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Lists a school's registered applications, one page at a time when both paging values are
        /// given. If either value is null the whole list is returned.
        /// </summary>
        public static async Task<IEnumerable<SIFIntegratedApplication>> GetSIFApplications(int schoolId, int requestorId, int? pageIndex = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var result = new List<SIFIntegratedApplication>();
            using (var db = new TDSContext())
            {
                IQueryable<RegisteredApplication> query = db.RegisteredApplications.Where(p => p.ClientSystem.SchoolID.Equals(schoolId)).Distinct();
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // Pages are zero-based. For example, pageIndex 2 with pageSize 25 skips 50
                    // rows and takes the next 25. A negative product or size is passed straight to
                    // Skip and Take.
                    query = query.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value);
                }

                foreach (RegisteredApplication data in await query.ToArrayAsync())
                {
                    result.Add(new SIFIntegratedApplication(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an unsaved application with empty key and secret and ClientSystemID 0. The zero
        /// is what makes AddSIFApplication create a dedicated client system for it.
        /// </summary>
        public static SIFIntegratedApplication GetNewSIFApplication(int requestorId)
        {
            return new SIFIntegratedApplication(new RegisteredApplication { ApplicationKey = string.Empty, SharedSecret = string.Empty, ClientSystemID = 0 });
        }

        /// <summary>
        /// Adds a blank application for the school by passing the template from
        /// GetNewSIFApplication to the main insert overload.
        /// </summary>
        public static async Task<SIFIntegratedApplication?> AddSIFApplication(int schoolId, int requestorId)
        {
            return await AddSIFApplication(GetNewSIFApplication(requestorId), schoolId, requestorId);
        }

        /// <summary>
        /// Inserts one application. First it makes sure the application has a client system and,
        /// when a user is set, that the user belongs to that system. It then runs the security
        /// checks, saves, and returns a wrapper built from the saved row, which carries the new ID.
        /// </summary>
        public static async Task<SIFIntegratedApplication?> AddSIFApplication(SIFIntegratedApplication application, int schoolId, int requestorId)
        {
            // An ID above zero means the row already exists; such items must go through
            // UpdateSIFApplication instead.
            if (application.ID > 0)
            {
                throw new Exception("An existing SIF application cannot be inserted, it must be updated");
            }

            // If client system is not specified, then create a unique one
            if (application.ClientSystemID == 0)
            {
                // Creates a new client system only for this application. Its name is the
                // application key followed by a fresh GUID, so two applications with the same key
                // still get distinct system names. The saved system's ID is written back onto the
                // application.
                var cSystem = await ClientSystemData.GetNewClientSystem(requestorId);
                cSystem.Name = application.ApplicationKey + Guid.NewGuid();
                cSystem.AuthenticationToken = Guid.NewGuid(); // Unique authentication token otherwise client system won't save
                cSystem.ReadSinglePermissions = 4611686018427387902L; // full access
                cSystem.ReadMultiPermissions = 4611686018427387902L; // full access
                cSystem.ReadAdminPermissions = 4611686018427387902L; // full access
                cSystem.WriteSinglePermissions = 4611686018427387902L; // full access
                cSystem.WriteMultiPermissions = 4611686018427387902L; // full access
                cSystem.WriteAdminPermissions = 4611686018427387902L; // full access
                cSystem.Description = "External SIF Consumer used to read school data from the TDS";
                cSystem = await ClientSystemData.AddClientSystem(cSystem, schoolId, requestorId);
                application.ClientSystemID = cSystem.ID;
            }

            // A UserID of 0 is turned into null here, so the HasValue check further down skips the
            // user access check and the column is stored as null.
            application.UserID = application.UserID == 0 ? null : application.UserID;
            if (application.UserID > 0)
            {
                IEnumerable<int> systemIds = await ClientSystemData.GetUserMemberClientSystemIds((int)application.UserID, requestorId);
                // When the user is not yet a member of the target client system, the current
                // membership list is read, the system is appended, and the whole list is written
                // back. Existing memberships are kept.
                if (systemIds.Where(p => p.Equals(application.ClientSystemID)).Count() == 0)
                {
                    List<int> ids = [];
                    ids.AddRange(systemIds);
                    ids.Add(application.ClientSystemID);
                    // The membership is written before the CheckClientSystemAccess and
                    // CheckUserAccess calls below run.
                    await ClientSystemData.SetUserMemberClientSystemIds(schoolId, (int)application.UserID, ids.ToArray(), requestorId);
                }
            }
            // Security check
            await DataAccessSecurity.CheckClientSystemAccess(application.ClientSystemID, requestorId);
            if (application.UserID.HasValue)
            {
                await DataAccessSecurity.CheckUserAccess((long)application.UserID, requestorId);
            }

            // Database insert
            using (var db = new TDSContext())
            {
                // ApplicationData supplies the entity that is added. Once SaveChangesAsync
                // returns, the database-generated ID is on that same instance, and that instance
                // is what gets re-wrapped.
                RegisteredApplication data = application.ApplicationData;
                db.RegisteredApplications.Add(data);
                await db.SaveChangesAsync();
                application = new SIFIntegratedApplication(data);
            }

            return application;
        }

        /// <summary>
        /// Inserts each application in turn through the single-item overload, and so opens one
        /// context per item. If an item throws, the ones before it stay saved and the rest are not
        /// tried.
        /// </summary>
        public static async Task<IEnumerable<SIFIntegratedApplication>> AddSIFApplication(IEnumerable<SIFIntegratedApplication> applications, int schoolId, int requestorId)
        {
            List<SIFIntegratedApplication> result = new();
            foreach (SIFIntegratedApplication item in applications)
                result.Add(await AddSIFApplication(item, schoolId, requestorId));
            return result;
        }

        /// <summary>
        /// Updates key, secret, client system and user of an existing application. It gives the
        /// application a dedicated client system when none is set and adds the user to that system,
        /// in the same way as the insert path.
        /// </summary>
        public static async Task<SIFIntegratedApplication?> UpdateSIFApplication(SIFIntegratedApplication application, int schoolId, int requestorId)
        {
            // Security check
            await DataAccessSecurity.CheckSIFApplicationAccess(application.ID, requestorId);

            // An ID of zero or less means the application has never been saved, so it cannot be
            // updated.
            if (application.ID <= 0)
            {
                throw new Exception("A new SIF application cannot be updated, it must be updated");
            }

            // If client system is not specified, then create a unique one
            if (application.ClientSystemID == 0)
            {
                // Same client-system creation as in AddSIFApplication, except that no Description
                // is set here.
                var cSystem = await ClientSystemData.GetNewClientSystem(requestorId);
                cSystem.Name = application.ApplicationKey + Guid.NewGuid();
                cSystem.AuthenticationToken = Guid.NewGuid(); // Unique authentication token otherwise client system won't save
                cSystem.ReadSinglePermissions = 4611686018427387902L; // full access
                cSystem.ReadMultiPermissions = 4611686018427387902L; // full access
                cSystem.ReadAdminPermissions = 4611686018427387902L; // full access
                cSystem.WriteSinglePermissions = 4611686018427387902L; // full access
                cSystem.WriteMultiPermissions = 4611686018427387902L; // full access
                cSystem.WriteAdminPermissions = 4611686018427387902L; // full access
                cSystem = await ClientSystemData.AddClientSystem(cSystem, schoolId, requestorId);
                application.ClientSystemID = cSystem.ID;
            }

            if (application.UserID > 0)
            {
                IEnumerable<int> systemIds = await ClientSystemData.GetUserMemberClientSystemIds((int)application.UserID, requestorId);
                if (systemIds.Where(p => p.Equals(application.ClientSystemID)).Count() == 0)
                {
                    List<int> ids = [];
                    ids.AddRange(systemIds);
                    ids.Add(application.ClientSystemID);
                    await ClientSystemData.SetUserMemberClientSystemIds(schoolId, (int)application.UserID, ids.ToArray(), requestorId);
                }
            }

            // Security check
            await DataAccessSecurity.CheckClientSystemAccess(application.ClientSystemID, requestorId);
            if (application.UserID.HasValue)
            {
                await DataAccessSecurity.CheckUserAccess((long)application.UserID, requestorId);
            }

            // Database update
            using (var db = new TDSContext())
            {
                // The first query counts matching rows to detect a missing application; the second
                // query, after this check, loads the row itself.
                IQueryable<RegisteredApplication> query = db.RegisteredApplications.Where(p => p.ID.Equals(application.ID));
                if (query.Count() == 0)
                {
                    throw new Exception("Cound not find the given SIF integration");
                }

                // Take(1) keeps Single from throwing when more than one row matches. In practice
                // the match is by ID, so at most one row is expected.
                RegisteredApplication data = query.Take(1).Single();

                // Each consumer session found on the application gets an empty authentication
                // token. Sessions opened under the old key or secret therefore stop working once
                // this saves.
                foreach (ConsumerSession session in data.ConsumerSessions)
                {
                    session.AuthenticationToken = Guid.Empty; // Deactivate all authenication tokens
                }

                data.ApplicationKey = application.ApplicationKey;
                data.SharedSecret = application.SharedSecret;
                data.ClientSystemID = application.ClientSystemID;
                // Zero is stored as null here as well, matching the insert path.
                data.UserID = application.UserID == 0 ? null : application.UserID;
                await db.SaveChangesAsync();
                application = new SIFIntegratedApplication(data);
            }

            return application;
        }

        /// <summary>
        /// Updates each application through the single-item overload, in order, with a separate
        /// context and save for each. Items before a failing one stay saved.
        /// </summary>
        public static async Task<IEnumerable<SIFIntegratedApplication>> UpdateSIFApplication(IEnumerable<SIFIntegratedApplication> applications, int schoolId, int requestorId)
        {
            List<SIFIntegratedApplication> result = new();
            foreach (SIFIntegratedApplication item in applications)
                result.Add(await UpdateSIFApplication(item, schoolId, requestorId));
            return result;
        }

        /// <summary>
        /// Deletes the application with this ID. A missing row is not an error: RemoveRange just
        /// gets an empty set.
        /// </summary>
        public static async Task DeleteSIFApplication(int id, int requestorId)
        {
            // Security check
            await DataAccessSecurity.CheckSIFApplicationAccess(id, requestorId);

            // Database delete
            using (var db = new TDSContext())
            {
                // The Where query is run to load the matching rows, and RemoveRange marks them as
                // deleted; SaveChangesAsync then removes them.
                db.RegisteredApplications.RemoveRange(db.RegisteredApplications.Where(p => p.ID.Equals(id)));
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// The consumer sessions of the application with that key, each with the last time one of its queues was
        /// accessed.
        /// </summary>
        public static async Task<IEnumerable<SIFApplicationSession>> GetSIFApplicationSessions(string applicationKey, int requestorId)
        {
            using (var db = new TDSContext())
            {
                // For each session, Max over queue access times is cast to DateTime? so that a
                // session with no queues gives null rather than failing on an empty set.
                var sessions = await db.ConsumerSessions
                    .Where(p => p.ApplicationKey == applicationKey)
                    .Select(p => new { Session = p, LastAccess = p.SystemQueues.Max(q => (DateTime?)q.AccessedOn) })
                    .ToArrayAsync();

                // Security check
                await DataAccessSecurity.CheckSIFApplicationSessionAccess(sessions.Select(a => a.Session.ID), requestorId);

                // The access check above needs the session IDs, so it can only run after the
                // query. On that path no data is returned unless the check passes.
                return sessions.Select(a => new SIFApplicationSession(a.Session, a.LastAccess)).ToArray();
            }
        }

        /// <summary>
        /// Deletes the consumer sessions with the given IDs in one save, once the requestor passes
        /// the access check for all of them. IDs that match no row are ignored.
        /// </summary>
        public static async Task DeleteSIFApplicationSessions(long[] ids, int requestorId)
        {
            // Security check
            await DataAccessSecurity.CheckSIFApplicationSessionAccess(ids, requestorId);

            // Database delete
            using (var db = new TDSContext())
            {
                // ids.Contains is turned into an SQL IN list, so all of the sessions are selected
                // in a single query.
                db.ConsumerSessions.RemoveRange(db.ConsumerSessions.Where(p => ids.Contains(p.ID)));
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Counts the school's SIF consumptions in the database after the school access check.
        /// </summary>
        public static async Task<int> GetSIFConsumptionCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var result = 0;

            using var db = new TDSContext();
            result = await db.SIFConsumptions
                .Where(p => p.SchoolID.Equals(schoolId))
                .Distinct()
                .CountAsync();

            return result;
        }

        /// <summary>
        /// Returns the wrapped SIF consumption with this ID, or null when none exists, once the
        /// consumption access check passes.
        /// </summary>
        public static async Task<SIFConsumption?> GetSIFConsumption(int id, int requestorId)
        {
            await DataAccessSecurity.CheckSIFConsumptionAccess(id, requestorId);
            SIFConsumption? result = null;

            using (var db = new TDSContext())
            {
                SelteRia.DBData.Primary.Model.SIFConsumption? query = await db.SIFConsumptions
                    .Where(p => p.ID.Equals(id))
                    .FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new SIFConsumption(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Pages through a school's SIF consumptions with the same zero-based Skip and Take rule as
        /// GetSIFApplications. Without both paging values every row is returned.
        /// IntiateImmediateSyncAllIntegrations calls it without paging.
        /// </summary>
        public static async Task<IEnumerable<SIFConsumption>> GetSIFConsumptions(int schoolId, int requestorId, int? pageIndex = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var result = new List<SIFConsumption>();
            using (var db = new TDSContext())
            {
                IQueryable<SelteRia.DBData.Primary.Model.SIFConsumption> query = db.SIFConsumptions.Where(p => p.SchoolID.Equals(schoolId)).Distinct();
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    query = query.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value);
                }

                foreach (SelteRia.DBData.Primary.Model.SIFConsumption data in await query.ToArrayAsync())
                {
                    result.Add(new SIFConsumption(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the SIF consumptions of all schools that are marked active.
        /// </summary>
        public static async Task<IEnumerable<SIFConsumption>> GetAllSIFConsumptions()
        {
            // Security note: This method is not called as a direct service, but rather a secure
            // service passes the SchoolID to only create a client for consumptions from that 
            // particular school
            var result = new List<SIFConsumption>();
            using (var db = new TDSContext())
            {
                // Active == true leaves out rows that are false and, if the column allows it, rows
                // that are null.
                foreach (SelteRia.DBData.Primary.Model.SIFConsumption data in await db.SIFConsumptions.Where(a => a.Active == true).Distinct().ToArrayAsync())
                {
                    result.Add(new SIFConsumption(data));
                }
            }

            return result;
        }

        public static async Task<IEnumerable<SIFConsumption>> GetAllImmediateSIFConsumptions()
        {
            // Security note: This method is not called as a direct service, but rather a secure
            // service passes the SchoolID to only create a client for consumptions from that 
            // particular school
            var result = new List<SIFConsumption>();
            using (var db = new TDSContext())
            {
                // Only consumptions flagged for immediate sync are returned, from every school.
                foreach (SelteRia.DBData.Primary.Model.SIFConsumption data in await db.SIFConsumptions.Where(a => a.ImmediateSync == true).Distinct().ToArrayAsync())
                {
                    result.Add(new SIFConsumption(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Template for a new SIF consumption. SchoolID is null here and is set by
        /// AddSIFConsumption, and no object types are selected (0).
        /// </summary>
        public static SIFConsumption GetNewSIFConsumption(int requestorId)
        {
            return new SIFConsumption(new SelteRia.DBData.Primary.Model.SIFConsumption
            {
                Name = "New SIF Provider",
                SchoolID = null,
                ApplicationKey = string.Empty,
                SharedSecret = string.Empty,
                UserToken = null,
                EnvironmentToken = string.Empty,
                SessionToken = string.Empty,
                ObjectTypes = 0,
                CampusID = 0,    // Main campus
                TermDatesID = null
            });
        }

        /// <summary>
        /// Inserts the blank template from GetNewSIFConsumption for the school.
        /// </summary>
        public static async Task<SIFConsumption> AddSIFConsumption(int schoolId, int requestorId)
        {
            return await AddSIFConsumption(GetNewSIFConsumption(requestorId), schoolId, requestorId);
        }

        /// <summary>
        /// Inserts one SIF consumption under the given school after the school access check. It
        /// returns a wrapper built from the saved entity, which carries the new ID.
        /// </summary>
        public static async Task<SIFConsumption> AddSIFConsumption(SIFConsumption consumption, int schoolId, int requestorId)
        {
            if (consumption.ID > 0)
            {
                throw new Exception("An existing SIF consumption cannot be inserted, it must be updated");
            }

            // Security check
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // Database insert
            using (var db = new TDSContext())
            {
                // Any school ID already on the item is overwritten, so the row always belongs to
                // the school that was access-checked.
                SelteRia.DBData.Primary.Model.SIFConsumption data = consumption.SIFConsumptionData;
                data.SchoolID = schoolId;
                // If no auth mode was chosen, BASIC is stored. UpdateSIFConsumption applies the
                // same default.
                data.AuthMode ??= "BASIC";
                db.SIFConsumptions.Add(data);
                await db.SaveChangesAsync();
                consumption = new SIFConsumption(data);
            }

            return consumption;
        }

        /// <summary>
        /// Inserts each consumption through the single-item overload, in order. Each item gets its
        /// own context and save.
        /// </summary>
        public static async Task<IEnumerable<SIFConsumption>> AddSIFConsumption(IEnumerable<SIFConsumption> consumptions, int schoolId, int requestorId)
        {
            List<SIFConsumption> result = new();
            foreach (SIFConsumption item in consumptions)
                result.Add(await AddSIFConsumption(item, schoolId, requestorId));
            return result;
        }

        /// <summary>
        /// Wraps the single consumption in an array and returns the one result of the batch update.
        /// </summary>
        public static async Task<SIFConsumption> UpdateSIFConsumption(SIFConsumption consumption, int requestorId)
        {
            return (await UpdateSIFConsumption(new[] { consumption }, requestorId)).First();
        }

        /// <summary>
        /// Updates a batch of SIF consumptions. All IDs are access-checked in one call first, then
        /// each row is loaded and overwritten field by field, and everything is committed with one
        /// save at the end.
        /// </summary>
        public static async Task<IEnumerable<SIFConsumption>> UpdateSIFConsumption(IEnumerable<SIFConsumption> consumptions, int requestorId)
        {
            // Security check
            await DataAccessSecurity.CheckSIFConsumptionAccess(consumptions.Select(a => a.ID).ToArray(), requestorId);

            // Database update
            var result = new List<SIFConsumption>();
            using var db = new TDSContext();
            foreach (SIFConsumption consumption in consumptions)
            {
                // This throws before SaveChangesAsync, so one unsaved item anywhere in the batch
                // cancels the whole batch, including the items before it.
                if (consumption.ID <= 0)
                {
                    throw new Exception("A new SIF consumption cannot be updated, it must be updated");
                }

                // First() throws InvalidOperationException when the ID has no row; because of the
                // single save, that also leaves the whole batch unsaved.
                SelteRia.DBData.Primary.Model.SIFConsumption data = db.SIFConsumptions.Where(p => p.ID.Equals(consumption.ID)).First();
                data.Name = consumption.Name;
                data.ProviderURL = consumption.ProviderURL;
                data.ApplicationKey = consumption.ApplicationKey;
                data.SharedSecret = consumption.SharedSecret;
                data.UserToken = consumption.UserToken;
                data.EnvironmentToken = consumption.EnvironmentToken;
                data.SessionToken = consumption.SessionToken;
                data.ObjectTypes = consumption.ObjectTypes;
                data.ImmediateSync = consumption.ImmediateSync;
                // LastSync is always set to the current time on update; it is not taken from the
                // incoming item.
                data.LastSync = DatesAndTimes.Now;
                data.SyncAtTime = consumption.SyncAtTime;
                data.AuthMode = consumption.AuthMode ?? "BASIC";
                data.UseAdvisory = consumption.UseAdvisory;
                data.TT_FileID = consumption.TT_FileID;
                data.Active = consumption.Active;
                data.CampusID = consumption.CampusID;
                data.TermDatesID = consumption.TermDatesID;
                result.Add(new SIFConsumption(data));
            }

            // The returned wrappers are built before this save. They reflect the assigned values,
            // but not anything the database itself produces during the save.
            await db.SaveChangesAsync();
            return result;
        }

        /// <summary>
        /// Deletes the SIF consumption with this ID after the access check. It only removes that
        /// row; TT_FileID is not touched here.
        /// </summary>
        public static async Task DeleteSIFConsumption(int id, int requestorId)
        {
            // Security check
            await DataAccessSecurity.CheckSIFConsumptionAccess(id, requestorId);

            // Database delete
            using var db = new TDSContext();
            db.SIFConsumptions.RemoveRange(db.SIFConsumptions.Where(p => p.ID.Equals(id)));
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the member names of the SyncObjectTypes enum, in declaration order, for use as
        /// the list of object types that can be selected.
        /// </summary>
        public static IEnumerable<string> GetSIFConsumptionObjects()
        {
            return Enum.GetNames(typeof(SIFConsumption.SyncObjectTypes));
        }

        #region LISS Data

        /// <summary>
        /// Counts the school's LISS consumptions in the database after the school access check.
        /// </summary>
        public static async Task<int> GetLISSConsumptionCount(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var result = 0;

            using var db = new TDSContext();
            result = await db.LISSConsumptions
                .Where(p => p.SchoolID.Equals(schoolId))
                .Distinct()
                .CountAsync();

            return result;
        }

        /// <summary>
        /// Loads one LISS consumption, or returns null when none exists. A null Status is shown as
        /// Unknown.
        /// </summary>
        public static async Task<LISSConsumption?> GetLISSConsumption(int id, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(id, requestorId);
            LISSConsumption? result = null;

            using (var db = new TDSContext())
            {
                SelteRia.DBData.Primary.Model.LISSConsumption? query = await db.LISSConsumptions
                    .Where(p => p.ID.Equals(id))
                    .FirstOrDefaultAsync();
                if (query != null)
                {
                    // Status is filled in only on the tracked entity, and the context is disposed
                    // without saving, so the database row keeps its null.
                    if (query.Status == null)
                    {
                        query.Status = SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus.Unknown;
                    }

                    result = new LISSConsumption(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Pages through a school's LISS consumptions with zero-based Skip and Take when both
        /// values are given. A null Status is filled with Unknown on each returned item only.
        /// </summary>
        public static async Task<IEnumerable<LISSConsumption>> GetLISSConsumptions(int schoolId, int requestorId, int? pageIndex = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var result = new List<LISSConsumption>();
            using (var db = new TDSContext())
            {
                IQueryable<SelteRia.DBData.Primary.Model.LISSConsumption> query = db.LISSConsumptions.Where(p => p.SchoolID.Equals(schoolId)).Distinct();
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    query = query.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value);
                }

                foreach (SelteRia.DBData.Primary.Model.LISSConsumption data in await query.ToArrayAsync())
                {
                    // Apply data guard against null values
                    if (data.Status == null)
                    {
                        // In-memory default only. Nothing is saved in this method, so the stored
                        // value stays null.
                        data.Status = SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus.Unknown;
                    }

                    result.Add(new LISSConsumption(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns active LISS consumptions from all schools, with a null Status shown as Unknown.
        /// </summary>
        public static async Task<IEnumerable<LISSConsumption>> GetAllLISSConsumptions()
        {
            // Security note: This method is not called as a direct service, but rather a secure
            // service passes the SchoolID to only create a client for consumptions from that 
            // particular school
            var result = new List<LISSConsumption>();
            using (var db = new TDSContext())
            {
                foreach (SelteRia.DBData.Primary.Model.LISSConsumption data in await db.LISSConsumptions.Where(a => a.Active == true).Distinct().ToArrayAsync())
                {
                    // Apply data guard against null values
                    if (data.Status == null)
                    {
                        data.Status = SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus.Unknown;
                    }

                    result.Add(new LISSConsumption(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns every LISS consumption, across schools, that has RunValidation set. A null
        /// Status is shown as Unknown.
        /// </summary>
        public static async Task<IEnumerable<LISSConsumption>> GetAllLISSConsumptionsToValidate()
        {
            // Security note: This method is not called as a direct service, but rather a secure
            // service passes the SchoolID to only create a client for consumptions from that 
            // particular school
            var result = new List<LISSConsumption>();
            using (var db = new TDSContext())
            {
                foreach (SelteRia.DBData.Primary.Model.LISSConsumption data in await db.LISSConsumptions.Where(p => p.RunValidation).Distinct().ToArrayAsync())
                {
                    // Apply data guard against null values
                    if (data.Status == null)
                    {
                        data.Status = SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus.Unknown;
                    }

                    result.Add(new LISSConsumption(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns every LISS consumption, across schools, flagged for immediate sync. A null
        /// Status is shown as Unknown.
        /// </summary>
        public static async Task<IEnumerable<LISSConsumption>> GetAllImmediateLISSConsumptions()
        {
            // Security note: This method is not called as a direct service, but rather a secure
            // service passes the SchoolID to only create a client for consumptions from that 
            // particular school
            var result = new List<LISSConsumption>();
            using (var db = new TDSContext())
            {
                foreach (SelteRia.DBData.Primary.Model.LISSConsumption data in await db.LISSConsumptions.Where(p => p.ImmediateSync).Distinct().ToArrayAsync())
                {
                    // Apply data guard against null values
                    if (data.Status == null)
                    {
                        data.Status = SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus.Unknown;
                    }

                    result.Add(new LISSConsumption(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Template for a new LISS consumption. It uses empty strings for the connection details,
        /// today's date for both timetable dates, and the requestor as creator and editor. SchoolID
        /// 0 is replaced by the school ID in AddLISSConsumption.
        /// </summary>
        public static LISSConsumption GetNewLISSConsumption(int requestorId)
        {
            return new LISSConsumption(new SelteRia.DBData.Primary.Model.LISSConsumption
            {
                SchoolID = 0,
                SchoolName = string.Empty,
                ProviderURL = string.Empty,
                UserName = string.Empty,
                Password = string.Empty,
                UserAgent = "DalriRiaCloud/3.0",
                ClientId = string.Empty,
                ClientSecret = string.Empty,
                Schema = "",
                TT_StartDate = DatesAndTimes.Now,
                TT_EndDate = DatesAndTimes.Now,
                DO_Horizon = 0,
                DO_PastHorizon = 0,
                CampusID = null,
                TermDatesID = null,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                Status = SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus.Unknown
            });
        }

        /// <summary>
        /// Inserts one LISS consumption by passing a one-element array to the batch insert and
        /// returning the single result.
        /// </summary>
        public static async Task<LISSConsumption> AddLISSConsumption(LISSConsumption consumption, int schoolId, int requestorId)
        {
            return (await AddLISSConsumption(new[] { consumption }, schoolId, requestorId)).First();
        }

        /// <summary>
        /// Inserts a batch of LISS consumptions under one school with a single save. After saving,
        /// it sends a TtStructure message for each new ID and writes one add-log entry for the
        /// batch.
        /// </summary>
        public static async Task<IEnumerable<LISSConsumption>> AddLISSConsumption(IEnumerable<LISSConsumption> consumptions, int schoolId, int requestorId)
        {
            // Security check
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // Database insert
            var result = new List<LISSConsumption>();
            // The database name is read from the current session's claims. It goes into every
            // queue message so the receiver knows which database the consumption lives in.
            string dbName = SessionAccess.GetClaim("Database");
            using (var db = new TDSContext())
            {
                foreach (LISSConsumption item in consumptions)
                {
                    // An item that already has an ID throws before the save, so nothing in the
                    // batch is inserted.
                    if (item.ID > 0)
                    {
                        throw new Exception("An existing LISS consumption cannot be inserted, it must be updated");
                    }

                    // The wrapper is created before the save, so its ID is still unset here;
                    // RefreshIds is called below before item.ID is used.
                    SelteRia.DBData.Primary.Model.LISSConsumption data = item.LISSConsumptionData;
                    data.SchoolID = schoolId;
                    db.LISSConsumptions.Add(data);
                    result.Add(new LISSConsumption(data));
                }

                // The rows are committed before any message is sent. If a send fails later, the
                // inserted rows stay.
                await db.SaveChangesAsync();

                foreach (LISSConsumption item in result)
                {
                    item.RefreshIds();
                    string queueName = Settings.GetSetting("ServiceBusQueue_Integration", "");
                    // For example, database "schoolA" and new ID 12 give the message
                    // LISS:schoolA:TtStructure:12.
                    await ServiceBus.SendMessage(queueName, $"LISS:{dbName}:TtStructure:{item.ID}");
                }

                // The whole result array is passed to a single Log.MultiLog call, with ID used in
                // each name position.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.LissConsumption, nameof(LISSConsumption.ID), null, nameof(LISSConsumption.ID), nameof(LISSConsumption.ID), result.ToArray(), requestorId);
            }

            return result;
        }

        /// <summary>
        /// Updates one LISS consumption through the batch overload and returns the single result.
        /// </summary>
        public static async Task<LISSConsumption> UpdateLISSConsumption(LISSConsumption consumption, int requestorId)
        {
            return (await UpdateLISSConsumption(new[] { consumption }, requestorId)).First();
        }

        /// <summary>
        /// Updates a batch of LISS consumptions. For each item it records a typed change set of the
        /// listed fields, fills a null Status, and may queue a TtStructure message. After the loop
        /// it writes the change log and saves once.
        /// </summary>
        public static async Task<IEnumerable<LISSConsumption>> UpdateLISSConsumption(IEnumerable<LISSConsumption> consumptions, int requestorId)
        {
            // Security check
            await DataAccessSecurity.CheckLissConsumptionAccess(consumptions.Select(a => a.ID).ToArray(), requestorId);

            // Database update
            var result = new List<LISSConsumption>();
            // Taken from the session once, for use in every TtStructure message sent in the loop.
            string dbName = SessionAccess.GetClaim("Database");
            using (var db = new TDSContext())
            {
                // Gathers one change set per item, so that all edits are logged together after the
                // loop.
                var logs = new TypedLogChangeSetCollection<LISSConsumption>();
                foreach (LISSConsumption item in consumptions)
                {
                    if (item.ID <= 0)
                    {
                        throw new Exception("A new LISS consumption cannot be updated, it must be updated");
                    }

                    SelteRia.DBData.Primary.Model.LISSConsumption data = db.LISSConsumptions.Where(p => p.ID.Equals(item.ID)).First();

                    item.EditedOn = DatesAndTimes.Now;
                    // EditedOn is stamped on the incoming item before the change set is built, so
                    // the EditedOn entry below sees the new time.
                    var changeSet = new TypedLogChangeSet<LISSConsumption>(item.ID, item.ID.ToString(), item.ID.ToString(), item);

                    // Each LoggedChange call gets the stored row, the incoming item and a property
                    // name. Only the fields listed here are passed; fields such as Status and
                    // UserAgent are not in the list.
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.SchoolName));
                    // A second name is given where the model property is spelled differently from
                    // the entity column, as with ProviderUrl and ProviderURL.
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.ProviderURL), nameof(LISSConsumption.ProviderUrl));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.UserName));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.Password));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.ImmediateSync));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.SyncAtTime));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.LastSync));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.EditedOn));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.EditedBy));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.Active));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.Schema));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.SyncFailed));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.RunValidation));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.DO_Horizon));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.DO_PastHorizon));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.CampusID));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.TermDatesID));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.TtStructure));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.TargetSyncDate));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.IsTtStructureSupported));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.TT_StartDate));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.TT_EndDate));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.Compass_StartDate));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.Compass_EndDate));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.ClientId));
                    changeSet.LoggedChange(data, item, nameof(SelteRia.DBData.Primary.Model.LISSConsumption.ClientSecret));
                    logs.Add(changeSet);

                    // If Status is null on the tracked row it is set to Unknown, and that value is
                    // saved by the SaveChangesAsync call after the loop.
                    if (data.Status == null)
                    {
                        data.Status = SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus.Unknown;
                    }

                    result.Add(new LISSConsumption(data));
                    // The message is sent unless IsTtStructureSupported is explicitly false; true
                    // and null both send it. Sending happens inside the loop, before the save, so
                    // messages can go out even when the save fails.
                    if (item.IsTtStructureSupported.GetValueOrDefault() || !item.IsTtStructureSupported.HasValue)
                    {
                        string queueName = Settings.GetSetting("ServiceBusQueue_Integration", "");
                        await ServiceBus.SendMessage(queueName, $"LISS:{dbName}:TtStructure:{item.ID}");
                    }
                }

                // The log write gets the same context and runs before SaveChangesAsync.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.LissConsumption, null, null, logs, requestorId, db);
                await db.SaveChangesAsync();
            }

            return result;
        }

        /// <summary>
        /// Sets only the Status of one LISS consumption and saves it, after the access check.
        /// </summary>
        public static async Task UpdateLISSConsumptionStatus(int consumptionId, int requestorId, SelteRia.DBData.Primary.Model.LISSConsumption.ProviderStatus status)
        {
            // Security check
            await DataAccessSecurity.CheckLissConsumptionAccess(consumptionId, requestorId);

            // Database update
            using var db = new TDSContext();
            SelteRia.DBData.Primary.Model.LISSConsumption? consumption = await db.LISSConsumptions.FirstOrDefaultAsync(c => c.ID == consumptionId);
            if (consumption != null)
            {
                consumption.Status = status;
                await db.SaveChangesAsync();
            }
            else
            {
                // Thrown when the consumption does not exist, so a bad ID is not silently ignored.
                throw new KeyNotFoundException($"LISSConsumption with Id {consumptionId} not found.");
            }
        }

        /// <summary>
        /// Deletes one LISS consumption and records the deleted rows in the log.
        /// </summary>
        public static async Task DeleteLISSConsumption(int id, int requestorId)
        {
            // Security check
            await DataAccessSecurity.CheckLissConsumptionAccess(id, requestorId);

            // Database delete
            using var db = new TDSContext();
            IQueryable<SelteRia.DBData.Primary.Model.LISSConsumption> data = db.LISSConsumptions.Where(p => p.ID.Equals(id));
            db.LISSConsumptions.RemoveRange(data);

            // data is still a query, and ToArray runs it here. Because the delete is not yet
            // saved, the rows still exist and are what gets logged. Moving this after
            // SaveChangesAsync would log an empty array.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.LissConsumption, "ID", null, "ID", "ID", data.ToArray(), requestorId);
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Emails a LISS validation summary to every user of the consumption's school who has the
        /// Global Administrator role. The body and title come from whether any validations failed.
        /// </summary>
        public static async Task SendLISSIntegrationFaileddNotification(
                LISSConsumption consumption,
                LISSResolutionRule[] failedValidations,
                string emailSubject,
                int requestorId)
        {
            // UserData.GetUserList is called with the consumption's school and the value 1. Only
            // users whose Roles include Global Administrator are kept; if none do, the recipient
            // array is empty.
            SelteRia.Model.User[] usersToReceiveEmail = (await UserData.GetUserList(consumption.SchoolID, 1))
                .Where(a => a.Roles.Contains("Global Administrator")).ToArray();

            string messageContent = ProcessNotification(consumption, failedValidations);
            // An empty failure array gives the title "LISS Validation Completed" and the success
            // body; any failure gives "LISS Validation Failed".
            string mailTitle = failedValidations.Any() ?
                "LISS Validation Failed" :
                "LISS Validation Completed";

            await Emailing.SendGenericEmailTemplate(
                "DalriRia " + emailSubject,
                mailTitle,
                messageContent,
                usersToReceiveEmail,
                new[] { DistributionType.TDS, DistributionType.Email }
            );
        }

        /// <summary>
        /// Builds the HTML body. When there are failures, it lists each failed rule's name and the
        /// steps to resolve them; otherwise it shows a single success line with the provider URL.
        /// </summary>
        private static string ProcessNotification(LISSConsumption consumption, LISSResolutionRule[] failedValidations)
        {
            StringBuilder notificationContentBuilder = new();

            if (failedValidations.Any())
            {
                // The pattern removes every run of four or more whitespace characters, which
                // strips the raw string's line breaks and indentation while keeping single spaces
                // between words. Any such run inside an inserted value is removed too.
                notificationContentBuilder.Append(Regex.Replace($"""
                    <table style="text-align:left">
                        <tr>
                            <td valign="top" width="30" style="padding:0"><img src="cid:cross.png" width="20" height="20" style="width: 20px; height: 20px" /></td>
                            <td style="color: #a00000;word-break:break-word;">LISS validation failed for consumer with the provider url: {consumption.ProviderUrl}</td>
                        </tr>
                        <tr>
                            <td></td>
                            <td style="padding:0">
                                <ol style="padding-left:20px">
                                    {failedValidations.Aggregate("", (x, y) => x = x + "<li>" + y.Name + "</li>")}
                                </ol><br />
                                Please complete the following steps:
                                <ol style="padding-left:20px">
                                    <li>Log in to the Management Portal</li>
                                    <li>Go to [6] SIF/LISS Integrations</li>
                                    <li>Edit the respective LISS provider</li>
                                    <li>Click on the button Fix Validation Errors from the Integration Details Dialog</li>
                                    <li>Select appropriate resolution rules for all failed validation and click Save</li>
                                    <li>Either click Validation or run Sync</li>
                                </ol><br />
                            </td>
                        </tr>
                    </table>
                    """, @"\s{4,}", ""));
            }
            else
            {
                // Success layout: a tick image referenced by content ID and a green line with the
                // provider URL. The same whitespace collapsing is applied.
                notificationContentBuilder.Append(Regex.Replace($"""
                        <table style="text-align:left">
                            <tr>
                                <td valign="top" width="30" style="padding:0"><img src="cid:tick.png" width="20" height="20" style="width: 20px; height: 20px" /></td>
                                <td style="color: #00a000;word-break:break-word;">LISS validation was successful for consumer with the provider url: {consumption.ProviderUrl}</td>
                            </tr>
                        </table>
                        <br />
                    """, @"\s{4,}", ""));
            }


            return notificationContentBuilder.ToString();
        }
        #endregion

        #region Error Logs
        /// <summary>
        /// Counts the SIF error log rows for one consumption after the consumption access check.
        /// </summary>
        public static async Task<int> GetSIFErrorLogCount(int consumptionId, int requestorId)
        {
            // Security check
            // Using the SIF Consumption as a security check since error logs are tied to consumptions which in 
            // turn requires a server connection which must have a clientsystem
            await DataAccessSecurity.CheckSIFConsumptionAccess(consumptionId, requestorId);
            var result = 0;

            using (var db = new TDSContext())
            {
                result = await db.ErrorLogs
                    .Where(p => p.ConsumptionId.Equals(consumptionId))
                    .CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns a consumption's SIF error logs newest first, so page 0 holds the most recent
        /// entries. Paging applies only when both values are given.
        /// </summary>
        public static async Task<IEnumerable<SIFErrorLog>> GetSIFErrorLogs(int consumptionId, int requestorId, int? pageIndex = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckSIFConsumptionAccess(consumptionId, requestorId);
            var result = new List<SIFErrorLog>();
            using (var db = new TDSContext())
            {
                // The ordering is applied before Skip and Take, so pages follow date order.
                // Without it, page contents would not be stable from one call to the next.
                IQueryable<ErrorLog> query = db.ErrorLogs.Where(p => p.ConsumptionId.Equals(consumptionId)).OrderByDescending(p => p.Date).AsQueryable();
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    query = query.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value);
                }

                foreach (ErrorLog data in await query.ToArrayAsync())
                {
                    result.Add(new SIFErrorLog(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Writes a SIF error log entry with no stack trace, at Fatal severity unless another is
        /// given.
        /// </summary>
        protected internal static async Task LogSIFError(int consumptionId, string message, ErrorSeverity sev = ErrorSeverity.Fatal)
        {
            await LogSIFError(consumptionId, message, null, sev);
        }

        /// <summary>
        /// Label put in front of each logged message, looked up by its severity.
        /// </summary>
        private static readonly ReadOnlyDictionary<ErrorSeverity, string> SeverityDescriptions = new(new Dictionary<ErrorSeverity, string>
        {
            { ErrorSeverity.Fatal, "Fatal Error"},
            { ErrorSeverity.Error, "Error"},
            { ErrorSeverity.Warning, "Warning"},
            { ErrorSeverity.Fatal, "Information"},
            { ErrorSeverity.Trace, "Trace"},
        });

        /// <summary>
        /// Adds one SIF error log row for the consumption, with the severity label in front of the
        /// message. It does no access check.
        /// </summary>
        protected internal static async Task LogSIFError(int consumptionId, string message, string? stackTrace, ErrorSeverity sev)
        {
            // Database insert
            using (var db = new TDSContext())
            {
                // The label is added before cleansing and truncation, so it counts toward the
                // length limit.
                string preCleansedMessage = SeverityDescriptions[sev] + ": " + message;
                string postCleansedMessage = DataCleansing.CleanseClientInputData(preCleansedMessage);
                // The stored message is cut to 400 characters. A 450-character cleansed message
                // keeps its first 400, and a null stack trace is stored as an empty string.
                db.ErrorLogs.Add(
                    new ErrorLog
                    {
                        ConsumptionId = consumptionId,
                        Message = postCleansedMessage.Length > 400 ? postCleansedMessage.Substring(0, 400) : postCleansedMessage,
                        StackTrace = stackTrace ?? "",
                        Date = DatesAndTimes.Now,
                    }
                );

                await db.SaveChangesAsync();
            }
        }
        #endregion

        /// <summary>
        /// Counts the LISS error log rows for one consumption after the LISS consumption access
        /// check.
        /// </summary>
        public static async Task<int> GetLISSErrorLogCount(int consumptionId, int requestorId)
        {
            // Security check
            // Using the LISS Consumption as a security check since error logs are tied to consumptions which in 
            // turn requires a server connection which must have a clientsystem
            await DataAccessSecurity.CheckLissConsumptionAccess(consumptionId, requestorId);
            var result = 0;

            using (var db = new TDSContext())
            {
                result = await db.LISSErrorLogs
                    .Where(p => p.ConsumptionId.Equals(consumptionId))
                    .CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns a LISS consumption's error logs newest first, with optional zero-based paging.
        /// Each row is wrapped as a SIFErrorLog.
        /// </summary>
        public static async Task<IEnumerable<SIFErrorLog>> GetLISSErrorLogs(int consumptionId, int requestorId, int? pageIndex = null, int? pageSize = null)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(consumptionId, requestorId);
            var result = new List<SIFErrorLog>();
            using (var db = new TDSContext())
            {
                IQueryable<LISSErrorLog> query = db.LISSErrorLogs.Where(p => p.ConsumptionId.Equals(consumptionId)).OrderByDescending(p => p.Date).AsQueryable();
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    query = query.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value);
                }

                foreach (LISSErrorLog data in await query.ToArrayAsync())
                {
                    // LISSErrorLog rows go into the same SIFErrorLog wrapper the SIF log uses, so
                    // callers get one type for both.
                    result.Add(new SIFErrorLog(data));
                }
            }

            return result;
        }

        /// <summary>
        /// Writes a LISS error log entry with no stack trace, at Fatal severity unless another is
        /// given.
        /// </summary>
        protected internal static async Task LogLISSError(int consumptionId, string message, ErrorSeverity sev = ErrorSeverity.Fatal)
        {
            await LogLISSError(consumptionId, message, null, sev);
        }

        /// <summary>
        /// Adds one LISS error log row. When called directly without a severity, this overload uses
        /// Warning, not the Fatal default of the shorter overload.
        /// </summary>
        protected internal static async Task LogLISSError(int consumptionId, string message, string? stack, ErrorSeverity sev = ErrorSeverity.Warning)
        {
            // Database insert
            using (var db = new TDSContext())
            {
                string preCleansedMessage = SeverityDescriptions[sev] + ": " + message;
                string postCleansedMessage = DataCleansing.CleanseClientInputData(preCleansedMessage);
                // LISS messages are cut at 350 characters, not 400; this includes the severity
                // label and whatever cleansing leaves.
                db.LISSErrorLogs.Add(
                    new LISSErrorLog
                    {
                        ConsumptionId = consumptionId,
                        Message = postCleansedMessage.Length > 350 ? postCleansedMessage.Substring(0, 350) : postCleansedMessage,
                        StackTrace = stack ?? string.Empty,
                        Date = DatesAndTimes.Now,
                    }
                );

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Asks the integration worker to process one SIF consumption right away. It looks up the
        /// school's database name and queues SIF:database:Process:id.
        /// </summary>
        public static async Task IntiateImmediateSyncSIFIntegrations(int id, int schoolId, int requestorId)
        {
            string dbName;
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                // The school's database name comes from the authentication store. FirstAsync
                // throws when the school ID is unknown, and then no message is sent.
                dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;
            }

            string queueName = Settings.GetSetting("ServiceBusQueue_Integration", "");
            // For example, database "schoolA" and consumption 7 give SIF:schoolA:Process:7.
            await ServiceBus.SendMessage(queueName, $"SIF:{dbName}:Process:{id}");
        }

        /// <summary>
        /// Queues a validation run for one LISS consumption as LISS:database:Validate:id. The
        /// database name is looked up by school ID, as in the SIF variant.
        /// </summary>
        public static async Task IntiateImmediateLISSValidation(int id, int schoolId, int requestorId)
        {
            string dbName;
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;
            }

            string queueName = Settings.GetSetting("ServiceBusQueue_Integration", "");
            await ServiceBus.SendMessage(queueName, $"LISS:{dbName}:Validate:{id}");
        }

        /// <summary>
        /// Queues an immediate LISS sync for one consumption as LISS:database:Process:id, using the
        /// school's database name.
        /// </summary>
        public static async Task IntiateImmediateSyncLISSIntegrations(int id, int schoolId, int requestorId)
        {
            string dbName;
            using (AuthContext ctx = await AuthContext.GetContext())
            {
                dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;
            }

            string queueName = Settings.GetSetting("ServiceBusQueue_Integration", "");
            await ServiceBus.SendMessage(queueName, $"LISS:{dbName}:Process:{id}");
        }

        /// <summary>
        /// Queues a Process message for every SIF and every LISS consumption of the school. All of
        /// them go into one Service Bus batch, so they are sent together or not at all.
        /// </summary>
        public static async Task IntiateImmediateSyncAllIntegrations(int schoolId, int requestorId)
        {
            string queueName = Settings.GetSetting("ServiceBusQueue_Integration", "");
            // A separate Service Bus client is built from the ServiceBusConnection setting,
            // because the batch needs a sender. Both the client and the sender are disposed in the
            // finally block.
            var client = new Azure.Messaging.ServiceBus.ServiceBusClient(Settings.GetSetting("ServiceBusConnection", ""));
            Azure.Messaging.ServiceBus.ServiceBusSender sender = client.CreateSender(queueName);

            try
            {
                string dbName;
                using (AuthContext ctx = await AuthContext.GetContext())
                {
                    dbName = (await ctx.Schools.FirstAsync(a => a.SchoolID == schoolId)).Database;
                }

                // The batch takes its maximum size from the sender's queue. TryAddMessage returns
                // false once the next message would go over that size.
                Azure.Messaging.ServiceBus.ServiceBusMessageBatch messageBatch = await sender.CreateMessageBatchAsync();
                foreach (SIFConsumption consumption in await GetSIFConsumptions(schoolId, requestorId))
                {
                    string messageData = $"SIF:{dbName}:Process:{consumption.ID}";
                    // MessageId is set to the message text, so a queue with duplicate detection
                    // turned on can drop a repeat of the same request.
                    var message = new Azure.Messaging.ServiceBus.ServiceBusMessage(messageData)
                    {
                        MessageId = messageData
                    };

                    // When the batch is full an exception is thrown, and the catch below absorbs
                    // it. In that case no message at all is sent, because SendMessagesAsync is
                    // only reached after every message fits.
                    if (!messageBatch.TryAddMessage(message))
                    {
                        throw new Exception($"The message {messageData} is too large to fit in the batch.");
                    }
                }

                // LISS messages follow the SIF ones in the same batch. Both lists are read without
                // paging and go through the school access check inside the list methods.
                foreach (LISSConsumption consumption in await GetLISSConsumptions(schoolId, requestorId))
                {
                    string messageData = $"LISS:{dbName}:Process:{consumption.ID}";
                    var message = new Azure.Messaging.ServiceBus.ServiceBusMessage(messageData)
                    {
                        MessageId = messageData
                    };

                    if (!messageBatch.TryAddMessage(message))
                    {
                        throw new Exception($"The message {messageData} is too large to fit in the batch.");
                    }
                }

                await sender.SendMessagesAsync(messageBatch);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed access check or an unknown school, is only
                // traced and not rethrown, so the caller cannot tell that nothing was queued.
                Trace.TraceError("Error sending service bus message: " + ex.Message);
            }
            finally
            {
                // The sender is disposed before the client that created it.
                await sender.DisposeAsync();
                await client.DisposeAsync();
            }
        }

        /// <summary>
        /// Removes the timetable file linked to a SIF consumption, its student-option files and the
        /// stored file records behind both, then clears the consumption's TT_FileID. Each delete is
        /// saved separately.
        /// </summary>
        public static async Task DeleteSIFIntegrationFiles(int consumptionId, int requestorId)
        {
            // One context serves every step. The 10-minute command timeout applies to all of its
            // commands, because these deletes can cover large file records.
            using var db = new TDSContext();

            // Increase command timeout
            db.Database.SetCommandTimeout(TimeSpan.FromMinutes(10));

            // Prep
            SelteRia.DBData.Primary.Model.SIFConsumption? consumption = await db.SIFConsumptions.FirstOrDefaultAsync(a => a.ID == consumptionId);
            TT_File? file = await db.TT_Files.FirstOrDefaultAsync(a => a.ID == consumption.TT_FileID);

            // Remove files
            if (file != null)
            {
                // Both ID lists are read before anything is deleted, because soIds is read from
                // the SO_Files rows that are removed further down.
                int[] soFileIds = await db.TT_SOLinks.Where(a => a.TT_FileID == consumption.TT_FileID).Select(a => a.SO_FileID).ToArrayAsync();
                int?[] soIds = await db.SO_Files.Where(a => soFileIds.Contains(a.ID)).Select(a => a.SOFID).ToArrayAsync();

                // The deletes run in order: timetable file, then student-option files, then the
                // TDFX record of the timetable file, then the SOFX records. Each is saved before
                // the next starts.
                db.TT_Files.RemoveRange(db.TT_Files.Where(a => a.ID == file.ID));
                await db.SaveChangesAsync();

                // Remove SO_Files
                db.SO_Files.RemoveRange(db.SO_Files.Where(a => soFileIds.Contains(a.ID)));
                await db.SaveChangesAsync();

                // Remove xml recrods
                db.TDFXes.RemoveRange(db.TDFXes.Where(a => a.ID == file.TDFID));
                await db.SaveChangesAsync();
                db.SOFXes.RemoveRange(db.SOFXes.Where(a => soIds.Contains(a.ID)));
                await db.SaveChangesAsync();
            }

            // Update
            consumption.TT_FileID = null;
            // If the consumption has no file, only this step has any effect and the link is simply
            // cleared.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// LISS version of the file cleanup. Each save is guarded, so a failed delete is traced and
        /// discarded and the steps after it still run. With removeAll, the school's
        /// integration-named TDFX and SOFX records and their SO_Files are removed as well.
        /// </summary>
        public static async Task DeleteLISSIntegrationFiles(int consumptionId, int requestorId, bool removeAll = true)
        {
            using var db = new TDSContext();

            // Increase command timeout
            db.Database.SetCommandTimeout(TimeSpan.FromMinutes(10));

            // Prep
            SelteRia.DBData.Primary.Model.LISSConsumption? consumption = await db.LISSConsumptions.FirstOrDefaultAsync(a => a.ID == consumptionId);
            TT_File? file = await db.TT_Files.FirstOrDefaultAsync(a => a.ID == consumption.TT_FileID);

            // Remove files
            if (file != null)
            {
                // The SO file IDs and their SOF IDs are collected before any delete, just as in
                // the SIF cleanup.
                int[] soFileIds = await db.TT_SOLinks.Where(a => a.TT_FileID == consumption.TT_FileID).Select(a => a.SO_FileID).ToArrayAsync();
                int?[] soIds = await db.SO_Files.Where(a => soFileIds.Contains(a.ID)).Select(a => a.SOFID).ToArrayAsync();

                db.TT_Files.RemoveRange(db.TT_Files.Where(a => a.ID == file.ID));
                // When a save fails, DiscardPendingChanges rolls the tracked state back. Without
                // that, every later SaveChangesAsync would retry the same failing delete.
                try
                {
                    await db.SaveChangesAsync(); // Avoid unwanted exception
                }
                catch (Exception ex) { DiscardPendingChanges(db, ex); }

                // Remove SO_Files
                db.SO_Files.RemoveRange(db.SO_Files.Where(a => soFileIds.Contains(a.ID)));
                try
                {
                    await db.SaveChangesAsync(); // Avoid unwanted exception
                }
                catch (Exception ex) { DiscardPendingChanges(db, ex); }

                // Remove xml recrods
                db.TDFXes.RemoveRange(db.TDFXes.Where(a => a.ID == file.TDFID));
                try
                {
                    await db.SaveChangesAsync(); // Avoid unwanted exception
                }
                catch (Exception ex) { DiscardPendingChanges(db, ex); }

                db.SOFXes.RemoveRange(db.SOFXes.Where(a => soIds.Contains(a.ID)));
                try
                {
                    await db.SaveChangesAsync(); // Avoid unwanted exception
                }
                catch (Exception ex) { DiscardPendingChanges(db, ex); }
            }

            // Besides the linked file, this also removes the school's TDFX records whose names
            // start with "Integration" and the SOFX records whose names start with "SOF
            // Integration", together with the SO_Files that point at those SOFX records.
            if (removeAll)
            {
                // Consider integration folders
                int[] integrationTDFXFileIDs = await db.TDFXes.Where(a => a.Name.StartsWith("Integration") && a.SchoolID == consumption.SchoolID).Select(a => a.ID).ToArrayAsync();
                db.TDFXes.RemoveRange(db.TDFXes.Where(a => integrationTDFXFileIDs.Contains(a.ID)));
                try
                {
                    await db.SaveChangesAsync(); // Avoid unwanted exception
                }
                catch (Exception ex) { DiscardPendingChanges(db, ex); }

                // Candidate records are matched by name prefix and by the consumption's school, so
                // other schools' records with the same prefix are not touched.
                int[] integrationSOFXFileIDs = await db.SOFXes.Where(w => w.Name.StartsWith("SOF Integration") && w.SchoolID == consumption.SchoolID).Select(s => s.ID).ToArrayAsync();
                // A null SOFID is compared as 0 here, so such SO_Files are matched only if 0 is
                // among the collected IDs.
                int[] integrationSOFileIDs = await db.SO_Files.Where(a => integrationSOFXFileIDs.Contains(a.SOFID ?? 0)).Select(a => a.ID).ToArrayAsync();
                db.SO_Files.RemoveRange(db.SO_Files.Where(a => integrationSOFileIDs.Contains(a.ID)));
                db.SOFXes.RemoveRange(db.SOFXes.Where(a => integrationSOFXFileIDs.Contains(a.ID)));
                try
                {
                    await db.SaveChangesAsync(); // Avoid unwanted exception
                }
                catch (Exception ex) { DiscardPendingChanges(db, ex); }
            }

            // Update
            consumption.TT_FileID = null;
            // TT_FileID is cleared even when earlier deletes failed, so after this call the
            // consumption no longer points at a file.
            try
            {
                await db.SaveChangesAsync(); // Avoid unwanted exception
            }
            catch (Exception ex) { DiscardPendingChanges(db, ex); }
        }

        /// <summary>
        /// Traces the failure and resets the context so that it can be used for the next step. Each
        /// pending change is dropped without touching the database.
        /// </summary>
        private static void DiscardPendingChanges(TDSContext db, Exception ex)
        {
            Trace.TraceError("Error removing integration files: " + ex.Message);
            // ToList takes a snapshot of the entries first, because changing entry states while
            // enumerating the change tracker would alter the collection being read.
            foreach (var entry in db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
            {
                // Added entries are detached, since they never reached the database. Modified and
                // Deleted entries go back to Unchanged, so SaveChangesAsync leaves them alone.
                entry.State = entry.State == EntityState.Added ? EntityState.Detached : EntityState.Unchanged;
            }
        }

        /// <summary>
        /// Clears the LISS-imported reference data of the consumption's school: student personal
        /// and enrollment rows, staff personal and assignment rows, and room info for the school's
        /// rooms and areas. It also removes the consumption's timetable structure rows and nulls
        /// TtStructure, all in one save.
        /// </summary>
        public static async Task DeleteLISSIntegrationRefTables(int consumptionId, int requestorId, ILogger? logger)
        {
            using var db = new TDSContext();

            // Increase command timeout
            db.Database.SetCommandTimeout(TimeSpan.FromMinutes(10));

            // Prep
            SelteRia.DBData.Primary.Model.LISSConsumption? consumption = await db.LISSConsumptions.FirstOrDefaultAsync(a => a.ID == consumptionId);
            try
            {
                // For an unknown consumption ID nothing is removed and no exception is raised.
                if (consumption is not null)
                {
                    consumption.TtStructure = null;

                    // Every ID list is scoped by the consumption's SchoolID, so only that school's
                    // linked students, teachers, rooms and areas are affected.
                    int schoolID = consumption.SchoolID;
                    List<int> studentIds = await db.SchoolStudents.Where(b => b.SchoolID == schoolID).Select(b => b.StudentID).ToListAsync();
                    List<int> teacherIds = await db.SchoolTeachers.Where(b => b.SchoolID == schoolID).Select(b => b.TeacherID).ToListAsync();
                    List<int> roomIds = await db.SchoolRooms.Where(b => b.SchoolID == schoolID).Select(b => b.RoomID).ToListAsync();
                    List<int> areaIds = await db.SchoolAreas.Where(b => b.SchoolID == schoolID).Select(b => b.AreaID).ToListAsync();

                    // Each removal loads its rows first and then marks them as deleted. Nothing is
                    // written until the single SaveChangesAsync below, so a failure leaves every
                    // table unchanged.
                    db.StudentPersonals.RemoveRange(await db.StudentPersonals.Where(a => studentIds.Contains(a.StudentID)).ToListAsync());
                    db.StudentSchoolEnrollments.RemoveRange(await db.StudentSchoolEnrollments.Where(a => studentIds.Contains(a.StudentID)).ToListAsync());
                    db.StaffPersonals.RemoveRange(await db.StaffPersonals.Where(a => teacherIds.Contains(a.TeacherID)).ToListAsync());
                    db.StaffAssignments.RemoveRange(await db.StaffAssignments.Where(a => teacherIds.Contains(a.TeacherID)).ToListAsync());
                    // A room info row is removed when its room or its area belongs to the school;
                    // the null checks are there because either link can be missing.
                    db.RoomInfos.RemoveRange(await db.RoomInfos.Where(a => (a.RoomId != null && roomIds.Contains(a.RoomId.Value)) || (a.AreaId != null && areaIds.Contains(a.AreaId.Value))).ToListAsync());

                    // Remove timetable configuration
                    db.TimetableStructure.RemoveRange(await db.TimetableStructure.Where(a => a.ConsumptionID == consumption.ID).ToListAsync());

                    await db.SaveChangesAsync(); // Avoid unwanted exception
                }
            }
            catch (Exception ex)
            {
                // A failure is logged through the optional logger and not rethrown; with no logger
                // the error is silently dropped.
                logger?.LogError(ex, $"Message: {consumption.SchoolID} - {consumption.ID} - {ex.Message} ");
            }
        }

        /// <summary>
        /// Exports the timetable file and its student-option files, resolving each to its publish
        /// source first. Returns an empty result when the timetable file has no TDFID.
        /// </summary>
        public async Task<IEnumerable<FileExportInfo>> DownloadIntegrationFiles(int tT_FileID, int requestorId, ILogger logger)
        {
            var fileDetailss = new List<TDS_SystemFileDetails>();
            SelteRia.Model.Timetabling.TT_File file = await Timetabling.FileData.GetTT_File(tT_FileID, requestorId);

            // Without a TDF ID there is nothing to resolve, and the student-option files are not
            // looked at either.
            if (!file.TDFID.HasValue)
            {
                return Array.Empty<FileExportInfo>();
            }

            TDF tdf;
            using (var timetableFile = FileManager.GetTDF((int)file.TDFID, requestorId, logger))
            {
                // The file manager is disposed as soon as the publish source has been found; the
                // export below opens a new manager by ID.
                tdf = await timetableFile.FindPublishSource();
            }

            fileDetailss.Add(new TDS_SystemFileDetails()
            {
                ID = tdf.ID,
                FileType = TDS_SystemFileDetails.SystemFileType.TimetableFile
            });

            // Only student-option entries with an SOFID are exported, each resolved to its own
            // publish source as the timetable file is.
            foreach (SelteRia.Model.StudentOptions.SO_File file1 in await StudentOptions.FileData.GetSO_FilesByTT_File(tT_FileID, requestorId))
            {
                if (file1 != null && file1.SOFID.HasValue)
                {
                    SOF sof;
                    using (var mStudentOptionFile = FileManager.GetSOF((int)file1.SOFID, requestorId, logger))
                    {
                        sof = await mStudentOptionFile.FindPublishSource();
                    }

                    fileDetailss.Add(new TDS_SystemFileDetails()
                    {
                        ID = sof.ID,
                        FileType = TDS_SystemFileDetails.SystemFileType.StudentOptionsFile
                    });
                }
            }

            // The timetable file always comes first in the list, followed by the student-option
            // files in the order they were returned.
            return await Export(fileDetailss, requestorId, logger);
        }

        /// <summary>
        /// Opens a FileManager for each file by its type, reads the name and content, and disposes
        /// the manager. Results keep the input order.
        /// </summary>
        private async Task<IEnumerable<FileExportInfo>> Export(IEnumerable<TDS_SystemFileDetails> files,
            int requestorId, ILogger logger)
        {
            var result = new List<FileExportInfo>();
            foreach (TDS_SystemFileDetails file in files)
            {
                FileManager manager = null;

                // A file type with no case leaves manager null, and that file is skipped without
                // an error.
                switch (file.FileType)
                {
                    case TDS_SystemFileDetails.SystemFileType.TimetableFile:
                        manager = FileManager.GetTDF(file.ID, requestorId, logger);
                        break;
                    case TDS_SystemFileDetails.SystemFileType.StudentOptionsFile:
                        manager = FileManager.GetSOF(file.ID, requestorId, logger);
                        break;
                    case TDS_SystemFileDetails.SystemFileType.DailyOrganiserFile:
                        manager = FileManager.GetDOF(file.ID, requestorId, logger);
                        break;
                    default:
                        break;
                }

                // Only files that were given a manager produce an entry, so the output can be
                // shorter than the input.
                if (manager is not null)
                {
                    result.Add(new FileExportInfo()
                    {
                        Name = manager.FileName,
                        Data = await manager.Get()
                    });
                    // The manager is disposed only after Get has completed, because the content is
                    // read through it.
                    manager.Dispose();
                }

                manager = null;
            }

            return result;
        }

        /// <summary>
        /// Pairs the exported file's name with its raw content; Data is null when Get returned
        /// nothing.
        /// </summary>
        public class FileExportInfo
        {
            public string Name { get; set; }
            public byte[]? Data { get; set; }
        }

        /// <summary>
        /// Callback shape for error reporting: the consumption ID, the message text and its
        /// severity.
        /// </summary>
        public delegate void ErrorMessageLogger(int consumptionId, string message, ErrorSeverity severity);
    }
}
