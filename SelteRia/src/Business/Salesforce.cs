/*
 * Pulls school accounts and their subscriptions from Salesforce and mirrors them into the local
 * school, school setting, address and product subscription stores. SyncWithSalesforce fetches the
 * accounts once. For each account it upserts the school row, a fixed set of school settings and
 * the master address, plus an invoice address when billing is flagged as different from the site,
 * and then reconciles subscriptions. Subscriptions are matched on six fields: an account whose Id
 * equals singleSchool gets missing ones added and vanished ones removed, while every other account
 * has its local subscriptions deleted and rebuilt. Errors are caught per account and per
 * subscription and written to Trace, so the loop goes on past a bad record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using ZenvaFen.Salesforce;
using System.Net.Http;
using System.Diagnostics;

namespace SelteRia.Business
{
    /// <summary>
    /// Holds no state between runs: each sync builds its own SalesforceClient and reads the client
    /// systems afresh.
    /// </summary>
    public class Salesforce
    {
        protected static void LogInfo(string message)
        {
            Trace.TraceInformation(message);
        }
        /// <summary>
        /// Writes through Trace.TraceError, so where the text ends up depends on the trace
        /// listeners the host configures; every caught exception in the sync passes through here.
        /// </summary>
        protected static void LogException(string message)
        {
            Trace.TraceError(message);
        }

        /// <summary>
        /// singleSchool and targetSchool are both passed to GetAccounts to narrow the account list.
        /// singleSchool also chooses the subscription mode further down. Exceptions from the
        /// account and client-system fetches before the loop are not caught in this method and
        /// reach the caller.
        /// </summary>
        public async static Task SyncWithSalesforce(string singleSchool = "", string activation = null, long? targetSchool = null)
        {
            var client = new SalesforceClient();
            // ToArray runs the account query once, before the loop starts.
            var accounts = (await client.GetAccounts(singleSchool, targetSchool)).ToArray();
            var sClientSystems = await Settings.GetClientSystems();
            var csAdminConsole = sClientSystems.FirstOrDefault(a => a.Name == "Management Portal" || a.Name == "Administration Console");
            var csDailyOrgansr = sClientSystems.FirstOrDefault(a => a.Name == "Daily Organiser");
            var csStaffingAppl = sClientSystems.FirstOrDefault(a => a.Name == "Staffing");
            var csCoureMngrAppl = sClientSystems.FirstOrDefault(a => a.Name == "Course Manager");
            var csPrefsMngrAppl = sClientSystems.FirstOrDefault(a => a.Name == "Preferences Manager");
            var csDesktopClintV9 = sClientSystems.FirstOrDefault(a => a.Name == "Desktop Client V9");
            var csDesktopClintV10 = sClientSystems.FirstOrDefault(a => a.Name == "Desktop Client V10");

            foreach (var sfAccount in accounts)
            {
                // All work for one account sits inside this try, so a failure logs and moves on to
                // the next account. Nothing here rolls back steps already done for that account,
                // such as a school row already saved.
                try
                {
                    //synchronise the School
                    var school = await School.GetSchoolLimited(sfAccount.Id);
                    // The Salesforce account Id serves as the local school id, so the lookup above
                    // and the insert below share one key.
                    if (school != null)
                    {
                        // Name, both codes and both dates are overwritten from Salesforce on every
                        // run, including with null values if Salesforce has none.
                        school.Name = sfAccount.Name;
                        school.EDI_Code = sfAccount.School_Applications__c;
                        school.Code = sfAccount.School_Id_Number__c;
                        school.CreatedDate = sfAccount.CreatedDate;
                        school.LastModifiedDate = sfAccount.LastModifiedDate;
                        // Portal status sets two flags. Prospect gives suspended but not deleted.
                        // Closed gives suspended and deleted. Any other value, null included,
                        // clears both.
                        switch (sfAccount.Portal_Status__c)
                        {
                            case "Prospect":
                                school.Suspended = true;
                                school.Deleted = false;
                                break;
                            case "Closed":
                                school.Suspended = true;
                                school.Deleted = true;
                                break;
                            default:
                                school.Suspended = false;
                                school.Deleted = false;
                                break;
                        }
                        // The school is replaced with what SetSchoolLimited returns, and the later
                        // steps use that copy.
                        school = await School.SetSchoolLimited(school);
                    }
                    else
                    {
                        // A new school gets the same status mapping written as two booleans, for
                        // example Closed gives Suspended true and Deleted true, plus a fixed
                        // LocationID of 1.
                        school = await School.AddSchoolLimited(new TDS_School()
                        {
                            ID = sfAccount.Id,
                            Name = sfAccount.Name,
                            EDI_Code = sfAccount.School_Applications__c,
                            Code = sfAccount.School_Id_Number__c,
                            LocationID = 1,
                            CreatedDate = sfAccount.CreatedDate,
                            LastModifiedDate = sfAccount.LastModifiedDate,
                            Suspended = sfAccount.Portal_Status__c == "Prospect" || sfAccount.Portal_Status__c == "Closed",
                            Deleted = sfAccount.Portal_Status__c == "Closed"
                        }, 1);
                    }

                    //synchronise the School Settings
                    var dounlySchoolSettings = new Dictionary<string, string> {
                        {"UseReadingText", sfAccount.School_Name_in_Reading_Text__c ?? false ? "1" : "0"},
                        {"UseSpellingText", sfAccount.School_Name_in_Spelling_Text__c ?? false ? "1" : "0"},
                        {"BenchmarkingReportTitle", sfAccount.Benchmarking_Report_Text__c},
                        {"IdReadingText", sfAccount.NHA_ID__c},
                        {"IdLearningText", sfAccount.NHA_ID__c}};
                    // In the dictionary above, ?? binds tighter than ?:, so a null checkbox counts
                    // as false and stores "0". Both Id settings take the same NHA_ID__c value.
                    // Each key is upserted: a null value, such as a missing benchmarking text,
                    // deletes the setting; a key with no stored setting is added; an existing one
                    // is overwritten. The expression school.ID as long? ?? 0 turns a null id into
                    // 0.
                    foreach (var setting in dounlySchoolSettings)
                    {
                        if (setting.Value == null)
                            await SelteRia.DBData.Primary.SchoolSettingsData.DeleteSchoolSetting(school.ID as long? ?? 0, setting.Key);
                        else if (await SelteRia.DBData.Primary.SchoolSettingsData.GetSchoolSetting(school.ID as long? ?? 0, setting.Key) == null)
                            await SelteRia.DBData.Primary.SchoolSettingsData.AddSchoolSetting(new SelteRia.Model.TDS_SchoolSettings(new SelteRia.DBData.Primary.Model.SchoolSetting()
                            {
                                SchoolID = school.ID as long? ?? 0,
                                SettingKey = setting.Key,
                                SettingValue = setting.Value
                            }));
                        else
                            await SelteRia.DBData.Primary.SchoolSettingsData.UpdateSchoolSetting(new SelteRia.Model.TDS_SchoolSettings(new SelteRia.DBData.Primary.Model.SchoolSetting()
                            {
                                SchoolID = school.ID as long? ?? 0,
                                SettingKey = setting.Key,
                                SettingValue = setting.Value
                            }));
                    }

                    //synchronise the address (master)
                    var Address = (await school.GetAddress()).FirstOrDefault(a => (a.AddressType?.ID ?? 0) == 1);
                    // Address type 1 is the master address, and only the first address of that
                    // type is edited. Missing Salesforce fields become empty strings, never null.
                    if (Address != null)
                    {
                        Address.AddressLine1 = sfAccount.Site_Street__c ?? "";
                        Address.AddressLine2 = sfAccount.Site_Street_2__c ?? "";
                        Address.AddressLine3 = sfAccount.Site_Street_3__c ?? "";
                        Address.TownCity = sfAccount.Site_City__c ?? "";
                        Address.County = sfAccount.Site_County__c ?? "";
                        Address.Postcode = sfAccount.Site_Zip_Postal_Code__c ?? "";
                        await school.SetAddress(Address);
                    }
                    else
                    {
                        // With no master address yet, a new one is added with type 1 named Master.
                        await school.AddAddress(new TDS_Address()
                        {
                            AddressLine1 = sfAccount.Site_Street__c ?? "",
                            AddressLine2 = sfAccount.Site_Street_2__c ?? "",
                            AddressLine3 = sfAccount.Site_Street_3__c ?? "",
                            TownCity = sfAccount.Site_City__c ?? "",
                            County = sfAccount.Site_County__c ?? "",
                            Postcode = sfAccount.Site_Zip_Postal_Code__c ?? "",
                            AddressType = new TDS_AddressType()
                            {
                                ID = 1,
                                Name = "Master"
                            }
                        });
                    }

                    //synchronise the address (invoice)
                    if (sfAccount.Billing_Same_as_Site__c as bool? == false)
                    {
                        // Reached only when the billing-same-as-site flag is exactly false; null
                        // or true skips the invoice address entirely. The address list is read
                        // again so it includes the master step above, and type 2 is the invoice
                        // address.
                        Address = (await school.GetAddress()).FirstOrDefault(a => (a.AddressType?.ID ?? 0) == 2);
                        if (Address != null)
                        {
                            Address.AddressLine1 = sfAccount.Site_Street__c ?? "";
                            Address.AddressLine2 = sfAccount.Site_Street_2__c ?? "";
                            Address.AddressLine3 = sfAccount.Site_Street_3__c ?? "";
                            Address.TownCity = sfAccount.Site_City__c ?? "";
                            Address.County = sfAccount.Site_County__c ?? "";
                            Address.Postcode = sfAccount.Site_Zip_Postal_Code__c ?? "";
                            await school.SetAddress(Address);
                        }
                        else
                        {
                            // With no invoice address yet, one is created with type 2 named
                            // Invoice.
                            await school.AddAddress(new TDS_Address()
                            {
                                AddressLine1 = sfAccount.Site_Street__c ?? "",
                                AddressLine2 = sfAccount.Site_Street_2__c ?? "",
                                AddressLine3 = sfAccount.Site_Street_3__c ?? "",
                                TownCity = sfAccount.Site_City__c ?? "",
                                County = sfAccount.Site_County__c ?? "",
                                Postcode = sfAccount.Site_Zip_Postal_Code__c ?? "",
                                AddressType = new TDS_AddressType()
                                {
                                    ID = 2,
                                    Name = "Invoice"
                                }
                            });
                        }
                    }

                    //synchronise the subscriptions
                    var subscriptions = await school.GetProductSubscriptions();
                    // The local subscriptions are read before any change is made, and this
                    // original list drives both passes below.
                    var sfSubscriptions = await client.GetSubscriptions(sfAccount.Id);

                    // Only the account whose Id equals singleSchool gets the incremental
                    // add-and-remove pass; every other account goes through the delete-and-rebuild
                    // branch.
                    if (singleSchool == sfAccount.Id)
                    {   //check for new subscriptions
                        // Only subscriptions with both a start and an end date are taken, and both
                        // dates are cut to their Date part so the time of day does not spoil the
                        // match.
                        foreach (var sfSubscription in sfSubscriptions.Where(a => (a.SBQQ__StartDate__c as DateTime?).HasValue && (a.SBQQ__EndDate__c as DateTime?).HasValue))
                        {
                            var startDate = (sfSubscription.SBQQ__StartDate__c as DateTime?)?.Date;
                            var endDate = (sfSubscription.SBQQ__EndDate__c as DateTime?)?.Date;
                            // A subscription with no products is skipped, because the local
                            // product comes from the first Salesforce product.
                            if (startDate != null && endDate != null && sfSubscription.Products != null && sfSubscription.Products.Count() > 0)
                            {
                                    // A failure here is logged, and the loop moves on to the next
                                    // subscription without leaving the account.
                                    try
                                    {
                                        // A local subscription counts as the same only if all six
                                        // fields match exactly. An edit in Salesforce changes
                                        // LastModifiedDate, so the edited subscription is added
                                        // here as new and the old local copy is removed by the
                                        // pass below.
                                        var sub = subscriptions.FirstOrDefault(a => a.StartDate == startDate && a.EndDate == endDate && a.NewSubscriptionCount == sfSubscription.Subscription_Count__c && a.YearBeingCharged == sfSubscription.Year_being_charged__c && a.CreatedDate == sfSubscription.CreatedDate && a.LastModifiedDate == sfSubscription.LastModifiedDate);
                                        if (sub == null)
                                        {
                                            var sfProduct = sfSubscription.Products.First();
                                            // The product is looked up by the first Salesforce
                                            // product's id. An unknown product means neither a
                                            // subscription nor any flag settings are written for
                                            // that entry.
                                            var selectedProduct = await LicensingModel.GetProduct(sfProduct.Id as string);
                                            if (selectedProduct != null)
                                            {
                                                // Fixed values: ClientSystemID 2, no annual
                                                // screenings, not expired or suspended, and a fresh
                                                // empty product group. The entry code carries the
                                                // Salesforce subscription id and name, and a null
                                                // count becomes 0.
                                                sub = new NORLAVEX_ProductSubscription()
                                                {
                                                    All = sfProduct.isAllProduct__c ?? false,
                                                    ClientSystemID = 2,
                                                    CreatedDate = sfSubscription.CreatedDate,
                                                    LastModifiedDate = sfSubscription.LastModifiedDate,
                                                    EndDate = endDate ?? default(DateTime),
                                                    EntryCode = new TDS_EntryCode()
                                                    {
                                                        ID = sfSubscription.Id as string,
                                                        Code = sfSubscription.Name
                                                    },
                                                    Expired = false,
                                                    MaxAnnualScreenings = 0,
                                                    NewSubscriptionCount = sfSubscription.Subscription_Count__c ?? default(int),
                                                    Product = selectedProduct,
                                                    ProductGroup = new TDS_ProductGroup()
                                                    {
                                                        Expired = false,
                                                        MaxAnnualScreenings = 0,
                                                        ProductSubscription = new List<NORLAVEX_ProductSubscription>() { }
                                                    },
                                                    StartDate = startDate ?? default(DateTime),
                                                    Suspended = false,
                                                    YearBeingCharged = sfSubscription.Year_being_charged__c
                                                };
                                                await school.AddProductSubscription(sub);

                                                // Each flag is "1" when its count is non-zero and
                                                // "0" when it is zero or null, for example KS1_IA__c
                                                // 3 gives KS1-IA "1". These are school-level keys,
                                                // so each subscription added for the account
                                                // overwrites the values left by the one before.
                                                var dounlySubscriptionSettings = new Dictionary<string, string> {
                                                    {"All-IA", (sfSubscription.KS12_IA__c ?? 0) == 0 ? "0" : "1"},
                                                    {"KS1-IA", (sfSubscription.KS1_IA__c ?? 0) == 0 ? "0" : "1"},
                                                    {"KS2-IA", (sfSubscription.KS2_IA__c ?? 0) == 0 ? "0" : "1"},
                                                    {"Additional-Licence", (sfSubscription.Additional_Licence_Telephone__c ?? 0) == 0 ? "0" : "1"}
                                                };

                                                // The values here are always "0" or "1", so the
                                                // delete branch never runs and each key is either
                                                // added or updated.
                                                foreach (var setting in dounlySubscriptionSettings)
                                                {
                                                    if (setting.Value == null)
                                                        await SelteRia.DBData.Primary.SchoolSettingsData.DeleteSchoolSetting(school.ID as long? ?? 0, setting.Key);
                                                    else if (await SelteRia.DBData.Primary.SchoolSettingsData.GetSchoolSetting(school.ID as long? ?? 0, setting.Key) == null)
                                                        await SelteRia.DBData.Primary.SchoolSettingsData.AddSchoolSetting(new SelteRia.Model.TDS_SchoolSettings(new SelteRia.DBData.Primary.Model.SchoolSetting()
                                                        {
                                                            SchoolID = school.ID as long? ?? 0,
                                                            SettingKey = setting.Key,
                                                            SettingValue = setting.Value
                                                        }));
                                                    else
                                                        await SelteRia.DBData.Primary.SchoolSettingsData.UpdateSchoolSetting(new SelteRia.Model.TDS_SchoolSettings(new SelteRia.DBData.Primary.Model.SchoolSetting()
                                                        {
                                                            SchoolID = school.ID as long? ?? 0,
                                                            SettingKey = setting.Key,
                                                            SettingValue = setting.Value
                                                        }));
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception X2)
                                    {
                                        // Only the exception message is logged here, without its
                                        // inner exception.
                                        LogException($"Salesforce subscription import exception: {X2.Message}");
                                    }
                            }
                        }

                        //check for delted subscriptions
                        foreach (var sub in subscriptions)
                        {
                            // The reverse match uses the same six fields and walks the list read
                            // before the additions, so subscriptions added just above are never
                            // candidates for removal.
                            var sfSubscription = sfSubscriptions.FirstOrDefault(a => (a.SBQQ__StartDate__c as DateTime?)?.Date == sub.StartDate && (a.SBQQ__EndDate__c as DateTime?)?.Date == sub.EndDate && a.Subscription_Count__c == sub.NewSubscriptionCount && a.Year_being_charged__c == sub.YearBeingCharged && a.CreatedDate == sub.CreatedDate && a.LastModifiedDate == sub.LastModifiedDate);
                            // A local subscription with no Salesforce counterpart is removed.
                            if (sfSubscription == null)
                            {
                                //subscription has been deleted in sf
                                await school.RemoveProductSubscription(sub);
                            }
                        }
                    }
                    else
                    {   //remove all existing subscriptions
                        // Full rebuild: every local subscription is removed first, whatever
                        // Salesforce holds.
                        foreach (var sub in subscriptions)
                        {
                            await school.RemoveProductSubscription(sub);
                        }
                        // The list is read again so the duplicate check below sees what is left
                        // after the removals.
                        subscriptions = await school.GetProductSubscriptions();

                        //create subcriptions from scratch
                        foreach (var sfSubscription in sfSubscriptions)
                        {
                            var startDate = (sfSubscription.SBQQ__StartDate__c as DateTime?)?.Date;
                            var endDate = (sfSubscription.SBQQ__EndDate__c as DateTime?)?.Date;
                            // Same filter as the incremental branch: both dates and at least one
                            // product are needed, and anything else is skipped without a log
                            // entry.
                            if (startDate != null && endDate != null && sfSubscription.Products != null && sfSubscription.Products.Count() > 0)
                            {
                                try
                                {
                                    // An entry that matches on all six fields is not added again.
                                    var sub = subscriptions.FirstOrDefault(a => a.StartDate == startDate && a.EndDate == endDate && a.NewSubscriptionCount == sfSubscription.Subscription_Count__c && a.YearBeingCharged == sfSubscription.Year_being_charged__c && a.CreatedDate == sfSubscription.CreatedDate && a.LastModifiedDate == sfSubscription.LastModifiedDate);
                                    if (sub == null)
                                    {
                                        var sfProduct = sfSubscription.Products.First();
                                        var selectedProduct = await LicensingModel.GetProduct(sfProduct.Id as string);
                                        if (selectedProduct != null)
                                        {
                                            // Built with the same fixed values as in the
                                            // incremental branch.
                                            sub = new NORLAVEX_ProductSubscription()
                                            {
                                                All = sfProduct.isAllProduct__c ?? false,
                                                ClientSystemID = 2,
                                                CreatedDate = sfSubscription.CreatedDate,
                                                LastModifiedDate = sfSubscription.LastModifiedDate,
                                                EndDate = endDate ?? default(DateTime),
                                                EntryCode = new TDS_EntryCode()
                                                {
                                                    ID = sfSubscription.Id as string,
                                                    Code = sfSubscription.Name
                                                },
                                                Expired = false,
                                                MaxAnnualScreenings = 0,
                                                NewSubscriptionCount = sfSubscription.Subscription_Count__c ?? default(int),
                                                Product = selectedProduct,
                                                ProductGroup = new TDS_ProductGroup()
                                                {
                                                    Expired = false,
                                                    MaxAnnualScreenings = 0,
                                                    ProductSubscription = new List<NORLAVEX_ProductSubscription>() { }
                                                },
                                                StartDate = startDate ?? default(DateTime),
                                                Suspended = false,
                                                YearBeingCharged = sfSubscription.Year_being_charged__c
                                            };
                                            await school.AddProductSubscription(sub);

                                            // Same flag rule as above: the last subscription added
                                            // for the account decides the school's values for
                                            // these four keys.
                                            var dounlySubscriptionSettings = new Dictionary<string, string> {
                                                    {"All-IA", (sfSubscription.KS12_IA__c ?? 0) == 0 ? "0" : "1"},
                                                    {"KS1-IA", (sfSubscription.KS1_IA__c ?? 0) == 0 ? "0" : "1"},
                                                    {"KS2-IA", (sfSubscription.KS2_IA__c ?? 0) == 0 ? "0" : "1"},
                                                    {"Additional-Licence", (sfSubscription.Additional_Licence_Telephone__c ?? 0) == 0 ? "0" : "1"}
                                                };

                                            foreach (var setting in dounlySubscriptionSettings)
                                            {
                                                if (setting.Value == null)
                                                    await SelteRia.DBData.Primary.SchoolSettingsData.DeleteSchoolSetting(school.ID as long? ?? 0, setting.Key);
                                                else if (await SelteRia.DBData.Primary.SchoolSettingsData.GetSchoolSetting(school.ID as long? ?? 0, setting.Key) == null)
                                                    await SelteRia.DBData.Primary.SchoolSettingsData.AddSchoolSetting(new SelteRia.Model.TDS_SchoolSettings(new SelteRia.DBData.Primary.Model.SchoolSetting()
                                                    {
                                                        SchoolID = school.ID as long? ?? 0,
                                                        SettingKey = setting.Key,
                                                        SettingValue = setting.Value
                                                    }));
                                                else
                                                    await SelteRia.DBData.Primary.SchoolSettingsData.UpdateSchoolSetting(new SelteRia.Model.TDS_SchoolSettings(new SelteRia.DBData.Primary.Model.SchoolSetting()
                                                    {
                                                        SchoolID = school.ID as long? ?? 0,
                                                        SettingKey = setting.Key,
                                                        SettingValue = setting.Value
                                                    }));
                                            }
                                        }
                                    }
                                }
                                catch (Exception X2)
                                {
                                    // A single subscription failure is logged, and the rest of the
                                    // account's subscriptions still run.
                                    LogException($"Salesforce subscription import exception: {X2.Message}");
                                }
                            }
                        }
                    }

                }
                catch (Exception X1)
                {
                    // Account-level failures log the message and, when there is one, the inner
                    // exception's message; a null inner exception leaves that part empty.
                    LogException($"Salesforce import exception: {X1.Message}\r\nInner exception:{X1.InnerException?.Message}");
                }
            }
        }
    }
}
