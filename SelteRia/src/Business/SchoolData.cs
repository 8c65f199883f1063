/*
 * Static data operations for schools and for the contacts, resources, addresses, phone numbers and
 * email addresses attached to them. The data is split between the sign-in database, reached
 * through AuthContext, and the per-school TDS databases, reached through TDSContext. School lists
 * and counts are filtered by role: admins see every school, support staff without admin see
 * schools flagged for support access, and everyone else sees only the schools they are linked to.
 * Creating a school may first create and prepare a separate database, then hands off to the
 * four-argument AddSchool and the private folder and setting helpers here. The RunEachDB and RunDB
 * methods hand an operation to TDSContext.SingleDatabaseContext for one database or for every
 * school database.
 */
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.Email;
using SelteRia.SortingAndFiltering;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.Definitions;

namespace SelteRia.Business
{
    public partial class SchoolData
    {
        /// <summary>
        /// Counts the schools the requester may see, using the same three-way role rule as
        /// GetSchoolList. Both role checks run inside the open sign-in context but are given only
        /// the requester ID.
        /// </summary>
        public static async Task<int> GetSchoolCount(int requestorId)
        {
            var result = 0;

            //The schools list query covers all school access rights
            using (var ctx = await AuthContext.GetContext())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                var isSuprt = await AuthenticationData.CheckHasSupport(requestorId);

                var schoolIDs = new int[] { };
                // Support without admin gets every school with SupportAccess set. In the other
                // branch isAdmin is captured into the query, so an admin matches every row and
                // anyone else matches only schools whose Users include the requester. Example: a
                // support-only user with three of five schools flagged gets 3; the same user with
                // admin as well gets 5.
                if (isSuprt && !isAdmin) schoolIDs = await ctx.Schools.Where(a => a.SupportAccess).Select(a => (int)a.SchoolID).ToArrayAsync();
                else schoolIDs = await ctx.Schools.Where(a => isAdmin || a.Users.Any(b => b.UserID == requestorId)).Select(a => (int)a.SchoolID).ToArrayAsync();

                // Only the IDs are fetched, and they are counted in memory; no match gives 0.
                result = schoolIDs.Count();
            }

            return result;
        }

        /// <summary>Returns the schools for the current user and puts security in place</summary>
        public static async Task<IEnumerable<TDS_School>> GetSchoolList(int requestorId)
        {
            var result = new List<TDS_School>();

            //The schools list query covers all school access rights
            using (var ctx = await AuthContext.GetContext())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                var isSuprt = await AuthenticationData.CheckHasSupport(requestorId);

                // The query starts as all schools and is narrowed without running. Nothing is read
                // from the database until ToArray below.
                var schools = (IQueryable<School>)ctx.Schools;
                // Admin is tested last here. Support without admin gets the flagged schools, any
                // other non-admin gets only linked schools, and an admin keeps the unfiltered
                // query. A user with both roles therefore sees every school.
                if (isSuprt && !isAdmin) schools = schools.Where(a => a.SupportAccess);
                else if (!isAdmin)
                {
                    schools = schools.Where(a => a.Users.Any(b => b.UserID == requestorId));
                }

                // The filtered rows are read once and each is wrapped in a TDS_School. When
                // nothing matches, the returned list is empty, never null.
                foreach (var school in schools.ToArray())
                    result.Add(new TDS_School(school));
            }

