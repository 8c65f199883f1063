/*
 * Reads and writes one dashboard per school, together with its banner and its widgets' contacts,
 * files and urls. Add creates the whole graph after checking that the school has no dashboard yet,
 * stamping every widget and child with the requestor and the current UTC time. Update loads the
 * stored graph and merges the incoming one into it: items are matched by ID and then updated,
 * added or removed. Widget edits are recorded as change sets. ContactList and ActivityListByUser
 * look up the school's timezone in the authentication database and pass the local time to a stored
 * procedure. Each method opens and disposes its own contexts.
 */
using Microsoft.EntityFrameworkCore;
#nullable disable

namespace SelteRia.Business
{
    public class DashboardData
    {
        /// <summary>
        /// Counts the dashboards stored for the school. Add refuses a second dashboard, so when
        /// data goes through Add this is 0 or 1.
        /// </summary>
        public static async Task<int> Count(int schoolId)
        {
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                return await ctx.Dashboards.CountAsync(a => a.SchoolID == schoolId);
            }
        }

        /// <summary>
        /// Returns the school's dashboard with its banner and each widget's contacts, files and
        /// urls loaded, or null when the school has none.
        /// </summary>
        public static async Task<DBData.Primary.Model.Dashboard> Get(int schoolId, int requestorId, Guid authToken)
        {
            // Permissions are fetched before any dashboard query; they are resolved from the
            // requestor ID and auth token.
            var permissions = await AuthenticationData.GetUserPermissions(requestorId, authToken);

            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // The admin-write check on applications chooses this branch; it loads the same
                // graph as the query below.
                if(permissions.CanAdminWrite(ZenvaFen.Security.Security.Permission.Applications))
                    return await ctx.Dashboards.Include(a => a.Banner)
                        .Include(a => a.Widgets).ThenInclude(a => a.Contacts)
                        .Include(a => a.Widgets).ThenInclude(a => a.Files)
                        .Include(a => a.Widgets).ThenInclude(a => a.Urls).FirstOrDefaultAsync(a => a.SchoolID == schoolId);

                return await ctx.Dashboards.Include(a => a.Banner)
                        .Include(a => a.Widgets).ThenInclude(a => a.Contacts)
                        .Include(a => a.Widgets).ThenInclude(a => a.Files)
                        .Include(a => a.Widgets).ThenInclude(a => a.Urls).FirstOrDefaultAsync(a => a.SchoolID == schoolId);
            }
        }

        /// <summary>
        /// Returns the stored procedure's contact rows for the school and user, computed against
        /// the school's current local time.
        /// </summary>
        public static async Task<IEnumerable<DBData.Primary.SPModels.MP_GetContactResult>> ContactList(int schoolID, int userID)
        {
            using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext())
            {
                using (DBData.Primary.TDSContext ctx2 = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    // The school record lives in the authentication database and supplies the
                    // timezone; an unknown school ID throws before the stored procedure runs.
                    var school = await ctx.Schools.FirstOrDefaultAsync(a => a.SchoolID == schoolID);
                    if (school == null)
                        throw new Exception("School not found");

                    // Converts the present UTC instant into the school's own timezone, so the
                    // procedure sees the school's wall-clock time rather than the server's.
                    DateTime now = ZenvaFen.TimeZones.TimeZoneManagement.ConvertTime(DateTime.UtcNow, school.Timezone);

                    // The procedure runs on the primary context, which is separate from the one
                    // used for the school lookup.
                    return await ctx2.StoredProcedures.MP_GetContacts(schoolID, now, userID);
                }
            }
        }

        /// <summary>
        /// Same flow as ContactList: school lookup, timezone conversion, then the activity
        /// procedure for that user.
        /// </summary>
        public static async Task<IEnumerable<DBData.Primary.SPModels.MP_GetActivityResult>> ActivityListByUser(int schoolID, int userID)
        {
            using (DBData.Authentication.AuthContext ctx = await DBData.Authentication.AuthContext.GetContext())
            {
                using (DBData.Primary.TDSContext ctx2 = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    var school = await ctx.Schools.FirstOrDefaultAsync(a => a.SchoolID == schoolID);
                    if (school == null)
                        throw new Exception("School not found");

                    // The local time is taken here, after the lookup has succeeded, and is passed
                    // as the procedure's "now" argument.
                    DateTime now = ZenvaFen.TimeZones.TimeZoneManagement.ConvertTime(DateTime.UtcNow, school.Timezone);

                    return await ctx2.StoredProcedures.MP_GetActivity(schoolID, now, userID);
                }
            }
        }


        /// <summary>
        /// Creates the school's dashboard from the full incoming graph and returns the same object
        /// after saving. Banner, Widgets and every widget's Contacts, Files and Urls must be
        /// non-null, because each is dereferenced or enumerated.
        /// </summary>
        public static async Task<DBData.Primary.Model.Dashboard> Add(DBData.Primary.Model.Dashboard dash, int schoolId, int requestorId)
        {
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                //ensure a dashboard doesnt already exist
                var existing = await ctx.Dashboards.FirstOrDefaultAsync(a => a.SchoolID == schoolId);
                // Only one dashboard per school is allowed; a second Add for the same school
                // throws and saves nothing.
                if (existing != null)
                    throw new Exception("A dashboard already exists for this school");

                // The school ID comes from the argument, overriding whatever the incoming object
                // carried.
                dash.SchoolID = schoolId;
                // Setting the back-reference ties the banner to this dashboard when the graph is
                // added to the context.
                dash.Banner.Dashboard = dash;

                //Copy creation properties
                foreach (var widget in dash.Widgets)
                {
                    // Each widget is linked back to the dashboard and stamped as both created and
                    // edited by the requestor; any recycled marks are cleared so the new item
                    // starts active.
                    widget.Dashboard = dash;
                    widget.CreatedBy = requestorId;
                    widget.CreatedOn = DateTime.UtcNow;
                    widget.EditedBy = requestorId;
                    widget.EditedOn = DateTime.UtcNow;
                    widget.RecycledBy = null;
                    widget.RecycledOn = null;

                    // Contacts, files and urls get the same treatment: a back-reference to their
                    // widget, creation and edit stamps, and cleared recycle fields.
                    foreach (var contact in widget.Contacts)
                    {
                        contact.Widget = widget;
                        contact.CreatedBy = requestorId;
                        contact.CreatedOn = DateTime.UtcNow;
                        contact.EditedBy = requestorId;
                        contact.EditedOn = DateTime.UtcNow;
                        contact.RecycledBy = null;
                        contact.RecycledOn = null;
                    }

                    foreach (var file in widget.Files)
                    {
                        file.Widget = widget;
                        file.CreatedBy = requestorId;
                        file.CreatedOn = DateTime.UtcNow;
                        file.EditedBy = requestorId;
                        file.EditedOn = DateTime.UtcNow;
                        file.RecycledBy = null;
                        file.RecycledOn = null;
                    }

                    foreach (var url in widget.Urls)
                    {
                        url.Widget = widget;
                        url.CreatedBy = requestorId;
                        url.CreatedOn = DateTime.UtcNow;
                        url.EditedBy = requestorId;
                        url.EditedOn = DateTime.UtcNow;
                        url.RecycledBy = null;
                        url.RecycledOn = null;
                    }
                }

                //Enqueue
                ctx.Dashboards.Add(dash);

                // Logs the addition with the same context that holds the queued dashboard, before
                // SaveChangesAsync runs.
                await Logging.Log.MultiLog(
                        Logging.Log.Operation.Add,
                        Logging.Log.DataType.Dashboard,
                        null,
                        null,
                        "ID",
                        "ID",
                        "ID",
                        "ID",
                        new[] { dash },
                        requestorId,
                        ctx
                    );

                //save db changes
                await ctx.SaveChangesAsync();
            }
            return dash;
        }

        /// <summary>
        /// Merges the incoming dashboard into the stored one for the school. The banner is
        /// overwritten. Widgets and their children are matched by ID: matches are updated,
        /// unmatched incoming items are added, and stored items absent from the input are removed.
        /// Returns the incoming object, not the stored entity.
        /// </summary>
        public static async Task<DBData.Primary.Model.Dashboard> Update(DBData.Primary.Model.Dashboard dash, int schoolId, int requestorId)
        {
            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, true))
            {
                // Collects one change set per existing widget; these are written through a second
                // context near the end.
                Logging.TypedLogChangeSetCollection<DBData.Primary.Model.Widget> logs = new();

                // Query existing dashboard and include all widgets and their files and contacts
                var dbItem = await ctx.Dashboards
                    .Include(a => a.Banner)
                    .Include(a => a.Widgets)
                        .ThenInclude(a => a.Contacts)
                    .Include(a => a.Widgets)
                        .ThenInclude(a => a.Files)
                    .Include(a => a.Widgets)
                        .ThenInclude(a => a.Urls)
                    .FirstOrDefaultAsync(a => a.SchoolID == schoolId);

                // Update never creates a dashboard; a school without one must go through Add
                // first.
                if (dbItem == null)
                    throw new Exception("No dashboard found for this school");

                //Update banner details
                var dbBanner = dbItem.Banner;
                // Only token, style, colour and enabled are copied onto the stored banner, and
                // dash.Banner must be non-null.
                dbBanner.Token = dash.Banner.Token;
                dbBanner.Style = dash.Banner.Style;
                dbBanner.Colour = dash.Banner.Colour;
                dbBanner.Enabled = dash.Banner.Enabled;

                //Widgets which already exist, and ones which need to be added
                foreach (var widget in dash.Widgets)
                {
                    // Matching is by ID alone; an incoming widget whose ID matches no stored
                    // widget is treated as new.
                    var dbWidget = dbItem.Widgets.FirstOrDefault(a => a.ID == widget.ID);
                    // A new widget is stamped and attached as it stands; its contacts, files and
                    // urls go in with it and are not stamped here.
                    if (dbWidget == null)
                    {
                        //Copy creation properties for new widgets
                        widget.CreatedBy = requestorId;
                        widget.CreatedOn = DateTime.UtcNow;
                        widget.EditedBy = requestorId;
                        widget.EditedOn = DateTime.UtcNow;
                        widget.RecycledBy = null;
                        widget.RecycledOn = null;

                        dbItem.Widgets.Add(widget);
                    }
                    else
                    {
                        //Update the existing widget with new properties
                        var changeSet = new Logging.TypedLogChangeSet<DBData.Primary.Model.Widget>(dbWidget.ID, dbWidget.Name, null, dbWidget);
                        // Each call names one property to compare between the stored and incoming
                        // widget: type, name, description and enabled. The change set records
                        // these for the log.
                        changeSet.LoggedChange(dbWidget, widget, nameof(dbWidget.Type));
                        changeSet.LoggedChange(dbWidget, widget, nameof(dbWidget.Name));
                        changeSet.LoggedChange(dbWidget, widget, nameof(dbWidget.Description));
                        changeSet.LoggedChange(dbWidget, widget, nameof(dbWidget.Enabled));
                        logs.Add(changeSet);

                        // Existing widgets get fresh edit stamps whether or not any of the four
                        // properties changed.
                        dbWidget.EditedBy = requestorId;
                        dbWidget.EditedOn = DateTime.UtcNow;


                        //Contacts which need updating or added
                        foreach (var contact in widget.Contacts)
                        {
                            // The ID != 0 guard makes every incoming contact with ID 0 count as
                            // new. Example: incoming IDs [5, 0] against stored [5, 7] updates 5,
                            // adds the 0 entry, and the loop below removes 7.
                            var dbContact = dbWidget.Contacts.FirstOrDefault(a => contact.ID != 0 && a.ID == contact.ID);
                            if (dbContact == null)
                            {
                                //New contact
                                contact.CreatedBy = requestorId;
                                contact.CreatedOn = DateTime.UtcNow;
                                contact.EditedBy = requestorId;
                                contact.EditedOn = DateTime.UtcNow;
                                contact.RecycledBy = null;
                                contact.RecycledOn = null;

                                dbWidget.Contacts.Add(contact);
                            }
                            else
                            {
                                // For an existing contact, only type and person are copied, plus
                                // the edit stamps.
                                dbContact.Type = contact.Type;
                                dbContact.PersonID = contact.PersonID;

                                dbContact.EditedBy = requestorId;
                                dbContact.EditedOn = DateTime.UtcNow;
                            }
                        }

                        //Now remove any existing contacts that are no longer in the set
                        foreach (var contact in dbWidget.Contacts.Where(a => a.ID != 0).ToArray())
                        {
                            // The ID != 0 filter on the loop keeps stored entries with ID 0 out of
                            // this check. That includes contacts just added above without an ID,
                            // which would otherwise match nothing and be removed again.
                            if (!widget.Contacts.Any(a => a.ID == contact.ID))
                                dbWidget.Contacts.Remove(contact);
                        }

                        //Files which need updating or added
                        foreach (var file in widget.Files)
                        {
                            // Files follow the contact rules: ID 0 means new, a matched ID
                            // updates, and a stored ID missing from the input is removed.
                            var dbFile = dbWidget.Files.FirstOrDefault(a => file.ID != 0 && a.ID == file.ID);
                            if (dbFile == null)
                            {
                                //New file
                                file.CreatedBy = requestorId;
                                file.CreatedOn = DateTime.UtcNow;
                                file.EditedBy = requestorId;
                                file.EditedOn = DateTime.UtcNow;
                                file.RecycledBy = null;
                                file.RecycledOn = null;

                                dbWidget.Files.Add(file);
                            }
                            else
                            {
                                // File name, display name and storage token are the only file
                                // fields copied from the input.
                                dbFile.FileName = file.FileName;
                                dbFile.DisplayName = file.DisplayName;
                                dbFile.StorageToken = file.StorageToken;

                                dbFile.EditedBy = requestorId;
                                dbFile.EditedOn = DateTime.UtcNow;
                            }
                        }

                        //Now remove any existing files that are no longer in the set
                        foreach (var file in dbWidget.Files.Where(a => a.ID != 0).ToArray())
                        {
                            // Same snapshot-and-compare removal as for contacts, applied to files.
                            if (!widget.Files.Any(a => a.ID == file.ID))
                                dbWidget.Files.Remove(file);
                        }

                        //Urls which need updating or added
                        foreach (var url in widget.Urls)
                        {
                            // Urls are merged by the same ID rules as contacts and files.
                            var dbUrl = dbWidget.Urls.FirstOrDefault(a => url.ID != 0 && a.ID == url.ID);
                            if (dbUrl == null)
                            {
                                //New url
                                url.CreatedBy = requestorId;
                                url.CreatedOn = DateTime.UtcNow;
                                url.EditedBy = requestorId;
                                url.EditedOn = DateTime.UtcNow;
                                url.RecycledBy = null;
                                url.RecycledOn = null;

                                dbWidget.Urls.Add(url);
                            }
                            else
                            {
                                // Url, name and description are copied; the creation stamps on the
                                // stored url stay as they were.
                                dbUrl.Url = url.Url;
                                dbUrl.UrlName = url.UrlName;
                                dbUrl.UrlDescription = url.UrlDescription;

                                dbUrl.EditedBy = requestorId;
                                dbUrl.EditedOn = DateTime.UtcNow;
                            }
                        }

                        //Now remove any existing urls that are no longer in the set
                        foreach (var url in dbWidget.Urls.Where(a => a.ID != 0).ToArray())
                        {
                            // Stored urls whose IDs no longer appear in the incoming widget are
                            // dropped.
                            if (!widget.Urls.Any(a => a.ID == url.ID))
                                dbWidget.Urls.Remove(url);
                        }
                    }
                }

                //Now remove any existing widgets that are no longer in the set
                foreach (var widget in dbItem.Widgets.Where(a => a.ID != 0).ToArray())
                {
                    // Widget removal compares IDs across the whole incoming list; stored widgets
                    // with ID 0, such as new ones added above, are skipped by the filter.
                    if (!dash.Widgets.Any(a => a.ID == widget.ID))
                       dbItem.Widgets.Remove(widget);
                }
                // The change sets are written and saved through their own context. They are
                // committed before the dashboard changes in ctx are saved below.
                using (DBData.Primary.TDSContext ctx2 = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    await Logging.Log.LogTypedChangeSet(
                    Logging.Log.Operation.Edit,
                    Logging.Log.DataType.Dashboard,
                    logs,
                    requestorId, ctx2);
                    await ctx2.SaveChangesAsync();
                }


                //save db changes
                await ctx.SaveChangesAsync();
            }
            // The incoming object is returned; its new items are the same instances that were
            // attached to the stored graph.
            return dash;
        }

        /// <summary>
        /// Deletes the school's dashboard after a support-access check; if the school has no
        /// dashboard, nothing happens.
        /// </summary>
        public static async Task Delete(int schoolId, int requestorId)
        {
            // The access check runs first, so any failure it raises stops the method before a
            // context is opened.
            await DataAccessSecurity.CheckSupportAccess(requestorId);

            using (DBData.Primary.TDSContext ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                //Retrieve requested item
                var dash = await ctx.Dashboards.FirstOrDefaultAsync(a => a.SchoolID == schoolId);

                // A missing dashboard is not an error here, unlike in Update.
                if (dash != null)
                {
                    ctx.Dashboards.Remove(dash);

                    // The removal is logged with the removed entity, before the deletion is saved.
                    await Logging.Log.MultiLog(
                        Logging.Log.Operation.Delete,
                        Logging.Log.DataType.Dashboard,
                        "ID",
                        "ID",
                        "ID",
                        "ID",
                        new[] { dash },
                        requestorId
                    );

                    //save db changes
                    await ctx.SaveChangesAsync();
                }
            }
        }

    }
}
