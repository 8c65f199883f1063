/*
 * Pulls accounts from a Salesforce client and mirrors each one into the local school, address and
 * product-subscription records, all written on behalf of the requesting user. The client-system
 * rows are looked up once by name, then each account is processed inside its own try block so one
 * failure is logged and the loop moves on. For each account the school is loaded or created, its
 * portal address is refreshed, and the subscriptions are sorted in memory into edits, additions
 * and removals. These are then saved in that order. Progress text is written to the school's
 * "Salesforce_Sync_Status" setting between stages. After the loop, an activation email can be sent
 * to one user found by email address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ZenvaFen;
using ZenvaFen.Salesforce;
using SelteRia.Model;

namespace SelteRia.Business
{
    /// <summary>
    /// Static holder for the Salesforce synchronisation entry point and its trace-based logging
    /// helpers.
    /// </summary>
    public class Salesforce
    {
        #region Support methods

        /// <summary>
        /// Writes to System.Diagnostics trace listeners, so the output goes wherever the host has
        /// configured them.
        /// </summary>
        protected static void LogInfo(string message) => Trace.TraceInformation(message);

        /// <summary>
        /// Used by the per-account catch block, which logs at error level here and then logs the
        /// stack trace through LogInfo.
        /// </summary>
        protected static void LogException(string message) => Trace.TraceError(message);

        #endregion

        /// <summary>
        /// Synchronise the TDS school and subscriber data from the Salesforce selected accounts.
        /// </summary>
        /// <param name="requestorId">The admin user the sync runs as; every school, setting and subscription write is checked against it</param>
        /// <param name="singleSchool">Gets a single Salesforce account by school ID</param>
        /// <param name="activation">Activation email for the school administrator</param>
        /// <param name="targetSchool">The target school ID to synchronised</param>
        public static async Task SyncWithSalesforce(int requestorId, string singleSchool = "", string activation = null, long? targetSchool = null)
        {
            // Initialise salesforce bulk client
            SalesforceClient client = new SalesforceClient();

            // Get the Salesforce accounts
            var accounts = await client.GetSalesforceAccounts(singleSchool);

            // The lookups below use First, which throws if a name is absent; they run before the
            // per-account try block, so a missing client system stops the whole sync rather than a
            // single account.
            var clientSystems = await ClientSystemData.GetClientSystemList();

            // The admin console entry matches either of two names, and First takes whichever
            // appears earlier in the list.
            var csAdminConsole = clientSystems.First(a => a.Name == "Management Portal" || a.Name == "Administration Console");
            var csDailyOrgansr = clientSystems.First(a => a.Name == "Daily Organiser");
            var csStaffingAppl = clientSystems.First(a => a.Name == "Staffing");
            var csCoureMngrAppl = clientSystems.First(a => a.Name == "Course Manager");
            var csPrefsMngrAppl = clientSystems.First(a => a.Name == "Preferences Manager");
            var csDesktopClintV9 = clientSystems.First(a => a.Name == "Desktop Client V9");
            var csDesktopClintV10 = clientSystems.First(a => a.Name == "Desktop Client V10");

            // Iterate through the accounts
            foreach (var account in accounts)
            {
                // Everything for one account sits in this try block, so a failure part way through
                // leaves the writes already made for that account in place and continues with the
                // next account.
                try
                {
                    // Get the account school from account
                    TDS_School school = targetSchool != null 
                        ? await SchoolData.GetSchool(targetSchool.Value, requestorId) 
                        : await SchoolData.GetSchool(account.Id, requestorId);
                    
                    // When targetSchool is given, every account in the loop maps onto that same
                    // school, so with several accounts each one overwrites the previous one's
                    // values.
                    if(school == null)
                    {
                        // School not found in TDS, check if this is a new school
                        if (targetSchool != null) throw new Exception("Target school not found");

                        // Only reached without a target school; the new record is keyed by the
                        // Salesforce account id and is saved by AddSchool below.
                        school = SchoolData.GetNewSchool(account.Id, requestorId);
                    }

                    // Update school record details
                    school.Name = account.Name;
                    // Status is set to true on every sync, including schools that already existed.
                    school.DisplayName = account.DisplayName;
                    school.Status = true;

                    // ID > 0 separates a stored school from the one made by GetNewSchool; the
                    // returned object replaces the local one so later steps use the saved ID.
                    if (school.ID > 0) school = await SchoolData.UpdateSchool(school, requestorId);
                    else school = await SchoolData.AddSchool(school, requestorId);

                    // Add sync status message
                    await SettingsData.AddSetting(school.ID, "Salesforce_Sync_Status", "Synchronising school data...", requestorId);

                    // Check if portal address exists
                    var portalAddress = await SchoolData.GetSchoolAddressList(school.ID, true, requestorId);
                    // Only the first portal address is synced; any others returned are left
                    // untouched.
                    var address = portalAddress.FirstOrDefault();

                    // AddSchoolAddress creates the record first, so the fields set below are saved
                    // through UpdateAddress like those of an existing address.
                    if (address is null)
                    {
                        // Add a new address
                        address = await SchoolData.AddSchoolAddress(school.ID, requestorId);
                    }

                    // A null suburb becomes an empty string, so the Length check on the next line
                    // cannot fail on null.
                    address.City = account.Suburb ?? "";
                    // Caps the city at 40 characters, for example a 52-character suburb keeps only
                    // its first 40.
                    address.City = address.City.Length > 40 ? address.City.Substring(0, 40) : address.City;
                    // State and country arrive as Salesforce values and are converted to local IDs
                    // before saving.
                    address.State = GeographicData.GetStateID(account.State);
                    address.Country = GeographicData.GetCountryID(account.Country);
                    await ContactData.UpdateAddress(address, requestorId);

                    // Add sync status message
                    await SettingsData.AddSetting(school.ID, "Salesforce_Sync_Status", "Synchronising subscription data...", requestorId);

                    // Get all of the school user roles
                    var roles = await UserRolesData.List(school.ID, true, requestorId);
                    // Filled nowhere in the code shown, so the update loop at the end finds
                    // nothing to do.
                    var rolesToUpdate = new List<UserRole>();

                    // Get all of the school subscriptions
                    var subscriptions = await ProductSubscriptionData.GetProductSubscriptionList(school.ID, requestorId);
                    // New records are only collected here and are inserted in a single call after
                    // all products have been decided.
                    var toAdd = new List<NORLAVEX_ProductSubscription>();
                    // Collects existing records to delete, identified later by their IDs.
                    var toRemove = new List<NORLAVEX_ProductSubscription>();

                    // Get the subscriptions
                    var adminSubs = subscriptions.Where(a => a.ClientSystemID == csAdminConsole.ID);
                    // These are deferred queries over subscriptions that run again at each Any()
                    // or foreach. Edits made through them change the objects inside subscriptions,
                    // which is the list saved at the end.
                    var dailyOrgSubs = subscriptions.Where(a => a.ClientSystemID == csDailyOrgansr.ID);
                    var staffingSubs = subscriptions.Where(a => a.ClientSystemID == csStaffingAppl.ID);
                    var coureMngrSubs = subscriptions.Where(a => a.ClientSystemID == csCoureMngrAppl.ID);
                    var prefsMngrSubs = subscriptions.Where(a => a.ClientSystemID == csPrefsMngrAppl.ID);
                    var desktopV9Subs = subscriptions.Where(a => a.ClientSystemID == csDesktopClintV9.ID);
                    var desktopV10Subs = subscriptions.Where(a => a.ClientSystemID == csDesktopClintV10.ID);

                    // Get the subscription (currently single set)
                    SalesforceSubscription sub = account.Subscriptions?.FirstOrDefault();

                    // Update app administration licensing
                    var expiry = sub?.SMAExpiry ?? account.SMA_Expiry;
                    // Values from the first subscription take precedence, and the account-level
                    // fields are used only when that subscription or its field is null.
                    string licence = sub?.Licence ?? account.Licence;

                    // Update subscriptions with the product key, expiry and count
                    if(expiry != null && expiry > DatesAndTimes.Now)
                    {
                        // Create the subscriptions if the do not exists            
                        if (adminSubs.Any())
                        {
                            // Edits are made in place and persisted by UpdateProductSubscription
                            // along with the rest of the list.
                            foreach (var item in adminSubs)
                            {
                                item.LicenceCode = licence;
                                item.LicenceCount = account.LicenceCount;
                                item.LicenceName = account.NameOnCD;
                                item.Username = account.Username;
                                item.Password = account.Password;
                                item.Version = account.Version;
                                item.ExpiryDate = expiry.Value;
                            }
                        }
                        else toAdd.Add(new NORLAVEX_ProductSubscription 
                        { 
                            SchoolID = school.ID, 
                            ClientSystemID = csAdminConsole.ID,
                            LicenceCode = licence, 
                            LicenceCount = account.LicenceCount,
                            LicenceName = account.NameOnCD,
                            Username = account.Username,
                            Password  = account.Password,
                            Version = account.Version,
                            ExpiryDate = expiry.Value
                        });

                        // Check the desktop client v9
                        if (desktopV9Subs.Any())
                        {
                            // Desktop client V9 receives the same licence fields as the admin
                            // console entry.
                            foreach (var item in desktopV9Subs)
                            {
                                item.LicenceCode = licence;
                                item.LicenceCount = account.LicenceCount;
                                item.LicenceName = account.NameOnCD;
                                item.Username = account.Username;
                                item.Password = account.Password;
                                item.Version = account.Version;
                                item.ExpiryDate = expiry.Value;
                            }
                        }
                        else toAdd.Add(new NORLAVEX_ProductSubscription 
                        { 
                            SchoolID = school.ID,
                            ClientSystemID = csDesktopClintV9.ID,
                            LicenceCode = licence, 
                            LicenceCount = account.LicenceCount,
                            LicenceName = account.NameOnCD,
                            Username = account.Username,
                            Password = account.Password,
                            Version = account.Version,
                            ExpiryDate = expiry.Value
                        });
                        
                        // Check the desktop client v10
                        if (desktopV10Subs.Any())
                        {
                            // Desktop client V10 is handled in the same way as V9.
                            foreach (var item in desktopV10Subs)
                            {
                                item.LicenceCode = licence;
                                item.LicenceCount = account.LicenceCount;
                                item.LicenceName = account.NameOnCD;
                                item.Username = account.Username;
                                item.Password = account.Password;
                                item.Version = account.Version;
                                item.ExpiryDate = expiry.Value;
                            }
                        }
                        else toAdd.Add(new NORLAVEX_ProductSubscription 
                        { 
                            SchoolID = school.ID, 
                            ClientSystemID = csDesktopClintV10.ID,
                            LicenceCode = licence, 
                            LicenceCount = account.LicenceCount,
                            LicenceName = account.NameOnCD,
                            Username = account.Username,
                            Password = account.Password,
                            Version = account.Version,
                            ExpiryDate = expiry.Value
                        });

                        // Update or create the daily organiser subscription
                        var dailyOrgsrExpiry = sub?.DOExpiry ?? expiry;
                        // A count is set only when the subscription has its own DOExpiry. For
                        // example, if DOExpiry is set, DOAccounts is null and DOAddAccounts is 5,
                        // the count is 5, and if both are null it is 0. Without DOExpiry, the
                        // expiry falls back to the main expiry and the count is null.
                        var dailyOrgsrAccounts = (sub?.DOExpiry != null) 
                            ? sub?.DOAccounts ?? sub?.DOAddAccounts ?? 0 : (int?)null;

                        // .Value is safe in this branch because dailyOrgsrExpiry falls back to
                        // expiry, which the enclosing check has already required to be non-null.
                        if (dailyOrgSubs.Any())
                        {
                            foreach (var item in dailyOrgSubs)
                            {
                                // Only the expiry and count are changed; licence code and
                                // credentials are not set for this product.
                                item.ExpiryDate = dailyOrgsrExpiry.Value;
                                item.LicenceCount = dailyOrgsrAccounts;
                            }
                        }
                        else toAdd.Add(new NORLAVEX_ProductSubscription 
                        { 
                            SchoolID = school.ID, 
                            ClientSystemID = csDailyOrgansr.ID, 
                            ExpiryDate = dailyOrgsrExpiry.Value,
                            LicenceCount = dailyOrgsrAccounts
                        });
                    }
                    else
                    {
                        // Remove all existing subscriptions
                        if (adminSubs.Any()) toRemove.AddRange(adminSubs);
                        // Reached when the main expiry is missing or not later than now. Only
                        // these four products are queued for removal here, and staffing, course
                        // manager and preferences manager are decided separately below.
                        if (desktopV9Subs.Any()) toRemove.AddRange(desktopV9Subs);
                        if (desktopV10Subs.Any()) toRemove.AddRange(desktopV10Subs);
                        if (dailyOrgSubs.Any()) toRemove.AddRange(dailyOrgSubs);
                    }

                    // Update or create the staffing subscription
                    if (sub?.STExpiry != null || account.Version?.Contains("Staffing") == true)
                    {
                        // Staffing is kept either through its own expiry or when the account
                        // version text contains "Staffing". In the second case its expiry comes
                        // from the main expiry.
                        var staffingExpiry = sub?.STExpiry ?? expiry;
                        // Same count rule as the daily organiser: STAccounts, then STAddAccounts,
                        // then 0, but null when STExpiry is absent.
                        var staffingAccounts = (sub?.STExpiry != null) ? sub?.STAccounts ?? sub?.STAddAccounts ?? 0 : (int?)null;

                        // Check if subscription already exists
                        if (staffingSubs.Any())
                        {
                            // Existing staffing rows get the new expiry and count in place.
                            foreach (var item in staffingSubs)
                            {
                                item.ExpiryDate = staffingExpiry.Value;
                                item.LicenceCount = staffingAccounts;
                            }
                        }
                        else toAdd.Add(new NORLAVEX_ProductSubscription 
                        { 
                            SchoolID = school.ID, 
                            ClientSystemID = csStaffingAppl.ID, 
                            ExpiryDate = staffingExpiry.Value, 
                            LicenceCount = staffingAccounts
                        });
                    }
                    else if (staffingSubs.Any()) toRemove.AddRange(staffingSubs);
                    
                    // Update or create the course manager subscription
                    if (sub?.CMExpiry != null)
                    {
                        // Unlike staffing, there is no fallback to the main expiry; course manager
                        // is kept only by its own CMExpiry.
                        var couresMngrExpiry = sub?.CMExpiry;
                        // Inside this branch CMExpiry is known to be non-null, so this yields
                        // CMAccounts, then CMAddAccounts, then 0.
                        int? coureMngrAccounts = (sub?.CMExpiry != null) 
                            ? sub?.CMAccounts ?? sub?.CMAddAccounts ?? 0 : (int?)null;

                        // Check if subscription already exists
                        if (coureMngrSubs.Any())
                        {
                            // Existing course manager rows are edited in place.
                            foreach (var item in coureMngrSubs)
                            {
                                // .Value is safe here because the enclosing if requires CMExpiry.
                                item.ExpiryDate = couresMngrExpiry.Value;
                                item.LicenceCount = coureMngrAccounts;
                            }
                        }
                        else toAdd.Add(new NORLAVEX_ProductSubscription 
                        { 
                            SchoolID = school.ID, 
                            ClientSystemID = csCoureMngrAppl.ID, 
                            ExpiryDate = couresMngrExpiry.Value, 
                            LicenceCount = coureMngrAccounts
                        });
                    }
                    else if (coureMngrSubs.Any()) toRemove.AddRange(coureMngrSubs);
                    
                    // Update or create the preferences manager subscription
                    if (sub?.PMExpiry != null)
                    {
                        // Preferences manager follows the course manager pattern, keyed only on
                        // PMExpiry.
                        var prefsMngrExpiry = sub?.PMExpiry;
                        // With PMExpiry present, this gives PMAccounts, then PMAddAccounts, then
                        // 0.
                        int? prefsMngrAccounts = (sub?.PMExpiry != null) 
                            ? sub?.PMAccounts ?? sub?.PMAddAccounts ?? 0 : (int?)null;

                        // Check if subscription already exists
                        if (prefsMngrSubs.Any())
                        {
                            // Existing preferences manager rows are edited in place.
                            foreach (var item in prefsMngrSubs)
                            {
                                item.ExpiryDate = prefsMngrExpiry.Value;
                                item.LicenceCount = prefsMngrAccounts;
                            }
                        }
                        else toAdd.Add(new NORLAVEX_ProductSubscription 
                        { 
                            SchoolID = school.ID, 
                            ClientSystemID = csPrefsMngrAppl.ID, 
                            ExpiryDate = prefsMngrExpiry.Value, 
                            LicenceCount = prefsMngrAccounts
                        });
                    }
                    else if (prefsMngrSubs.Any()) toRemove.AddRange(prefsMngrSubs);

                    // Add sync status message
                    await SettingsData.AddSetting(school.ID, "Salesforce_Sync_Status", "Synchronising user data...", requestorId);

                    // Check if school contact exists
                    var schoolContacts = await SchoolData.GetSchoolContactList(school.ID, true, requestorId);
                    // Matches Salesforce contacts to school contacts on exact first and last name,
                    // keeps only pairs whose Salesforce contact has EmailInvoice set, and takes
                    // the first local contact. If names repeat, several pairs can match, and the
                    // first in join order wins.
                    var schoolContact = account.Contacts.Join(schoolContacts, a => new { FirstName = a.FirstName, LastName = a.LastName },
                            b => new { FirstName = b.FirstName, LastName = b.LastName }, (a, b) => new { a, b })
                        .Where(a => a.a.EmailInvoice).Select(a => a.b).FirstOrDefault();

                    // Update the product subscription data
                    foreach (var item in subscriptions.Where(a => a.ClientSystemID == 2
                        || a.ClientSystemID == 3))
                    {
                        // Existing rows with client system ID 2 or 3 get the matched contact as
                        // owner, or have the owner cleared when there is no match.
                        if (schoolContact != null) item.OwnerID = schoolContact.ContactID;
                        else item.OwnerID = null;
                    }

                    // Update the product subscription data
                    foreach (var item in toAdd.Where(a => a.ClientSystemID == 2
                        || a.ClientSystemID == 3))
                    {
                        // The same owner rule is applied to rows about to be inserted, so new and
                        // existing rows end up with the same owner.
                        if (schoolContact != null) item.OwnerID = schoolContact.ContactID;
                        else item.OwnerID = null;
                    }

                    // Add or update the subscription records
                    await ProductSubscriptionData.AddProductSubscription(toAdd, school.ID, requestorId);
                    // The whole loaded list is written back, including entries also queued in
                    // toRemove, which the next call then deletes.
                    await ProductSubscriptionData.UpdateProductSubscription(subscriptions, requestorId);
                    // Deletion works by ID only, and the IDs come from the rows loaded at the
                    // start of this account's pass.
                    await ProductSubscriptionData.DeleteProductSubscription(toRemove.Select(a => a.ID).ToArray(), requestorId);

                    // Each role update is its own call, made after all subscription changes for
                    // the school have been saved.
                    foreach (var item in rolesToUpdate) await UserRolesData.Update(school.ID, item, requestorId);
                }
                catch (Exception ex)
                {
                    // Log the exception message
                    LogException($"Failed to sync Salesforce account: {account.Id} " +
                        $"due to the error: {ex.Message}");

                    // Log the additional stack information
                    LogInfo($"Additional error information: {ex.StackTrace}");
                }
            }

            // Send activation emails
            if(!string.IsNullOrEmpty(activation))
            {
                // Update status message
                if (targetSchool != null)
                    await SettingsData.AddSetting((int)targetSchool.Value, "Salesforce_Sync_Status", "Sending user activation emails...", requestorId);

                // Retrieve the target user
                var user = await UserData.GetUserByEmail(activation, requestorId);
                
                // Check user exists then send activation email
                if (user != null)
                    await new UserData().SendActivationEmail([user.ID], requestorId);
            }
        }
    }
}