            return result;
        }

        public static async Task<IEnumerable<TDS_UserSchool>> GetUserSchoolList(int requestorId)
        {
            var result = new List<TDS_UserSchool>();

            //The schools list query covers all school access rights
            using (var ctx = await AuthContext.GetContext())
            {
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                var isSuprt = await AuthenticationData.CheckHasSupport(requestorId);

                // Flattens every user's school links into one query of link rows and loads each
                // link's School along with it.
                var userSchools = (IQueryable<UserSchoolLink>)ctx.Users.SelectMany(a => a.Schools)
                    .Include(x => x.School);

                // The result holds link rows, not schools, so the filters differ from
                // GetSchoolList. Support without admin gets the links of all users to flagged
                // schools, other non-admins get only their own links, and an admin gets every link
                // of every user. A school linked to two users therefore appears twice.
                if (isSuprt && !isAdmin) userSchools = userSchools.Where(a => a.School.SupportAccess);
                else if (!isAdmin) userSchools = userSchools.Where(a => a.UserID == requestorId);

                foreach (var userSchool in userSchools.ToArray())
                    result.Add(new TDS_UserSchool(userSchool));
            }

            return result;
        }

        /// <summary>Return a list of schools by their identities</summary>
        public static async Task<IEnumerable<TDS_School>> GetSchoolList(IEnumerable<int> schoolIds, int requestorId)
        {
            var result = new List<TDS_School>();

            using (new DBData.Primary.TDSContext())
            {
                // Reuses the role-filtered GetSchoolList, so any requested ID the requester may
                // not see is dropped without an error.
                var schoolList = await GetSchoolList(requestorId);
                // The ID filter runs in memory on the allowed list, so the order follows that list
                // and not schoolIds. An ID given twice still yields the school once, and an empty
                // schoolIds gives an empty result.
                foreach (var school in schoolList.Where(p => schoolIds.Contains(p.ID)))
                    result.Add(school);
            }

            return result;
        }

        /// <summary>Returns the user, teacher, student, year level and faculty counts of a school</summary>
        public static async Task<SchoolStats> GetSchoolStats(int schoolId, int requestorId)
        {
            // The school's database name and its user count both come from the sign-in database.
            // The stats themselves come from that school's own database.
            string dbName = "";
            int userCount = 0;
            using (var ctx = await AuthContext.GetContext())
            {
                dbName = await ctx.Schools.Where(a => a.SchoolID == schoolId)
                    .Select(a => a.Database).FirstOrDefaultAsync();

                // Counts the users linked to the school in the sign-in database. For an unknown
                // school FirstOrDefault gives 0, but the empty database name then stops the method
                // first.
                var c = await ctx.Schools.Where(a => a.SchoolID == schoolId)
                    .Include(s => s.Users)
                    .Select(s => s.Users.Count()).FirstOrDefaultAsync();
                userCount = c;
            }
            // Null and empty both count as an unknown school, so an ID with no sign-in record ends
            // here with an ArgumentException.
            if (String.IsNullOrEmpty(dbName))
                throw new ArgumentException("The database for could not be identified for the current school");

            using (var ctx = new TDSContext(dbName, false, true))
            {
                // The counts come from one projected query and skip archived teachers, students,
                // year levels and faculties. Example: 40 teachers with 5 archived gives a
                // TeacherCount of 35. If the school row is not in that database, the method
                // returns null.
                return await ctx.Schools
                    .Where(a => a.ID == schoolId)
                    .Include(x=>x.SchoolTeachers).ThenInclude(y => y.Teacher)
                    .Include(x=>x.SchoolStudents).ThenInclude(y => y.Student)
                    .Include(x=>x.SchoolSubjects).ThenInclude(y => y.Subject)
                    .Include(x=>x.SchoolYearLevels).ThenInclude(y => y.YearLevel)
                    .Include(x=>x.SchoolFaculties).ThenInclude(y=>y.Faculty)
                    .Select(a => new SchoolStats
                        {
                            UserCount = userCount,
                            TeacherCount = a.SchoolTeachers.Count(b=> !b.Teacher.IsArchived),
                            StudentCount = a.SchoolStudents.Count(b=> !b.Student.IsArchived),
                            YearLevelCount = a.SchoolYearLevels.Count(b=> !b.YearLevel.IsArchived),
                            FacultyCount = a.SchoolFaculties.Count(b=> !b.Faculty.IsArchived)
                        })
                    .FirstOrDefaultAsync();
            }
        }

        public static async Task<IEnumerable<TDS_School>> GetSchoolListPaged(int requestorId, int pageIndex, int pageSize, SortingAndFiltering.SchoolSort sortExpression, SortingAndFiltering.SchoolFilter filterExpression)
        {
            var result = new List<TDS_School>();
            // Roles are read before the sign-in context is opened. The filtering that follows
            // matches GetSchoolList.
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            var isSuprt = await AuthenticationData.CheckHasSupport(requestorId);

            using (var ctx = await AuthContext.GetContext())
            {
                IQueryable<School> authSchools = ctx.Schools;
                if (isSuprt && !isAdmin)
                    authSchools = authSchools.Where(a => a.SupportAccess);
                else if (!isAdmin)
                {
                    authSchools = authSchools.Where(a => a.Users.Any(b => b.UserID == requestorId));
                }

                // The allowed schools are projected through TDS_School.AuthSchool.
                // ProcessFilterAndSort then applies filterExpression and sortExpression to that
                // query and returns the rows, which are copied into the result list.
                foreach (var school in await authSchools.Select(TDS_School.AuthSchool).ProcessFilterAndSort(filterExpression, sortExpression))
                     result.Add(school);
            }

            return result;
        }

        /// <summary>Get school by identity</summary>
        public static async Task<TDS_School> GetSchool(long schoolId, int requestorId)
        {
            // The access check runs first. The lookup then reads the sign-in record and projects
            // it through TDS_School.AuthSchool.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            TDS_School result;

            using (var ctx = await AuthContext.GetContext())
            {
                result = await ctx.Schools.Where(a => a.SchoolID == schoolId)
                    .Select(TDS_School.AuthSchool).FirstOrDefaultAsync();

                // No matching row gives null from FirstOrDefaultAsync, which is turned into an
                // exception, so callers never receive null.
                if (result == null)
                    throw new Exception("Error: School not found.");
            }
            return result;
        }

        /// <summary>Get school by identity</summary>
        public static async Task<TDS_School> GetSchool(string schoolKey, int requestorId)
        {
            TDS_School result;

            using (var ctx = await AuthContext.GetContext())
            {
                // Looks the school up by its key in the sign-in database; if several rows shared a
                // key, the first one returned would be used. No match throws the same not-found
                // exception as the ID overload.
                result = await ctx.Schools.Where(a => a.SchoolKey == schoolKey)
                    .Select(TDS_School.AuthSchool).FirstOrDefaultAsync();

                if (result == null)
                    throw new Exception("Error: School not found.");
            }
            return result;
        }

        /// <summary>Returns a new school with default property settings</summary>
        public static TDS_School GetNewSchool(string key, int requestorId)
        {
            // Builds an unsaved school with defaults: empty name, expiry month 0, status off,
            // authentication mode 0 and no recycle stamp. Its ID is left unset, which AddSchools
            // needs because it rejects any school with an ID above 0. The time zone matches the
            // default AddSchool applies when one is null.
            return new TDS_School(new DBData.Primary.Model.School()
            {
                Key = key,
                Name = string.Empty,
                ExpiryMonth = 0,
                Status = false,
                Timezone = "AUS Eastern Standard Time",
                AuthenticationMode = 0,
                RecycledBy = null,
                RecycledOn = null
            });
        }

        /// <summary>Add the provided school to the data collection</summary>
        public static async Task<TDS_School> AddSchool(string key, int requestorId)
        {
            // Chains GetNewSchool and the single-school overload, so the stored school has the
            // given key and every other field at its default.
            return await AddSchool(GetNewSchool(key, requestorId), requestorId);
        }

        /// <summary>Add the provided school to the data collection</summary>
        public static async Task<TDS_School> AddSchool(TDS_School school, int requestorId)
        {
            // Wraps the school in a one-element array. AddSchools either returns it with its new
            // ID or throws, so FirstOrDefault yields the added school here.
            return (await AddSchools(new TDS_School[] { school }, requestorId)).FirstOrDefault();
        }

        /// <summary>Add the provided school to the data collection</summary>
        public static async Task<IEnumerable<TDS_School>> AddSchools(IEnumerable<TDS_School> schools, int requestorId, ILogger? logger = null)
        {
            // Holds the caller's wrapper objects, each given its new ID, not the rows returned by
            // AddSchool.
            var newSchools = new List<TDS_School>();
            // Schools are created one at a time. An exception for one school leaves the earlier
            // ones in place, and nothing is returned for the batch.
            foreach (var school in schools)
            {
                // The check runs for each school as it is reached, so a school with an ID above 0
                // later in the sequence throws after earlier schools have already been created.
                if (school.ID > 0)
                    throw new Exception("An existing school cannot be inserted, it must be updated");

                // Settings are read again for each school. Without separation, every school goes
                // into the database named by the PrimaryDatabaseName setting.
                var dbName = ZenvaFen.Settings.Settings.GetSetting("PrimaryDatabaseName", "");
                var separation = ZenvaFen.Settings.Settings.GetSetting("UseSeparation", true);
                // With separation, each school gets a new database named from the DatabasePrefix
                // setting plus the first group of a new GUID in upper case, which is eight hex
                // digits. For example, prefix P and a GUID starting 1a2b3c4d gives P1A2B3C4D. The
                // database is created, optionally placed in an elastic pool, and given its stored
                // procedures before the school row is written.
                if (separation)
                {
                    //create the school
                    dbName = ZenvaFen.Settings.Settings.GetSetting("DatabasePrefix", "") + Guid.NewGuid().ToString().Split("-")[0].ToUpper();
                    
                    // The new database must exist before the pool step and the stored procedure
                    // setup, because both act on it by name.
                    await DBData.Primary.Initialise.InitialisePrimaryDatabase(dbName);
                    var poolName = ZenvaFen.Settings.Settings.GetSetting("ElasticPool", "");
                    if (!String.IsNullOrEmpty(poolName))
                    {
                        // Pool placement is tried up to 10 times, with a one-minute pause after
                        // each failed attempt except the last. If all ten fail, the loop throws
                        // after nine pauses, about nine minutes of waiting, and the new database
                        // stays created.
                        var tryCountMax = 10;
                        var tryCount = 0;
                        var trySuccess = false;
                        do
                        {
                            tryCount++;
                            trySuccess = await DBData.Primary.Initialise.DatabaseInElasticPool(dbName, poolName);
                            if (!trySuccess)
                            {
                                if(tryCount >= tryCountMax) throw new Exception("Error tryCountMax reached for DatabaseInElasticPool.");
                                // Thread.Sleep holds the current thread for the full 60000
                                // milliseconds between attempts.
                                System.Threading.Thread.Sleep(60000);
                            }
                                
                        } while (!trySuccess && tryCount < tryCountMax);
                    }
                    //initialise all procs
                    await DBData.Primary.InitialiseSPs.InitialiseSingleSeparatedDB(dbName, logger);
                }
               
                // Calls the four-argument AddSchool with no school ID, so it also creates the
                // sign-in record, notifies Migrate and adds the default folders, settings and
                // subscription. With separation, the requestor ID passed on is 1 instead of the
                // caller's, so the folders and subscription record 1 as their creator.
                var newSchool = await AddSchool(school.SchoolData, dbName, separation ? 1 : requestorId);

                //if this is not set the log will not know what school it belongs to
                school.ID = newSchool.ID; 

                newSchools.Add(school);
            }

            return newSchools;
        }

        /// <summary>
        /// Adds a top-level folder (ParentID null) for the school, with the requester as creator
        /// and editor and both timestamps from ZenvaFen.DatesAndTimes.Now. When setting is given,
        /// the folder's ID is stored as a school setting under that name; this is how AddSchool
        /// records the Root, Daily Organiser and other folder IDs.
        /// </summary>
        private static async Task AddFolder(int schoolId, string name, bool archive, bool published, bool recycled, TDSContext ctx, int requestorId, string? setting = null)
        {
            var folder = new DBData.Primary.Model.Folder()
            {
                SchoolID = schoolId,
                ParentID = null,
                Name = name,
                Published = published,
                Recycled = recycled,
                Archive = archive,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = ZenvaFen.DatesAndTimes.Now,
                EditedOn = ZenvaFen.DatesAndTimes.Now
            };

            ctx.Folders.Add(folder);
            // Saving here makes the database generate folder.ID before it is written into the
            // setting; without this save the setting would not hold the new folder's ID. Inside
            // AddSchool's transaction, the row is still committed only together with the rest.
            await ctx.SaveChangesAsync();

            // The Recycled folder is added with no setting name, so no setting points at it.
            if (setting != null)
                await AddSetting(schoolId, setting, folder.ID.ToString(), ctx);
        }

        /// <summary>
        /// Adds one name-value row for the school and saves it at once. The value is stored as a
        /// string, so callers convert numbers such as folder IDs with ToString first. The
        /// timestamps here use DateTime.UtcNow, while folders use ZenvaFen.DatesAndTimes.Now.
        /// </summary>
        private static async Task AddSetting(int schoolId, string name, string value, TDSContext ctx)
        {
            await ctx.NVPs.AddAsync(new DBData.Primary.Model.NVP()
            {
                SchoolID = schoolId,
                Name = name,
                Value = value,
                CreatedOn = DateTime.UtcNow,
                EditedOn = DateTime.UtcNow
            });
            await ctx.SaveChangesAsync();
        }

        private static async Task AddSubscription(int schoolId, string name, int requestorId, TDSContext ctx)
        {
            // Finds the client system by exact name. When more than one row has that name, the
            // first match is used.
            var clientSystem = await ctx.ClientSystems.FirstOrDefaultAsync(a => a.Name == name);

            // The subscription expires one year after creation, computed with AddYears on the
            // current UTC time. A school created on 29 February gets an expiry of 28 February the
            // next year.
            await ctx.ProductSubscriptions.AddAsync(new DBData.Primary.Model.ProductSubscription()
            {
                SchoolID = schoolId,
                ClientSystemID = clientSystem.ID,
                ExpiryDate = DateTime.UtcNow.AddYears(1),
                CreatedOn = DateTime.UtcNow,
                CreatedBy = requestorId,
                EditedOn = DateTime.UtcNow,
                EditedBy = requestorId
            });
            await ctx.SaveChangesAsync();
        }

        /// <summary>
        /// Adds the campus limit attribute, with Type int16 and Value 1 both stored as strings,
        /// only when the school has no attribute of that name yet. Calling it twice still leaves
        /// one row, and an existing value is never changed.
        /// </summary>
        private static async Task AddDefaultCampusLimit(int schoolId, string name, TDSContext ctx)
        {
            var campusLimit = await ctx.SchoolAttributes.FirstOrDefaultAsync(a => a.Name == name && a.SchoolID == schoolId);

            if (campusLimit == null)
                await ctx.SchoolAttributes.AddAsync(new DBData.Primary.Model.SchoolAttribute()
                {
                    SchoolID = schoolId,
                    Name = name,
                    Type = "int16",
                    Value = "1",
                    CreatedOn = DateTime.UtcNow,
                    EditedOn = DateTime.UtcNow
                });

            // Runs whether or not a row was added. With no pending change, the save writes
            // nothing.
            await ctx.SaveChangesAsync();
        }

        /// <summary>Update the provided existing school on the data collection</summary>
        public static async Task<TDS_School> UpdateSchool(TDS_School school, int requestorId)
        {
            // Access is checked against the inbound school's ID before the context is opened.
            await DataAccessSecurity.CheckSchoolAccess(school.ID, requestorId);
            // Collects the field changes found below so they can be logged after the save.
            var changeSet = new Logging.LogChangeSet();
            TDS_School result;

            using (var db = new TDSContext())
            {
                var query = db.Schools.Where(p => p.ID.Equals(school.ID));

                // Looks for another school, excluding this one, that already uses the requested
                // AuthenticationDomain. Keeping the school's own domain passes because its own row
                // is excluded, and a null domain skips the check entirely.
                var domainQuery = db.Schools.Where(p => p.AuthenticationDomain.Equals(school.AuthenticationDomain) && !p.ID.Equals(school.ID));

                // If the AuthenticationDomain the user is trying to set is in use by another school, prevent the save
                if (school.AuthenticationDomain != null && domainQuery.Any())
                {
                    throw new Exception("Custom domain is already in use by another school, please choose another value");
                }

                // All good, we can save to the database
                if (query.Any())
                {
                    var inbound = school.SchoolData;
                    // The stored row is tracked by this context, so changes made to it before
                    // SaveChangesAsync are written back.
                    var curOld = query.Single();

                    // Each LoggedChange call compares one named property between the stored and
                    // the inbound school. Only these seven properties are passed, so fields such
                    // as the time zone are not among those logged.
                    changeSet.LoggedChange(curOld, inbound, "Name");
                    changeSet.LoggedChange(curOld, inbound, "ExpiryMonth");
                    changeSet.LoggedChange(curOld, inbound, "Status");
                    changeSet.LoggedChange(curOld, inbound, "LogoFile");
                    changeSet.LoggedChange(curOld, inbound, "Key");
                    changeSet.LoggedChange(curOld, inbound, "AuthenticationMode");
                    changeSet.LoggedChange(curOld, inbound, "AuthenticationDomain");

                    await db.SaveChangesAsync();
                    result = new TDS_School(curOld);
                }
                else
                {
                    throw new Exception("Error: School not found.");
                }
            }

            // Logging runs after the context is disposed and only when the save succeeded, because
            // any exception above leaves the method before this line. It records the inbound name
            // and key with the change set.
            await Logging.Log.LogChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.School, school.ID, school.Name, school.Key, changeSet, requestorId);
            return result;
        }

        /// <summary>Update the provided existing school on the data collection</summary>
        public static async Task<IEnumerable<TDS_School>> UpdateSchools(IEnumerable<TDS_School> schools, int requestorId)
        {
            var result = new List<TDS_School>();

            // An empty input skips the access check and returns an empty list.
            if (schools.Any())
            {
                // All IDs are checked in one call before any school is changed.
                await DataAccessSecurity.CheckSchoolAccess(schools.Select(p => p.ID).ToArray(), requestorId);

                foreach (var school in schools)
                {
                    // Each school gets its own sign-in context and, through data.Database, a
                    // context on that school's own database.
                    using (var ctx1 = await AuthContext.GetContext())
                    {
                        var data = await ctx1.Schools.FirstOrDefaultAsync(a => a.SchoolID == school.ID);
                        if (data != null)
                        {
                            // The sign-in record gets the authentication settings, name, key, time
                            // zone and both two-factor flags. ExpiryMonth and LogoFile are written
                            // only to the school's own database below, and the two-factor flags
                            // are written only here.
                            data.AuthenticationMode = (School.AuthenticationModes)school.AuthenticationMode;
                            data.Domain = school.AuthenticationDomain;
                            data.Name = school.Name;
                            data.SchoolKey = school.Key;
                            data.Timezone = school.Timezone;
                            data.RequireTwoFactor = school.RequireTwoFactor;
                            data.RequireTwoFactorFido2 = school.RequireTwoFactorFido2;

                            using (var ctx2 = new TDSContext(data.Database))
                            {
                                // Reads the school row in its own database by the same ID, because
                                // both databases share one school key.
                                var norlavexData = await ctx2.Schools.FirstOrDefaultAsync(a => a.ID == school.ID);

                                // Matches the school-type organisation unit only when its name
                                // differs from the new name. An unchanged name therefore loads
                                // nothing and leaves the unit alone.
                                var schoolOrganisationUnit = await ctx2.OrganisationUnits.FirstOrDefaultAsync(a => a.SchoolID == school.ID
                                                                                            && a.Type == DBData.Primary.Model.OrganisationUnitType.School
                                                                                            && a.Name != school.Name);

                                if(schoolOrganisationUnit != null)
                                    schoolOrganisationUnit.Name = school.Name;

                                norlavexData.AuthenticationMode = (int)school.AuthenticationMode;
                                norlavexData.AuthenticationDomain = school.AuthenticationDomain;
                                norlavexData.Name = school.Name;
                                norlavexData.Key = school.Key;
                                norlavexData.Timezone = school.Timezone;
                                norlavexData.ExpiryMonth = school.ExpiryMonth;
                                norlavexData.LogoFile = school.LogoFile;

                                // The school's own database is saved first and the sign-in record
                                // afterwards, in a separate save at the end of this pass, with no
                                // shared transaction between them.
                                await ctx2.SaveChangesAsync();

                                // The returned wrapper is built from the school's own database
                                // row, not from the sign-in record.
                                result.Add(new TDS_School(norlavexData));
                            }

                        }
                        else
                        {
                            // A missing sign-in record stops the loop. Schools earlier in the
                            // sequence have already been saved in both databases.
                            throw new Exception("Error: School not found.");
                        }
                        await ctx1.SaveChangesAsync();
                    }
                }
            }

            return result;
        }

        /// <summary>Delete the provided school from the data collection</summary>
        public static async Task DeleteSchoolDetails(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            DBData.Primary.Model.School[] schools;

            // Only the school rows in this TDS context are removed. The sign-in record is not
            // touched by this method.
            using (var db = new TDSContext())
            {
                schools = db.Schools.Where(p => p.ID.Equals(schoolId)).ToArray();

                // An unknown ID yields an empty array, so nothing is removed and the save writes
                // nothing. The log call below still runs with that empty array.
                db.Schools.RemoveRange(schools);
                await db.SaveChangesAsync();
            }

            // The rows read before the delete are what gets logged, keyed by ID and showing Name
            // and Key.
            await Logging.Log.MultiLog(Logging.Log.Operation.Delete, Logging.Log.DataType.School, "ID", "{Name}", "Key", "Name", schools, requestorId);
        }

        /// <summary>
        /// RecycleSchool and RestoreSchool share SetSchoolRecycled; only the operation passed
        /// decides whether the stamp is set or cleared.
        /// </summary>
        public static async Task RecycleSchool(int schoolId, int requestorId)
        {
            await SetSchoolRecycled(schoolId, requestorId, Logging.Log.Operation.Recycle);
        }

        public static async Task RestoreSchool(int schoolId, int requestorId)
        {
            await SetSchoolRecycled(schoolId, requestorId, Logging.Log.Operation.Restore);
        }

        /// <summary>Marks the school recycled (or restores it) in its database and logs the change</summary>
        private static async Task SetSchoolRecycled(int schoolId, int requestorId, Logging.Log.Operation operation)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            DBData.Primary.Model.School[] schools;

            using (var db = new TDSContext())
            {
                schools = await db.Schools.Where(p => p.ID.Equals(schoolId)).ToArrayAsync();
                if (!schools.Any())
                    throw new Exception("Error: School not found.");

                foreach (var school in schools)
                {
                    // Recycle stamps the current time and the requester, and Restore clears both
                    // to null. Any other operation value also clears them, since only Recycle sets
                    // the stamp.
                    school.RecycledOn = operation == Logging.Log.Operation.Recycle ? ZenvaFen.DatesAndTimes.Now : null;
                    school.RecycledBy = operation == Logging.Log.Operation.Recycle ? requestorId : null;
                }
                await db.SaveChangesAsync();
            }

            // The log records the operation it was given, so a restore is logged as a restore.
            await Logging.Log.MultiLog(operation, Logging.Log.DataType.School, "ID", "{Name}", "Key", "Name", schools, requestorId);
        }

        /// <summary>
        /// Returns one migration that is still open and whose start time has passed. NotBefore is
        /// compared with UTC, matching MigrateSchool, which stores it converted to UTC.
        /// </summary>
        public static async Task<DatabaseMigration> GetNextMigration(int requestorId)
        {
            using (var ctx = await AuthContext.GetContext())
            {
                // Ordering by NotBefore descending picks the most recently due open migration
                // first. Example: of two open migrations due one hour and two hours ago, the one
                // due an hour ago is returned. If none is due, the result is null.
                return await ctx.DatabaseMigrations
                    .Where(a => a.Completed == null && a.NotBefore <= DateTime.UtcNow)
                    .OrderByDescending(a => a.NotBefore)
                    .FirstOrDefaultAsync();
            }
        }
        /// <summary>
        /// Returns the school's latest separation migration that is not cancelled, or null when
        /// there is none.
        /// </summary>
        public static async Task<DatabaseMigration> GetSchoolMigration(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var ctx = await AuthContext.GetContext())
            {
                // Completed ?? DateTime.UtcNow sorts an open migration as if it finished now,
                // which puts it ahead of any finished one. Example: with one migration finished
                // yesterday and one still open, the open one is returned; with only finished ones,
                // the most recently finished comes first.
                return await ctx.DatabaseMigrations
                    .Where(a => a.SchoolID == schoolId && a.Type == DatabaseMigration.MigrationType.Seperate && !a.Cancelled)
                    .OrderByDescending(a => a.Completed ?? DateTime.UtcNow)
                    .FirstOrDefaultAsync();
            }
        }
        public static async Task CancelSchoolMigration(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var ctx = await AuthContext.GetContext())
            {
                // Uses the same ordering as GetSchoolMigration, but cancelled rows are included.
                // An already cancelled migration can therefore be the one selected, and its
                // Completed value then stops the branch below.
                var migration = await ctx.DatabaseMigrations
                    .Where(a => a.SchoolID == schoolId && a.Type == DatabaseMigration.MigrationType.Seperate)
                    .OrderByDescending(a => a.Completed ?? DateTime.UtcNow)
                    .FirstOrDefaultAsync();

                // Acts only on a migration that is still open, with no Completed time and Complete
                // not set; otherwise nothing is changed.
                if (migration != null && migration.Completed == null && !migration.Complete)
                {
                    // SpecifyKind marks the stored start time as UTC before it is compared with
                    // the current UTC time. A migration whose start time has passed is kept and
                    // marked cancelled and completed now; one not yet due is deleted outright.
                    if (DateTime.SpecifyKind(migration.NotBefore, DateTimeKind.Utc) < DateTime.UtcNow)
                    {
                        migration.Cancelled = true;
                        migration.Completed = DateTime.UtcNow;
                    }
                    else
                        ctx.DatabaseMigrations.Remove(migration);

                    await ctx.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Schedules a new separation migration for the school and sends a queue message for it.
        /// </summary>
        public static async Task MigrateSchool(int schoolId, Model.MigrationOptions options, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var ctx = await AuthContext.GetContext())
            {
                //manage existing migrations first
                var existingMigrations = await ctx.DatabaseMigrations
                    .Where(a => a.SchoolID == schoolId)
                    .ToArrayAsync();
                // Every earlier migration for the school, of any type, gets a Completed time if it
                // lacked one. That takes it out of GetNextMigration and out of the open check in
                // CancelSchoolMigration, while already completed ones keep their time.
                foreach (var migration in existingMigrations)
                    migration.Completed = migration.Completed ?? DateTime.UtcNow;

                //add the new migration
                await ctx.DatabaseMigrations.AddAsync(new DatabaseMigration()
                {
                    SchoolID = schoolId,
                    Type = DatabaseMigration.MigrationType.Seperate,
                    Stage = 1,
                    IncludeLogs = options.IncludeLogs,
                    NotBefore = options.NotBefore.ToUniversalTime(),
                    Completed = null,
                    Cancelled = false,
                    Complete = false
                });

                // The row is saved before the message is sent, so a failed send leaves the row in
                // place. The message body is Migrate: followed by the school ID. A start time of
                // now or earlier is sent as null, and a later one is passed as NotBefore.
                await ctx.SaveChangesAsync();
            }

            //send to service bus
            await Business.ServiceBus.SendMessage(
                ZenvaFen.Settings.Settings.GetSetting("ServiceBusQueue_Migration", ""),
                $"Migrate:{schoolId}",
                options.NotBefore <= DateTime.UtcNow ? null : options.NotBefore,
                null);
        }

        /// <summary>Get a list of contacts by school</summary>
        public static async Task<IEnumerable<TDS_Contact>> GetSchoolContactList(int schoolId, bool notRecycled, int requestorId)
        {
            var resultList = new List<TDS_Contact>();

            using (var db = new TDSContext())
            {
                // Only the link row's recycled state is tested here. The person's own RecycledOn
                // is not checked, unlike in GetAllForSchool.
                var query = db.SchoolContacts.Where(p => p.SchoolID.Equals(schoolId));

                // notRecycled true keeps links with no RecycledOn, and false keeps only recycled
                // links, so the two calls never overlap.
                if (notRecycled) query = query.Where(p => !p.RecycledOn.HasValue);
                else query = query.Where(p => p.RecycledOn.HasValue);

                foreach (var contact in query)
                {
                    // Each wrapper pairs the link's Contact person with the link itself.
                    resultList.Add(new TDS_Contact(contact.Contact, contact));
                }
            }

            return resultList;
        }

        /// <summary>Get a new school contact</summary>
        public static TDS_Contact GetNewSchoolContact(int requestorId)
        {
            // The link carries SchoolID 0. AddSchoolContacts takes only the person from the
            // wrapper and builds its own links with the real school ID.
            return new Model.TDS_Contact(
                Business.PersonData.GetNewPerson(requestorId),
                new DBData.Primary.Model.SchoolContact() { SchoolID = 0}
            );
        }

        /// <summary>Insert an school contact into the data collection</summary>
        public static async Task<TDS_Contact> AddSchoolContact(int schoolId, int requestorId)
        {
            return await AddSchoolContact(GetNewSchoolContact(requestorId), schoolId, requestorId);
        }

        /// <summary>Insert a school contact into the data collection</summary>
        public static async Task<TDS_Contact> AddSchoolContact(TDS_Contact contact, int schoolId, int requestorId)
        {
            // Passes null for the import file type and ID. The first item of the batch result is
            // the added contact.
            return (await AddSchoolContacts(new TDS_Contact[] { contact }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>Insert a school contact into the data collection</summary>
        public static async Task<IEnumerable<TDS_Contact>> AddSchoolContacts(IEnumerable<TDS_Contact> contacts, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<TDS_Contact>();

            // An empty sequence returns an empty list without an access check or a database
            // context.
            if (contacts.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new TDSContext())
                {
                    foreach (var mContact in contacts)
                    {
                        // Audit fields are stamped only when the wrapper has no person yet. A
                        // wrapper that already holds a person keeps the values it carries.
                        if (!mContact.HasPerson)
                        {
                            mContact.CreatedBy = requestorId;
                            mContact.EditedBy = requestorId;
                            mContact.CreatedOn = ZenvaFen.DatesAndTimes.Now;
                            mContact.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        }

                        var person = mContact.PersonData;
                        // A person with an ID above 0 already exists. The throw happens before
                        // SaveChangesAsync, so nothing from the batch is saved, including contacts
                        // that came before it.
                        if (person.ID > 0)
                        {
                            throw new Exception("An existing school contact cannot be inserted, it must be updated");
                        }

                        // The person, its school-person link and its contact link are added
                        // together and tied by navigation, so the foreign keys are filled in when
                        // the batch is saved.
                        db.People.Add(person);
                        db.SchoolPeople.Add(new DBData.Primary.Model.SchoolPerson()
                        {
                            SchoolID = schoolId,
                            Person = person
                        });

                        var contact = new DBData.Primary.Model.SchoolContact()
                        {
                            SchoolID = schoolId,
                            Contact = person
                        };

                        db.SchoolContacts.Add(contact);

                        result.Add(new Model.TDS_Contact(person, contact));
                    }

                    // The log call receives this context and runs before SaveChangesAsync.
                    await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.Address, fileType, fileId, "ID", null, "FullName", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    foreach (var contact in result)
                    {
                        // RefreshIds is called on each wrapper only after the save, once the
                        // database has generated the new IDs.
                        contact.RefreshIds();
                    }
                }
            }

            return result;
        }

        /// <summary>Update an existing school contact on the data collection</summary>
        public static async Task UpdateSchoolContact(NORLAVEX_Person contact, int requestorId)
        {
            // Only the person record is updated, through PersonData.UpdatePerson. The school links
            // are left as they are.
            await Business.PersonData.UpdatePerson(contact.PersonData, requestorId);
        }

        /// <summary>Recycle the provided contact from the data collection</summary>
        public static async Task RecycleSchoolContact(int contactId, int requestorId)
        {
            await DataAccessSecurity.CheckContactAccess(contactId, requestorId);

            using (var db = new TDSContext())
            {
                // Recycles every contact link and school-person link for this person, across all
                // schools, and then the person itself, all in one save with the same requester.
                foreach (var contact in db.SchoolContacts.Where(p => p.ContactID.Equals(contactId)))
                {
                    // Each row gets its own call to ZenvaFen.DatesAndTimes.Now, so the stamps can
                    // differ slightly between rows.
                    contact.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    contact.RecycledBy = requestorId;
                }

                foreach (var contact in db.SchoolPeople.Where(p => p.PersonID.Equals(contactId)))
                {
                    contact.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    contact.RecycledBy = requestorId;
                }

                var query = db.People.Where(p => p.ID.Equals(contactId));

                // A missing person is skipped without an error, and the links found above are
                // still recycled.
                if (query.Any())
                {
                    var person = query.Take(1).Single();
                    person.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    person.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>Restore the provided contact on the data collection</summary>
        public static async Task RestoreSchoolContact(int contactId, int requestorId)
        {
            // Mirrors RecycleSchoolContact, clearing RecycledOn and RecycledBy on the links and on
            // the person for every school.
            await DataAccessSecurity.CheckContactAccess(contactId, requestorId);

            using (var db = new TDSContext())
            {
                foreach (var contact in db.SchoolContacts.Where(p => p.ContactID.Equals(contactId)))
                {
                    contact.RecycledOn = null;
                    contact.RecycledBy = null;
                }

                foreach (var contact in db.SchoolPeople.Where(p => p.PersonID.Equals(contactId)))
                {
                    contact.RecycledOn = null;
                    contact.RecycledBy = null;
                }

                var query = db.People.Where(p => p.ID.Equals(contactId));

                if (query.Any())
                {
                    var person = query.Take(1).Single();
                    person.RecycledOn = null;
                    person.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>Delete the provided contact from the data collection</summary>
        public static async Task DeleteSchoolContact(int contactId, int requestorId)
        {
            await DataAccessSecurity.CheckContactAccess(contactId, requestorId);

            using (var db = new TDSContext())
            {
                // Links in both tables are removed and saved first, so the person row is deleted
                // in a second save once nothing here still refers to it. An unknown ID removes
                // nothing.
                db.SchoolContacts.RemoveRange(db.SchoolContacts.Where(p => p.ContactID.Equals(contactId)));
                db.SchoolPeople.RemoveRange(db.SchoolPeople.Where(p => p.PersonID.Equals(contactId)));
                await db.SaveChangesAsync();

                db.People.RemoveRange(db.People.Where(p => p.ID.Equals(contactId)));
                await db.SaveChangesAsync();
            }
        }

        /// <summary>Get a list of school resources by school</summary>
        public static async Task<IEnumerable<TDS_SchoolResource>> GetSchoolResourceList(int schoolId, bool notRecycled, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var resourceList = new List<Model.TDS_SchoolResource>();

            using (var db = new TDSContext())
            {
                // RecycledOn.HasValue != notRecycled keeps active resources when notRecycled is
                // true and recycled ones when it is false.
                var query = db.SchoolResources.Where(p => p.SchoolId.Equals(schoolId) && p.RecycledOn.HasValue != notRecycled);

                if (query.Any())
                {
                    foreach (var resource in query)
                    {
                        resourceList.Add(new Model.TDS_SchoolResource(resource));
                    }
                }
            }

            // Returned as an array, so no match gives an empty array.
            return resourceList.ToArray();
        }

        /// <summary>Get a school resource by identity</summary>
        public static async Task<TDS_SchoolResource> GetSchoolResource(int resourceId, int requestorId)
        {
            // Access is checked for the resource ID before the lookup. A missing resource throws
            // the not-found exception.
            await DataAccessSecurity.CheckResourceAccess(resourceId, requestorId);
            Model.TDS_SchoolResource resource = null;

            using (var db = new TDSContext())
            {
                var query = db.SchoolResources.Where(p => p.Id.Equals(resourceId));

                if (query.Any())
                {
                    var data = query.Take(1).Single();
                    resource = new Model.TDS_SchoolResource(data);
                }
                else
                {
                    throw new Exception("Error: School resource not found.");
                }
            }

            return resource;
        }

        /// <summary>Get a school resource with the resource data populated by it's identity</summary>
        public static async Task<TDS_SchoolResource> GetSchoolResourceDetails(int resourceId, int requestorId)
        {
            // Reads the same row and builds the same wrapper as GetSchoolResource.
            await DataAccessSecurity.CheckResourceAccess(resourceId, requestorId);
            Model.TDS_SchoolResource resource = null;

            using (var db = new TDSContext())
            {
                var query = db.SchoolResources.Where(p => p.Id.Equals(resourceId));

                if (query.Any())
                {
                    var data = query.Take(1).Single();
                    resource = new Model.TDS_SchoolResource(data);
                }
                else
                {
                    throw new Exception("Error: School resource not found.");
                }
            }

            return resource;
        }

        /// <summary>Find a school resource by its name</summary>
        public static async Task<TDS_SchoolResource> FindSchoolResource(string resourceName, int schoolId, int requestorId)
        {
            Model.TDS_SchoolResource resource = null;

            using (var db = new TDSContext())
            {
                // Matches an active resource by exact name in the given school. No match returns
                // null rather than throwing, and Single throws when two or more active resources
                // share the name.
                var query = db.SchoolResources.Where(p => p.Name.Equals(resourceName) && p.SchoolId.Equals(schoolId) && !p.RecycledOn.HasValue);

                if (query.Any())
                {
                    var data = query.Single();
                    resource = new Model.TDS_SchoolResource(data);
                }
            }

            return resource;
        }

        /// <summary>Find a school resource by its name</summary>
        public static async Task<TDS_SchoolResource> FindSchoolResourceDetails(string resourceName, int schoolId, int requestorId)
        {
            Model.TDS_SchoolResource resource = null;

            using (var db = new TDSContext())
            {
                // Same query as FindSchoolResource, with the same behaviour on no match and on
                // duplicates.
                var query = db.SchoolResources.Where(p => p.Name.Equals(resourceName) && p.SchoolId.Equals(schoolId) && !p.RecycledOn.HasValue);

                if (query.Any())
                {
                    var data = query.Single();
                    resource = new Model.TDS_SchoolResource(data);
                }
            }

            return resource;
        }

        /// <summary>Get a new school resource</summary>
        public static async Task<TDS_SchoolResource> GetNewSchoolResource(int requestorId)
        {
            // The school is the requester's own school from UserData.GetUserSchool. The resource
            // starts with empty data and size 0, and nothing is saved here.
            var resource = new DBData.Primary.Model.SchoolResource()
            {
                SchoolId = (await Business.UserData.GetUserSchool(requestorId, requestorId)).ID,
                Name = "New Resource",
                Filename = "Unknown File",
                ResourceData = new byte[] { },
                Size = 0,
                CreatedBy = requestorId,
                CreatedOn = ZenvaFen.DatesAndTimes.Now,
                EditedBy = requestorId,
                EditedOn = ZenvaFen.DatesAndTimes.Now
            };

            return new Model.TDS_SchoolResource(resource);
        }

        /// <summary>Insert a school resource into the data collection</summary>
        public static async Task<TDS_SchoolResource> AddSchoolResource(int schoolId, int requestorId)
        {
            // Builds a blank resource and saves it through the overload below.
            return await AddSchoolResource(await GetNewSchoolResource(requestorId), schoolId, requestorId);
        }

        /// <summary>Insert a school resource into the data collection</summary>
        public static async Task<TDS_SchoolResource> AddSchoolResource(TDS_SchoolResource resource, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // A wrapper with an ID above 0 is refused. This check runs after the access check.
            if (resource.ID > 0)
            {
                throw new Exception("An existing school resource cannot be inserted, it must be updated");
            }

            // The audit fields are always overwritten with the requester and the current time,
            // whatever the wrapper held.
            resource.CreatedBy = requestorId;
            resource.CreatedOn = ZenvaFen.DatesAndTimes.Now;
            resource.EditedBy = requestorId;
            resource.EditedOn = ZenvaFen.DatesAndTimes.Now;

            using (var db = new TDSContext())
            {
                db.SchoolResources.Add(resource.SchoolResourceData);
                // Each resource is saved at once in its own context, and RefreshIds runs after the
                // save has produced the new ID.
                await db.SaveChangesAsync();
                resource.RefreshIds();
            }

            return resource;
        }

        /// <summary>Insert a school resource into the data collection</summary>
        public static async Task<IEnumerable<TDS_SchoolResource>> AddSchoolResource(IEnumerable<TDS_SchoolResource> resources, int schoolId, int requestorId)
        {
            var result = new List<TDS_SchoolResource>();

            // Resources are added one by one, each with its own access check and save, so a
            // failure leaves the earlier ones saved.
            foreach (var resource in resources)
                result.Add(await AddSchoolResource(resource, schoolId, requestorId));

            return result;
        }

        /// <summary>Update an existing school resource on the data collection</summary>
        public static async Task<TDS_SchoolResource> UpdateSchoolResource(TDS_SchoolResource resource, int requestorId)
        {
            // The access check runs before the ID check, so a new resource with ID 0 reaches the
            // access check first.
            await DataAccessSecurity.CheckResourceAccess(resource.ID, requestorId);

            if (resource.ID == 0)
            {
                throw new Exception("A new school resource cannot be updated, it must be inserted");
            }

            using (var db = new TDSContext())
            {
                var updateData = resource.SchoolResourceData;
                // Take(1).Single throws when no row has this ID.
                var resourceData = db.SchoolResources.Where(p => p.Id.Equals(resource.ID)).Take(1).Single();

                // Only the name, file name, data and size are copied. The school, audit and
                // recycle fields keep their stored values.
                resourceData.Name = updateData.Name;
                resourceData.Filename = updateData.Filename;
                resourceData.ResourceData = updateData.ResourceData;
                resourceData.Size = updateData.Size;

                await db.SaveChangesAsync();

                // The returned wrapper is rebuilt from the saved row, not from the inbound one.
                resource = new Model.TDS_SchoolResource(resourceData);
            }

            return resource;
        }

        /// <summary>Update an existing school resource on the data collection</summary>
        public static async Task<IEnumerable<TDS_SchoolResource>> UpdateSchoolResource(IEnumerable<TDS_SchoolResource> resources, int requestorId)
        {
            var result = new List<TDS_SchoolResource>();

            // Updates run one by one, each with its own access check and save, so a failure leaves
            // the earlier ones saved.
            foreach (var resource in resources)
                result.Add(await UpdateSchoolResource(resource, requestorId));

            return result;
        }

        /// <summary>Recycle the provided school resource from the data collection</summary>
        public static async Task RecycleSchoolResource(int resourceId, int requestorId)
        {
            await DataAccessSecurity.CheckResourceAccess(resourceId, requestorId);

            using (var db = new TDSContext())
            {
                // The loop recycles the resource if it exists, and an unknown ID changes nothing.
                foreach (var resource in db.SchoolResources.Where(p => p.Id.Equals(resourceId)))
                {
                    resource.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    resource.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>Restore the provided school resource on the data collection</summary>
        public static async Task RestoreSchoolResource(int resourceId, int requestorId)
        {
            await DataAccessSecurity.CheckResourceAccess(resourceId, requestorId);

            using (var db = new TDSContext())
            {
                foreach (var resource in db.SchoolResources.Where(p => p.Id.Equals(resourceId)))
                {
                    resource.RecycledOn = null;
                    resource.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>Delete the provided school resource from the data collection</summary>
        public static async Task DeleteSchoolResource(int resourceId, int requestorId)
        {
            await DataAccessSecurity.CheckResourceAccess(resourceId, requestorId);

            using (var db = new TDSContext())
            {
                // Removes the row outright; an unknown ID removes nothing.
                db.SchoolResources.RemoveRange(db.SchoolResources.Where(p => p.Id.Equals(resourceId)));
                await db.SaveChangesAsync();
            }
        }

        /// <summary>Get a list of contact addresses by school</summary>
        public static async Task<Dictionary<int, TDS_Address>> GetSchoolAddressList(bool notRecycled, int requestorId)
        {
            // Whether CheckTable grants Delete on the Address table decides which recycled
            // addresses are listed: with it, every recycled one; without it, only those recycled
            // by the requester.
            var canDeleteAll = await Business.DataAccessSecurity.CheckTable(Definitions.Enumerators.TablePermission.Delete, TableName.Address);

            using (var db = new TDSContext())
            {
                // Covers every school, not one. The recycled state tested is the address's own,
                // not the link's.
                var query = db.SchoolAddresses.Join(db.Addresses, sa => sa.AddressID, a => a.ID, (sa, a) => new { SchoolID = sa.SchoolID, Address = a });
                if (notRecycled)
                    query = query.Where(p => !p.Address.RecycledOn.HasValue);
                else
                    query = query.Where(p => p.Address.RecycledOn.HasValue && (canDeleteAll || p.Address.RecycledBy == requestorId));

                // Grouping runs in memory after the rows are read, and each school keeps only the
                // first address in its group, so a school with three addresses appears once. No
                // ordering here decides which address comes first.
                return query.AsEnumerable()
                    .GroupBy(p => p.SchoolID)
                    .Select(p => new { SchoolID = p.Key, Address = new TDS_Address(p.First().Address) })
                    .ToDictionary(p => p.SchoolID, p => p.Address);
            }
        }

        /// <summary>Get a list of contact addresses by school by id</summary>
        public static async Task<IEnumerable<TDS_Address>> GetSchoolAddressList(int schoolId, bool notRecycled, int requestorId)
        {
            var resultList = new List<TDS_Address>();

            using (var db = new TDSContext())
            {
                var canDeleteAll = await Business.DataAccessSecurity.CheckTable(Definitions.Enumerators.TablePermission.Delete, TableName.Address);
                // Same rules as the overload above, but for one school and returning every
                // matching address instead of one per school.
                var query = db.SchoolAddresses.Join(db.Addresses, sa => sa.AddressID, a => a.ID, (sa, a) => new { SchoolID = sa.SchoolID, Address = a })
                                .Where(p => p.SchoolID.Equals(schoolId));

                if (notRecycled) query = query.Where(p => !p.Address.RecycledOn.HasValue);
                else query = query.Where(p => p.Address.RecycledOn.HasValue && (canDeleteAll || p.Address.RecycledBy == requestorId));

                foreach (var address in query)
                {
                    resultList.Add(new TDS_Address(address.Address));
                }
            }

            return resultList;
        }

        /// <summary>Insert an address into the data collection</summary>
        public static async Task<TDS_Address> AddSchoolAddress(int schoolId, int requestorId)
        {
            // Builds a blank address from ContactData.GetNewAddress and adds it through the batch
            // method.
            return await AddSchoolAddress(ContactData.GetNewAddress(requestorId), schoolId, requestorId);
        }

        /// <summary>Insert an address into the data collection</summary>
        public static async Task<TDS_Address> AddSchoolAddress(TDS_Address address, int schoolId, int requestorId)
        {
            return (await AddSchoolAddresses(new TDS_Address[] { address }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>Insert an address into the data collection</summary>
        public static async Task<IEnumerable<TDS_Address>> AddSchoolAddresses(IEnumerable<TDS_Address> addresses, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<TDS_Address>();

            // Follows the same batch pattern as AddSchoolContacts. An empty input does nothing,
            // any address with an ID above 0 throws before the single save, and each link ties the
            // address to the school by navigation.
            if (addresses.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new TDSContext())
                {
                    foreach (var mAddress in addresses)
                    {
                        if (!mAddress.HasAddress)
                        {
                            mAddress.CreatedBy = requestorId;
                            mAddress.EditedBy = requestorId;
                            mAddress.CreatedOn = ZenvaFen.DatesAndTimes.Now;
                            mAddress.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        }

                        var address = mAddress.AddressData;
                        if (address.ID > 0)
                        {
                            throw new Exception("An existing school address cannot be inserted, it must be updated");
                        }

                        db.Addresses.Add(address);
                        db.SchoolAddresses.Add(
                            new DBData.Primary.Model.SchoolAddress()
                            {
                                SchoolID = schoolId,
                                Address = address
                            }
                        );

                        result.Add(new TDS_Address(address));
                    }

                    // Logged under the Address data type, with Line1 as the display field.
                    await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.Address, fileType, fileId, "ID", null, "Line1", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    foreach(var address in result)
                    {
                        address.RefreshIds();
                    }
                }
            }

            return result;
        }

        /// <summary>Recycle the provided address from the data collection</summary>
        public static async Task RecycleSchoolAddress(int schoolId, int addressId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                // Finds the link between this school and the address. If there is none, nothing is
                // changed and no error is raised.
                var query = db.SchoolAddresses.Where(p => p.SchoolID.Equals(schoolId) && p.AddressID.Equals(addressId));

                if (query.Any())
                {
                    // Both the link and the address itself are stamped, so the address is listed
                    // as recycled by GetSchoolAddressList, which tests the address's own
                    // RecycledOn.
                    var address = query.Take(1).Single();
                    address.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    address.RecycledBy = requestorId;
                    address.Address.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    address.Address.RecycledBy = requestorId;
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Restore the provided address on the data collection</summary>
        public static async Task RestoreSchoolAddress(int schoolId, int addressId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                var query = db.SchoolAddresses.Where(p => p.SchoolID.Equals(schoolId) && p.AddressID.Equals(addressId));

                if (query.Any())
                {
                    // Clears the stamps on both the link and the address.
                    var address = query.Take(1).Single();
                    address.RecycledOn = null;
                    address.RecycledBy = null;
                    address.Address.RecycledOn = null;
                    address.Address.RecycledBy = null;
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Delete the provided address from the data collection</summary>
        public static async Task DeleteSchoolAddress(int schoolId, int addressId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                var query = db.SchoolAddresses.Where(p => p.SchoolID.Equals(schoolId) && p.AddressID.Equals(addressId));

                // The delete goes ahead only when this school has a link to the address. The link
                // is removed and saved before the address row is removed in a second save.
                if (query.Any())
                {
                    db.SchoolAddresses.RemoveRange(query);
                    await db.SaveChangesAsync();
                    db.Addresses.RemoveRange(db.Addresses.Where(p => p.ID.Equals(addressId)));
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Get a list of contact numbers by school by id</summary>
        public static async Task<IEnumerable<NORLAVEX_Number>> GetSchoolNumberList(int schoolId, bool notRecycled, int requestorId)
        {
            var resultList = new List<NORLAVEX_Number>();

            using (var db = new TDSContext())
            {
                var canDeleteAll = await Business.DataAccessSecurity.CheckTable(Definitions.Enumerators.TablePermission.Delete, TableName.Number);
                // Uses the same recycled and permission rules as the address list, applied to the
                // Number table.
                var query = db.SchoolNumbers.Join(db.Numbers, sn => sn.NumberID, n => n.ID, (sn, n) => new { SchoolID = sn.SchoolID, Number = n })
                                .Where(p => p.SchoolID.Equals(schoolId));

                if (notRecycled) query = query.Where(p => !p.Number.RecycledOn.HasValue);
                else query = query.Where(p => p.Number.RecycledOn.HasValue && (canDeleteAll || p.Number.RecycledBy == requestorId));

                foreach (var number in query)
                {
                    resultList.Add(new Model.NORLAVEX_Number(number.Number));
                }
            }

            return resultList;
        }

        /// <summary>Insert a number into the data collection</summary>
        public static async Task<NORLAVEX_Number> AddSchoolNumber(int schoolId, int requestorId)
        {
            // Builds a blank number from ContactData.GetNewNumber and adds it through the batch
            // method.
            return await AddSchoolNumber(ContactData.GetNewNumber(requestorId), schoolId, requestorId);
        }

        /// <summary>Insert a number into the data collection</summary>
        public static async Task<NORLAVEX_Number> AddSchoolNumber(NORLAVEX_Number number, int schoolId, int requestorId)
        {
            return (await AddSchoolNumbers(new NORLAVEX_Number[] { number }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>Insert a number into the data collection</summary>
        public static async Task<IEnumerable<NORLAVEX_Number>> AddSchoolNumbers(IEnumerable<NORLAVEX_Number> numbers, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<NORLAVEX_Number>();

            // Follows the same batch pattern as AddSchoolAddresses, logging under the Number data
            // type with PhoneNumber as the display field.
            if (numbers.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new TDSContext())
                {
                    foreach (var mNumber in numbers)
                    {
                        if (!mNumber.HasNumber)
                        {
                            mNumber.CreatedBy = requestorId;
                            mNumber.EditedBy = requestorId;
                            mNumber.CreatedOn = ZenvaFen.DatesAndTimes.Now;
                            mNumber.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        }

                        var number = mNumber.NumberData;
                        if (number.ID > 0)
                        {
                            throw new Exception("An existing school number cannot be inserted, it must be updated");
                        }

                        db.Numbers.Add(number);
                        db.SchoolNumbers.Add(
                            new DBData.Primary.Model.SchoolNumber()
                            {
                                SchoolID = schoolId,
                                Number = number
                            }
                        );

                        result.Add(new NORLAVEX_Number(number));
                    }

                    await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.Number, fileType, fileId, "ID", null, "PhoneNumber", "ID", "ID", result.ToArray(), requestorId, schoolId,db);

                    await db.SaveChangesAsync();

                    foreach (var number in result)
                    {
                        number.RefreshIds();
                    }
                }
            }

            return result;
        }

        /// <summary>Recycle the provided number from the data collection</summary>
        public static async Task RecycleSchoolNumber(int schoolId, int numberId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                // Recycle, restore and delete for numbers mirror the address versions: they act
                // only through an existing school link and change nothing when it is missing.
                var query = db.SchoolNumbers.Where(p => p.SchoolID.Equals(schoolId) && p.NumberID.Equals(numberId));

                if (query.Any())
                {
                    // Both the link and the number are stamped.
                    var number = query.Take(1).Single();
                    number.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    number.RecycledBy = requestorId;
                    number.Number.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    number.Number.RecycledBy = requestorId;
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Restore the provided number on the data collection</summary>
        public static async Task RestoreSchoolNumber(int schoolId, int numberId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                var query = db.SchoolNumbers.Where(p => p.SchoolID.Equals(schoolId) && p.NumberID.Equals(numberId));

                if (query.Any())
                {
                    var number = query.Take(1).Single();
                    number.RecycledOn = null;
                    number.RecycledBy = null;
                    number.Number.RecycledOn = null;
                    number.Number.RecycledBy = null;
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Delete the provided number from the data collection</summary>
        public static async Task DeleteSchoolNumber(int schoolId, int numberId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                var query = db.SchoolNumbers.Where(p => p.SchoolID.Equals(schoolId) && p.NumberID.Equals(numberId));

                if (query.Any())
                {
                    // The link is removed and saved before the number row.
                    db.SchoolNumbers.RemoveRange(query);
                    await db.SaveChangesAsync();
                    db.Numbers.RemoveRange(db.Numbers.Where(p => p.ID.Equals(numberId)));
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Get a list of contact email addresses by school</summary>
        public static async Task<IEnumerable<Model.Email.TDS_EmailAddress>> GetSchoolEmailAddressList(int schoolId, bool notRecycled, int requestorId)
        {
            var resultList = new List<Model.Email.TDS_EmailAddress>();

            using (var db = new TDSContext())
            {
                // Only the email address's own recycled state is tested. Unlike the address and
                // number lists, no delete permission narrows the recycled set.
                var query = db.SchoolEmailAddresses.Join(db.EmailAddresses, uea => uea.EmailAddressID, ea => ea.ID, (uea, ea) => new { SchoolID = uea.SchoolID, EmailAddress = ea })
                                            .Where(p => p.SchoolID.Equals(schoolId));

                if (notRecycled) query = query.Where(p => !p.EmailAddress.RecycledOn.HasValue);
                else query = query.Where(p => p.EmailAddress.RecycledOn.HasValue);

                foreach (var address in query)
                {
                    resultList.Add(new Model.Email.TDS_EmailAddress(address.EmailAddress));
                }
            }

            return resultList;
        }

        /// <summary>Insert an address into the data collection</summary>
        public static async Task<TDS_EmailAddress> AddSchoolEmailAddress(int schoolId, string address, int requestorId)
        {
            // Sets the given text on a blank email address before it is added.
            var emailAddress = ContactData.GetNewEmailAddress(requestorId);
            emailAddress.Address = address;
            return await AddSchoolEmailAddress(emailAddress, schoolId, requestorId);
        }

        /// <summary>Insert an email address into the data collection</summary>
        public static async Task<TDS_EmailAddress> AddSchoolEmailAddress(TDS_EmailAddress address, int schoolId, int requestorId)
        {
            return (await AddSchoolEmailAddresses(new TDS_EmailAddress[] { address }, schoolId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>Insert an email address into the data collection</summary>
        public static async Task<IEnumerable<TDS_EmailAddress>> AddSchoolEmailAddresses(IEnumerable<TDS_EmailAddress> addresses, int schoolId, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            var result = new List<TDS_EmailAddress>();

            // Same batch pattern as the address and number adds: an empty input does nothing, and
            // an ID above 0 throws before the single save.
            if (addresses.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new TDSContext())
                {
                    foreach (var mAddress in addresses)
                    {
                        if (!mAddress.HasEmailAddress)
                        {
                            mAddress.CreatedBy = requestorId;
                            mAddress.EditedBy = requestorId;
                            mAddress.CreatedOn = ZenvaFen.DatesAndTimes.Now;
                            mAddress.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        }

                        var address = mAddress.EmailAddressData;
                        if (address.ID > 0)
                        {
                            throw new Exception("An existing school address cannot be inserted, it must be updated");
                        }

                        db.EmailAddresses.Add(address);
                        db.SchoolEmailAddresses.Add(
                            new DBData.Primary.Model.SchoolEmailAddress()
                            {
                                SchoolID = schoolId,
                                EmailAddress = address
                            }
                        );

                        result.Add(new TDS_EmailAddress(address, false));
                    }

                    await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.EmailAddress, fileType, fileId, "ID", null, "Address", "ID", "ID", result.ToArray(), requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    foreach (var address in result)
                    {
                        address.RefreshIds();
                    }
                }
            }

            return result;
        }

        /// <summary>Recycle the provided email address from the data collection</summary>
        public static async Task RecycleSchoolEmailAddress(int schoolId, int emailAddressId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                // Acts only through an existing link, and stamps both the link and the email
                // address.
                var query = db.SchoolEmailAddresses.Where(p => p.SchoolID.Equals(schoolId) && p.EmailAddressID.Equals(emailAddressId));

                if (query.Any())
                {
                    var address = query.Take(1).Single();
                    address.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    address.RecycledBy = requestorId;
                    address.EmailAddress.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    address.EmailAddress.RecycledBy = requestorId;
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Restore the provided email address on the data collection</summary>
        public static async Task RestoreSchoolEmailAddress(int schoolId, int emailAddressId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                var query = db.SchoolEmailAddresses.Where(p => p.SchoolID.Equals(schoolId) && p.EmailAddressID.Equals(emailAddressId));

                if (query.Any())
                {
                    var address = query.Take(1).Single();
                    address.RecycledOn = null;
                    address.RecycledBy = null;
                    address.EmailAddress.RecycledOn = null;
                    address.EmailAddress.RecycledBy = null;
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Delete the provided email address from the data collection</summary>
        public static async Task DeleteSchoolEmailAddress(int schoolId, int emailAddressId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            using (var db = new TDSContext())
            {
                var query = db.SchoolEmailAddresses.Where(p => p.SchoolID.Equals(schoolId) && p.EmailAddressID.Equals(emailAddressId));

                if (query.Any())
                {
                    // The link is removed and saved before the email address row.
                    db.SchoolEmailAddresses.RemoveRange(query);
                    await db.SaveChangesAsync();
                    db.EmailAddresses.RemoveRange(db.EmailAddresses.Where(p => p.ID.Equals(emailAddressId)));
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>Set up a school from tdf file</summary>
        public static async Task<Model.NORLAVEX_ImportLog> SetupFromTimetableFile(int schoolId, int tdfId, Model.SchoolSetupOptions options, int requestorId, Guid authenticationSession, ILogger logger)
        {
            // Runs the imports from the timetable file one after another in a fixed order:
            // faculties, year levels, students, teachers, subjects, rooms, then areas. Each step's
            // upsert counts and skipped items are appended in that same order.
            var result = new Model.NORLAVEX_ImportLog();

            // The temp variable is reused for every step. An exception in any import stops the
            // chain, and the steps already run are not undone here.
            var temp = await FacultyData.ImportFromTDF(schoolId, tdfId, requestorId, authenticationSession, logger, options);

            result.UpsertCounts.AddRange(temp.UpsertCounts);
            result.SkippedItems.AddRange(temp.SkippedItems);

            temp = await YearLevelData.ImportFromTDF(schoolId, tdfId, requestorId, authenticationSession, logger, options);

            result.UpsertCounts.AddRange(temp.UpsertCounts);
            result.SkippedItems.AddRange(temp.SkippedItems);

            temp = await StudentData.ImportFromTDF(schoolId, tdfId, requestorId, authenticationSession, logger, options);

            result.UpsertCounts.AddRange(temp.UpsertCounts);
            result.SkippedItems.AddRange(temp.SkippedItems);

            temp = await TeacherData.ImportFromTDF(schoolId, tdfId, requestorId, authenticationSession, logger, options);

            result.UpsertCounts.AddRange(temp.UpsertCounts);
            result.SkippedItems.AddRange(temp.SkippedItems);

            temp = await SubjectData.ImportFromTDF(schoolId, tdfId, requestorId, authenticationSession, logger, options);

            result.UpsertCounts.AddRange(temp.UpsertCounts);
            result.SkippedItems.AddRange(temp.SkippedItems);

            temp = await RoomData.ImportFromTDF(schoolId, tdfId, requestorId, authenticationSession, logger, options);

            result.UpsertCounts.AddRange(temp.UpsertCounts);
            result.SkippedItems.AddRange(temp.SkippedItems);

            temp = await AreaData.ImportFromTDF(schoolId, tdfId, requestorId, authenticationSession, logger, options);

            result.UpsertCounts.AddRange(temp.UpsertCounts);
            result.SkippedItems.AddRange(temp.SkippedItems);

            return result;
        }

        /// <summary>
        /// Run an operation against all schools in the system
        /// </summary>
        public static async Task RunEachDB(Func<Task> operation, ILogger? logger = null)
        {
            var dbList = new string[] { };

            using (var ctx = await AuthContext.GetContext())
            {
                // Reads every school's database name from the sign-in database. Distinct means a
                // database shared by several schools is visited once.
                dbList = await ctx.Schools
                    .Select(a => a.Database)
                    .Distinct()
                    .ToArrayAsync();
            }

            // Databases are processed one at a time. The operation takes no argument, and
            // TDSContext.SingleDatabaseContext receives the database name alongside it. An
            // exception from any database stops the loop, and the remaining databases are skipped.
            foreach (var dbName in dbList)
            {
                logger?.LogInformation("Database context switched to " + dbName);
                await DBData.Primary.TDSContext.SingleDatabaseContext(dbName, operation, logger);
                logger?.LogInformation("Database context switched from " + dbName);
            }
            logger?.LogInformation("Leaving database switching context");
        }

        /// <summary>
        /// Run an operation against all schools in the system
        /// </summary>
        public static async Task<IEnumerable<T>> RunEachDB<T>(Func<Task<T>> operation, ILogger? logger = null)
        {
            var dbList = new string[] { };

            using (var ctx = await AuthContext.GetContext())
            {
                dbList = await ctx.Schools
                    .Select(a => a.Database)
                    .Distinct()
                    .ToArrayAsync();
            }

            // Collects one result per database, in the order the names were read. This overload
            // writes to Trace instead of a logger and passes null as the logger.
            var result = new List<T>();
            foreach (var dbName in dbList)
            {
                Trace.WriteLine("Database context switched to " + dbName);
                result.Add(await DBData.Primary.TDSContext.SingleDatabaseContext(dbName, operation, null));
            }
            Trace.WriteLine("Leaving database switching context");

            return result;
        }

        /// <summary>
        /// Run an operation for a particular school as identified by id
        /// </summary>
        public static async Task RunSchoolDB(long schoolId, Func<Task> operation, ILogger logger)
        {
            string dbName;
            using (var ctx = await AuthContext.GetContext())
            {
                dbName = await ctx.Schools
                    .Where(a => a.SchoolID == schoolId)
                    .Select(a => a.Database)
                    .FirstOrDefaultAsync();
            }

            // Null or empty means the school has no sign-in record or no database set, and the
            // method throws before running the operation.
            if (String.IsNullOrEmpty(dbName))
                throw new Exception("School database could not be identified");

            Trace.WriteLine("Database context switched to " + dbName);
            await DBData.Primary.TDSContext.SingleDatabaseContext(dbName, operation, logger);
            Trace.WriteLine("Leaving database switching context");
        }

        /// <summary>
        /// Run an operation for a particular database
        /// </summary>
        public static async Task RunDB(string dbName, Func<Task> operation, ILogger logger)
        {
            // Runs the operation against the named database with no lookup and no check that any
            // school uses it.
            Trace.WriteLine("Database context switched to " + dbName);
            await DBData.Primary.TDSContext.SingleDatabaseContext(dbName, operation, logger);
            Trace.WriteLine("Leaving database switching context");
        }

        /// <summary>
        /// Run an operation for a particular database
        /// </summary>
        public static async Task<T> RunDB<T>(string dbName, Func<Task<T>> operation, ILogger logger)
        {
            Trace.WriteLine("Database context switched to " + dbName);
            // The operation's result is returned unchanged.
            var result = await DBData.Primary.TDSContext.SingleDatabaseContext(dbName, operation, logger);
            Trace.WriteLine("Leaving database switching context");
            return result;
        }
    }
}
