/*
 * Reads schools, contacts, subscriptions, courses and facilities from Salesforce with SOQL
 * queries, and creates or updates contact, attendance and opportunity records. It maps between
 * Internal types named after the service's fields and the application's Salesforce* models. Every
 * public operation goes through QuerySF, CreateSF or UpdateSF, and each of these calls
 * Authenticate first. Authenticate logs in with the SalesforceSettings values once and stores the
 * ForceClient in the client field, which all later calls on the instance share. The private
 * helpers report failure through an OperationResult instead of throwing. The read methods turn a
 * failed result into a logged empty collection or null, while the write methods log and throw.
 */
using NetCoreForce.Client;
using NetCoreForce.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using ZenvaFen.TraceTools;

namespace ZenvaFen.Salesforce
{
    /// <summary>
    /// Wraps one cached ForceClient per instance; every operation authenticates lazily on first use
    /// and then reuses the same access token for the life of the object.
    /// </summary>
    public class SalesforceClient
    {
        /// <summary>
        /// Built in the constructor. Authenticate reads the login credentials and token endpoint
        /// from it, and AuthenticationInformation reads the client id and username for error text.
        /// </summary>
        private readonly SalesforceSettings settings;
        /// <summary>
        /// UsernamePasswordAsync fills its AccessInfo and ApiVersion. Authenticate reads those
        /// values once to build the ForceClient, so this object matters only until the first
        /// successful login.
        /// </summary>
        private readonly AuthenticationClient authClient;

#region Loggin, helpers

        /// <summary>
        /// Sends the same message to the Trace error listeners and to the logger obtained for
        /// SalesforceClient. The public methods call it before returning null or an empty result,
        /// and before throwing. It takes only a message string, so callers put any exception text
        /// into the message themselves.
        /// </summary>
        protected static void LogException(string message)
        {
            Trace.TraceError(message);
            Logging.GetLogger<SalesforceClient>().LogError(message);
        }

#endregion

        /// <summary>
        /// Stays null until a login succeeds and is never reset afterwards. Authenticate treats a
        /// non-null value as "already logged in", and QuerySF, CreateSF and UpdateSF all send their
        /// requests through it.
        /// </summary>
        private ForceClient client = null;

        /// <summary>
        /// Only builds the settings and auth objects. No network call happens until the first query
        /// or write.
        /// </summary>
        public SalesforceClient()
        {
            settings = new SalesforceSettings();
            authClient = new AuthenticationClient();
        }

        /// <summary>
        /// Only Success and Message of the result are read by callers. ReturnedData is never set on
        /// any path here.
        /// </summary>
        private async Task<OperationResult<object>> Authenticate()
        {
            // Once a client exists no re-authentication ever happens, so an expired token surfaces
            // later as a query or update failure rather than here.
            if (client != null) { return new OperationResult<object> { Success = true }; }
            try
            {
                // On failure client stays null, so the next call retries the login instead of
                // keeping a broken client.
                await authClient.UsernamePasswordAsync(settings.ClientId, settings.ClientSecret, settings.Username, settings.Password, settings.TokenRequestEndpointUrl);
                // The instance URL, API version and access token all come from the authClient
                // state that UsernamePasswordAsync has just populated, so this line must follow
                // that await.
                client = new ForceClient(authClient.AccessInfo.InstanceUrl, authClient.ApiVersion, authClient.AccessInfo.AccessToken);
                return new OperationResult<object> { Success = true };
            }
            catch (ForceApiException e)
            {
                // Puts each service error on its own tab-indented line after the main message. For
                // example, two errors A and B give "Salesforce operation failed: msg : \r\n\tA:
                // m1\r\n\tB: m2." followed by the stack trace. The same format is repeated in the
                // three request helpers.
                return new OperationResult<object>
                {
                    Success = false,
                    Message = $"Salesforce operation failed: {e.Message} : \r\n\t{string.Join("\r\n\t", e.Errors.Select(x => x.ErrorCode + ": " + x.Message).ToArray())}.\r\n\tStackTrace: {e.StackTrace}"
                };
            }
            catch (Exception e)
            {
                // AuthenticationInformation masks the secret and password, so only the client id
                // and username reach the message.
                return new OperationResult<object> { Success = false, Message = $"Salesforce authentication failed {AuthenticationInformation()}: {e.Message}. StackTrace: {e.StackTrace}" };
            }
        }

        /// <summary>
        /// Failures are never thrown to the caller; they come back as Success = false with a
        /// message that includes the stack trace.
        /// </summary>
        private async Task<OperationResult<T>> QuerySF<T>(string queryString) where T : new()
        {
            // Every query passes through the login gate. After the first success this returns at
            // once without a network call.
            OperationResult<object> authResult = await Authenticate();
            if (authResult.Success)
            {
                try
                {
                    // The query result becomes ReturnedData as is. Callers enumerate it with Where
                    // or take its first element with First.
                    return new OperationResult<T> { Success = true, ReturnedData = await client.Query<T>(queryString) };
                }
                catch (ForceApiException e)
                {
                    return new OperationResult<T>
                    {
                        Success = false,
                        Message = $"Salesforce operation failed: {e.Message} : \r\n\t{string.Join("\r\n\t", e.Errors.Select(x => x.ErrorCode + ": " + x.Message).ToArray())}.\r\n\tStackTrace: {e.StackTrace}"
                    };
                }
                catch (Exception e)
                {
                    // Any exception type other than ForceApiException ends up here, with its
                    // message and stack trace but without the per-error list.
                    return new OperationResult<T> { Success = false, Message = $"Salesforce operation failed: {e.Message}. StackTrace: {e.StackTrace}" };
                }
            } else { return new OperationResult<T> { Success = false, Message = authResult.Message }; }
        }

        /// <summary>
        /// On success ReturnedData holds exactly one element, the new record's Id, which callers
        /// read with First().
        /// </summary>
        private async Task<OperationResult<string>> CreateSF<T>(string name, T data) where T : new()
        {
            // The create path uses the same login gate as queries, so a create can be the first
            // call on a new instance.
            OperationResult<object> authResult = await Authenticate();
            if (authResult.Success)
            {
                try
                {
                    // The name argument is the Salesforce object type the record is created under,
                    // such as "Contact" or "Opportunity". Only the Id of the response is kept.
                    CreateResponse reaponse = await client.CreateRecord(name, data);
                    // The Id is wrapped in a one-element array because ReturnedData is a
                    // collection of the result type.
                    return new OperationResult<string> { Success = true, ReturnedData = new string[] { reaponse.Id } };
                }
                catch (ForceApiException e)
                {
                    return new OperationResult<string>
                    {
                        Success = false,
                        Message = $"Salesforce operation failed: {e.Message} : \r\n\t{string.Join("\r\n\t", e.Errors.Select(x => x.ErrorCode + ": " + x.Message).ToArray())}.\r\n\tStackTrace: {e.StackTrace}"
                    };
                }
                catch (Exception e)
                {
                    // Non-service failures are reported the same way as in QuerySF, with the
                    // message and stack trace.
                    return new OperationResult<string> { Success = false, Message = $"Salesforce operation failed: {e.Message}. StackTrace: {e.StackTrace}" };
                }
            }
            else { return new OperationResult<string> { Success = false, Message = authResult.Message }; }
        }

        /// <summary>
        /// ReturnedData is always null here; callers should check only Success.
        /// </summary>
        private async Task<OperationResult<T>> UpdateSF<T>(string name, string objectId, T data) where T : new()
        {
            // The update path uses the same login gate, so a failed login comes back as the auth
            // message with Success false.
            OperationResult<object> authResult = await Authenticate();
            if (authResult.Success)
            {
                try
                {
                    // The record is selected by objectId under the object type given by name. No
                    // response body is read, so success means only that no exception was thrown.
                    await client.UpdateRecord<T>(name, objectId, data);
                    return new OperationResult<T> { Success = true, ReturnedData = null };
                }
                catch (ForceApiException e)
                {
                    return new OperationResult<T>
                    {
                        Success = false,
                        Message = $"Salesforce operation failed: {e.Message} : \r\n\t{string.Join("\r\n\t", e.Errors.Select(x => x.ErrorCode + ": " + x.Message).ToArray())}.\r\n\tStackTrace: {e.StackTrace}"
                    };
                }
                catch (Exception e)
                {
                    return new OperationResult<T> { Success = false, Message = $"Salesforce operation failed: {e.Message}. StackTrace: {e.StackTrace}" };
                }
            }
            else { return new OperationResult<T> { Success = false, Message = authResult.Message }; }
        }

        /// <summary>
        /// Kept only as a pass-through so existing callers still compile.
        /// </summary>
        [Obsolete("The QuerySF method is now async, please use that instead")]
        private async Task<OperationResult<T>> QuerySFAsync<T>(string queryString) where T : new()
        {
            // Forwards the query and returns whatever QuerySF returns, including failure results.
            return await QuerySF<T>(queryString);
        }

        /// <summary>
        /// Returns schools whose SMA_Expiry__c is today or later; an empty or whitespace
        /// singleSchool means all of them. A failed account query yields an empty collection rather
        /// than an exception.
        /// </summary>
        public async Task<ICollection<SalesforceAccount>> GetSalesforceAccounts(string singleSchool = "")
        {
            // The TODAY date literal is evaluated by Salesforce, so the cut-off follows the
            // service's idea of the current day, not this machine's.
            string accountQueryString = "Select Id, Name, Actual_Suburb_Town__c, Actual_Address_State__c, Actual_Country__c, SMA_Expiry__c, License__c, Name_on_CD__c, Username__c, Password__c, Version__c" +
                                        " FROM Account" +
                                        " WHERE SMA_Expiry__c >= TODAY";
            // AccountId is fetched only so contacts can be matched to accounts in memory below. It
            // is not copied into the SalesforceContact.
            string contactQueryString = "SELECT Id, Email, Email2__c, Phone, Salutation, FirstName, LastName, TDS_Administrator__c, Staffing__c, Email_Invoice__c, AccountId" +
                                        " FROM Contact";
            // School__c is fetched for in-memory matching against the account Id.
            string sbscrptQueryString = "SELECT Id, School__c, SMA_Expires__c, Timetabling_License_Code__c, Cloud_Add_Ons__c, DO_Expires__c, DO_User_Accounts__c, Additional_DO_Accounts__c, " +
                                            "Staffing_Expires__c, Staffing_User_Accounts__c , Additional_Staffing_User_Accounts__c, CM_Expires__c, CM_User_Accounts__c, Additional_CM_User_Accounts__c, " +
                                            "PM_Expires__c, PM_User_Accounts__c, Add_PM_Accs__c, DR_Staff_Portal_Expires__c, DR_Staff_Portal_User_Accounts__c, " +
                                            "Add_DO_DR_P_User_Accs__c, Portal_Limit__c " +
                                        "FROM Products_Subscriptions__c";
            // The contact and subscription queries start with no WHERE, so the filter is appended
            // as WHERE there but as AND on the account query, which already has one.
            if (!string.IsNullOrWhiteSpace(singleSchool))
            {
                // Cleansed once and reused in all three queries. For example, singleSchool "001A"
                // makes the account query end with "SMA_Expiry__c >= TODAY AND Id = '001A'" and
                // the contact query end with "FROM Contact WHERE AccountId = '001A'".
                string cleanSchool = CleanseParameter(singleSchool);
                accountQueryString += " AND Id = '" + cleanSchool + "'";
                contactQueryString += " WHERE AccountId = '" + cleanSchool + "'";
                sbscrptQueryString += " WHERE School__c = '" + cleanSchool + "'";
            }
            // Accounts are fetched first because the contacts and subscriptions are attached to
            // them. Without the accounts there is nothing to return.
            OperationResult<InternalSalesforceAccount> accountResult = await QuerySF<InternalSalesforceAccount>(accountQueryString);
            if (!accountResult.Success)
            {
                // Only an account failure empties the whole result. Contact and subscription
                // failures below just leave those lists empty.
                LogException($"Failed to retrieve the accounts from Salesforce due to the error: {accountResult.Message}");
                return new SalesforceAccount[] { };
            }
            // The contact step has its own try, so an exception there is logged and the
            // subscription step still runs.
            try
            {
                // Contacts and subscriptions for all accounts are fetched in one query each and
                // matched in memory, so two queries are used however many accounts there are.
                OperationResult<InternalSalesforceContact> contactResult = await QuerySF<InternalSalesforceContact>(contactQueryString);
                // If this query fails, accounts keep null Contacts and the loop below returns them
                // with an empty contact list.
                if (contactResult.Success)
                {
                    foreach (InternalSalesforceAccount account in accountResult.ReturnedData)
                    {
                        // Filters the full contact list once per account, so the work grows with
                        // accounts times contacts. An account with no matching contact gets an
                        // empty array, not null.
                        account.Contacts = contactResult.ReturnedData.Where(a => a.AccountId == account.Id).ToArray();

                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions reach here. A failed contactResult is skipped silently above,
                // without a log entry.
                LogException($"Failed to retrieve the contacts from Salesforce due to the error: {ex.Message}");
            }
            try
            {
                // Runs whether or not the contact step succeeded. A failure here leaves
                // Subscriptions null, and the account is returned with an empty subscription list.
                OperationResult<InternalSalesforceSubscription> sbscrptResult = await QuerySF<InternalSalesforceSubscription>(sbscrptQueryString);
                if (sbscrptResult.Success)
                {
                    foreach (InternalSalesforceAccount account in accountResult.ReturnedData)
                    {
                        // Matches subscriptions to accounts by School__c against the account Id,
                        // in the same per-account way as the contacts.
                        account.Subscriptions = sbscrptResult.ReturnedData.Where(a => a.School__c == account.Id).ToArray();

                    }
                }
            }
            catch (Exception ex)
            {
                // As with contacts, an unsuccessful result is not logged here. Only a thrown
                // exception is logged.
                LogException($"Failed to retrieve the subscriptions from Salesforce due to the error: {ex.Message}");
            }
            // Serves only as the out target for TryParse below; its initial value is never used.
            DateTime tempDate = DateTime.Now;
            List<SalesforceAccount> returnValue = new List<SalesforceAccount>();
            // Every account from the first query is converted, whatever happened in the two attach
            // steps.
            foreach (InternalSalesforceAccount account in accountResult.ReturnedData)
            {
                // A new list is built for each account, so the returned models share no
                // collections with the query results.
                List<SalesforceContact> tempContacts = new List<SalesforceContact>();
                if (account.Contacts != null)
                {
                    foreach (InternalSalesforceContact contact in account.Contacts)
                    {
                        // The checkbox fields are compared as text. Only the exact lowercase
                        // "true" gives true; "True", null or an empty value give false.
                        tempContacts.Add(new SalesforceContact
                        {
                            Id = contact.Id,
                            Salutation = contact.Salutation,
                            FirstName = contact.FirstName,
                            LastName = contact.LastName,
                            Email = contact.Email,
                            Email2 = contact.Email2__c,
                            Phone = contact.Phone,
                            EmailInvoice = contact.Email_Invoice__c == "true",
                            TDS_Administrator = contact.TDS_Administrator__c == "true",
                            TDS_Staffing = contact.Staffing__c == "true"
                        });
                    }
                }
                // Left empty when Subscriptions is null, which covers both a failed and an
                // unattempted subscription step.
                List<SalesforceSubscription> tempSbscrpts = new List<SalesforceSubscription>();
                if (account.Subscriptions != null)
                {
                    foreach (InternalSalesforceSubscription sbscrpt in account.Subscriptions)
                    {
                        SalesforceSubscription newSubscription = new SalesforceSubscription
                        {
                            Id = sbscrpt.Id,
                            Licence = sbscrpt.Timetabling_License_Code__c,
                            CloudApps = sbscrpt.Cloud_Add_Ons__c,
                        };
                        // Each date and count is parsed on its own. An empty or unreadable field
                        // becomes null for that property instead of failing the whole
                        // subscription.
                        newSubscription.SMAExpiry = TryParseDate(sbscrpt.SMA_Expires__c);
                        newSubscription.DOExpiry = TryParseDate(sbscrpt.DO_Expires__c);
                        newSubscription.DOAccounts = TryParseInt(sbscrpt.DO_User_Accounts__c);
                        newSubscription.DOAddAccounts = TryParseInt(sbscrpt.Additional_DO_Accounts__c);
                        newSubscription.STExpiry = TryParseDate(sbscrpt.Staffing_Expires__c);
                        newSubscription.STAccounts = TryParseInt(sbscrpt.Staffing_User_Accounts__c);
                        newSubscription.STAddAccounts = TryParseInt(sbscrpt.Additional_Staffing_User_Accounts__c);
                        newSubscription.CMExpiry = TryParseDate(sbscrpt.CM_Expires__c);
                        newSubscription.CMAccounts = TryParseInt(sbscrpt.CM_User_Accounts__c);
                        newSubscription.CMAddAccounts = TryParseInt(sbscrpt.Additional_CM_User_Accounts__c);
                        newSubscription.PMExpiry = TryParseDate(sbscrpt.PM_Expires__c);
                        newSubscription.PMAccounts = TryParseInt(sbscrpt.PM_User_Accounts__c);
                        newSubscription.PMAddAccounts = TryParseInt(sbscrpt.Add_PM_Accs__c);
                        newSubscription.DRExpiry = TryParseDate(sbscrpt.DR_Staff_Portal_Expires__c);
                        newSubscription.DRAccounts = TryParseInt(sbscrpt.DR_Staff_Portal_User_Accounts__c);
                        newSubscription.DRAddAccounts = TryParseInt(sbscrpt.Add_DO_DR_P_User_Accs__c);
                        // Portal_Limit__c is stored in SAAccounts, not in any of the DR
                        // properties.
                        newSubscription.SAAccounts = TryParseInt(sbscrpt.Portal_Limit__c);

                        tempSbscrpts.Add(newSubscription);
                    }
                }
                // The Name is cut at the first comma. For example, "Hillview College, Senior
                // Campus" becomes "Hillview College", and a name with no comma is kept whole.
                SalesforceAccount temp = new SalesforceAccount
                {
                    Id = account.Id,
                    Name = account.Name.IndexOf(",") >= 0 ? account.Name.Substring(0, account.Name.IndexOf(",")) : account.Name,
                    Suburb = account.Actual_Suburb_Town__c,
                    State = account.Actual_Address_State__c,
                    Country = account.Actual_Country__c,
                    Licence = account.License__c,
                    NameOnCD = account.Name_on_CD__c,
                    Username = account.Username__c,
                    Password = account.Password__c,
                    Version = account.Version__c,
                    Contacts = tempContacts,
                    Subscriptions = tempSbscrpts
                };
                // SMA_Expiry is left at its default when the field is empty or unparseable.
                if (!string.IsNullOrEmpty(account.SMA_Expiry__c) && DateTime.TryParse(account.SMA_Expiry__c, out tempDate))
                {
                    // tempDate is the value TryParse just wrote, so only a successful parse
                    // reaches this assignment.
                    temp.SMA_Expiry = tempDate;
                }
                // Accounts are added in the order the account query returned them.
                returnValue.Add(temp);
            }

            // The result is a List returned as an ICollection. It is empty, not null, when no
            // account matched.
            return returnValue;
        }

        /// <summary>
        /// Returns null when the course query fails or the facility step throws. If the course Id
        /// matches nothing, First() throws out of this method rather than returning null.
        /// </summary>
        public async Task<SalesforceCourse> GetSalesforceCourse(string courseId)
        {
            // The course Id is cleansed before being put into the query text, unlike the facility
            // Id used later.
            string courseQueryString = "SELECT Id, Name, Type__c, Description__c, Start_Date__c, How_Many_Days__c, Attendee_Fee__c, " +
                                        "Concepts_is_on__c, SO_is_on__c, TTDev_is_on__c, TTDev_2_is_on__c, DO_is_on__c, P1_is_on__c, P2_is_on__c, " +
                                        "Concepts_Places_Remaining__c, SO_Places_Remaining__c, TTDev_Places_Remaining__c, DO_Places_Remaining__c, Primary_Remaining__c, SFDC_Facility__c " +
                                        $"FROM SFDC_Special_Event__c WHERE Id = '{CleanseParameter(courseId)}'";
            // The [ID] placeholder is replaced with the course's facility Id once the course is
            // known.
            string facilityQueryString = "SELECT Id, Name, Facility_Address_1__c, Facility_City__c, Facility_State__c, Facility_Country__c, Facility_Postal_Code__c, Directions_to_Facility__c, Facility_Main_Phone_Number__c " +
                                         "FROM SFDC_Facility__c WHERE Id = '[ID]'";
            // The course must be fetched first because its SFDC_Facility__c value feeds the
            // facility query.
            OperationResult<InternalSalesforceEvent> courseResult = await QuerySF<InternalSalesforceEvent>(courseQueryString);
            if (!courseResult.Success)
            {
                // Returns before the facility step, so a failed course query makes no second
                // request.
                LogException($"Failed to retrieve the course from Salesforce due to the error: {courseResult.Message}");
                return null;
            }

            // Takes the first record. An Id filter is expected to match at most one, and zero
            // matches throw here, outside the try below.
            InternalSalesforceEvent course = courseResult.ReturnedData.First();
            // Dates, day counts, fees and places arrive as text and are parsed with the helpers,
            // so a missing or unreadable value becomes a null property.
            SalesforceCourse result = new SalesforceCourse
            {
                Id = course.Id,
                Name = course.Name,
                Type = course.Type__c,
                Description = course.Description__c,
                StartDate = TryParseDate(course.Start_Date__c),
                Days = TryParseDouble(course.How_Many_Days__c),
                Fee = TryParseDouble(course.Attendee_Fee__c),
                ConceptsDate = TryParseDate(course.Concepts_is_on__c),
                StudentOptionsDate = TryParseDate(course.SO_is_on__c),
                TimetableDev1Date = TryParseDate(course.TTDev_is_on__c),
                TimetableDev2Date = TryParseDate(course.TTDev_2_is_on__c),
                DailyOrganiserDate = TryParseDate(course.DO_is_on__c),
                Primary1Date = TryParseDate(course.P1_is_on__c),
                Primary2Date = TryParseDate(course.P2_is_on__c),
                ConceptsPlacesLeft = TryParseDouble(course.Concepts_Places_Remaining__c),
                StudentOptionsPlacesLeft = TryParseDouble(course.SO_Places_Remaining__c),
                TimetableDevPlacesLeft = TryParseDouble(course.TTDev_Places_Remaining__c),
                DailyOrganiserPlacesLeft = TryParseDouble(course.DO_Places_Remaining__c),
                PrimaryPlacesLeft = TryParseDouble(course.Primary_Remaining__c)
            };
            try
            {
                // The facility Id comes from the service, not the caller, and is inserted without
                // CleanseParameter.
                facilityQueryString = facilityQueryString.Replace("[ID]", course.SFDC_Facility__c);
                // A second request that is made only after the course is known.
                OperationResult<InternalSalesforceFacility> facilityResult = await QuerySF<InternalSalesforceFacility>(facilityQueryString);
                // A failed facility query still returns the course, with Facility left null.
                if (facilityResult.Success)
                {
                    // If the facility query succeeds with no records, First throws, the catch
                    // below runs, and the method returns null instead of the course.
                    InternalSalesforceFacility facility = facilityResult.ReturnedData.First();
                    result.Facility = new SalesforceFacility
                    {
                        Id = facility.Id,
                        Name = facility.Name,
                        Address = facility.Facility_Address_1__c,
                        City = facility.Facility_City__c,
                        State = facility.Facility_State__c,
                        Country = facility.Facility_Country__c,
                        PostCode = facility.Facility_Postal_Code__c,
                        PhoneNumber = facility.Facility_Main_Phone_Number__c,
                        Directions = facility.Directions_to_Facility__c
                    };
                }
                // Returns from inside the try, so only an exception in the facility step reaches
                // the null return below.
                return result;
            }
            catch (Exception ex)
            {
                // Logged with the exception message only. The course already built is discarded.
                LogException($"Failed to retrieve the facility from Salesforce due to the error: {ex.Message}");
            }
            // Reached only after the catch above, so null here means a facility-step exception,
            // not a missing course.
            return null;
        }

        /// <summary>
        /// Matches on account plus exact first and last name; if several contacts match, the first
        /// returned is used, and none matching makes First() throw.
        /// </summary>
        public async Task<SalesforceContact> GetSalesforceContact(string accountId, string firstName, string lastName)
        {
            // Unlike the contact query used for accounts, this one also selects Dietary_Needs__c
            // and Position_del__c. So only this path fills Role and Dietary.
            string contactQueryString = $"SELECT Id, Email, Email2__c, Phone, Salutation, FirstName, LastName, TDS_Administrator__c, Staffing__c, Email_Invoice__c, Dietary_Needs__c, Position_del__c, AccountId " +
                                        $"FROM Contact WHERE AccountId = '{CleanseParameter(accountId)}' AND FirstName = '{CleanseParameter(firstName)}' AND LastName = '{CleanseParameter(lastName)}'";
            
            // All three values are cleansed, and the match is exact on account, first name and
            // last name.
            OperationResult<InternalSalesforceContact> contactResult = await QuerySF<InternalSalesforceContact>(contactQueryString);
            if (!contactResult.Success)
            {
                // A failed query gives null. An empty successful result instead throws at First
                // below.
                LogException($"Failed to retrieve the contact from Salesforce due to the error: {contactResult.Message}");
                return null;
            }

            // When several contacts share the same account and names, the first one returned is
            // used.
            InternalSalesforceContact contact = contactResult.ReturnedData.First();

            // The checkbox fields use the same exact-"true" text comparison as in
            // GetSalesforceAccounts.
            return new SalesforceContact
            {
                Id = contact.Id,
                FirstName = contact.FirstName,
                LastName = contact.LastName,
                Salutation = contact.Salutation,
                Email = contact.Email,
                Email2 = contact.Email2__c,
                Phone = contact.Phone,
                Role = contact.Position_del__c,
                Dietary = contact.Dietary_Needs__c,
                EmailInvoice = contact.Email_Invoice__c == "true",
                TDS_Administrator = contact.TDS_Administrator__c == "true",
                TDS_Staffing = contact.Staffing__c == "true",
            };
        }

        /// <summary>
        /// Throws on failure. On success it writes the new Id into the passed-in contact and
        /// returns that same object.
        /// </summary>
        public async Task<SalesforceContact> CreateSalesforceContact(string accountId, SalesforceContact contact)
        {
            // The three checkbox flags are not sent, so a new contact gets whatever defaults the
            // service applies.
            InternalSalesforceContact sfData = new InternalSalesforceContact
            {
                AccountId = accountId,
                Salutation = contact.Salutation,
                FirstName = contact.FirstName,
                LastName = contact.LastName,
                Email = contact.Email,
                Email2__c = contact.Email2,
                Phone = contact.Phone,
                Position_del__c = contact.Role,
                Dietary_Needs__c = contact.Dietary,
            };

            // "Contact" is the object type passed to CreateRecord. On success the result holds the
            // new record's Id.
            OperationResult<string> contactResult = await CreateSF("Contact", sfData);

            if (!contactResult.Success)
            {
                // The same text is logged and then thrown, so callers see the service's error
                // detail in the exception message.
                string error = $"Failed to create the contact from Salesforce due to the error: {contactResult.Message}";
                LogException(error);
                throw new Exception(error);
            }
            
            // Reads the single Id that CreateSF puts into ReturnedData.
            contact.Id = contactResult.ReturnedData.First();

            // The caller's own object is returned, now with its Id set, rather than a copy.
            return contact;
        }
        
        /// <summary>
        /// contact.Id must be set, since it selects the record to update. The flags are not sent
        /// here either, so their stored values are not changed.
        /// </summary>
        public async Task<SalesforceContact> UpdateSalesforceContact(string accountId, SalesforceContact contact)
        {
            // AccountId is sent with the other fields, so the update sets the contact's account
            // reference to the given accountId.
            InternalSalesforceContact sfData = new InternalSalesforceContact
            {
                AccountId = accountId,
                Salutation = contact.Salutation,
                FirstName = contact.FirstName,
                LastName = contact.LastName,
                Email = contact.Email,
                Email2__c = contact.Email2,
                Phone = contact.Phone,
                Position_del__c = contact.Role,
                Dietary_Needs__c = contact.Dietary,
            };

            // The contact's Id selects the record, and the result's ReturnedData is null, so only
            // Success is checked.
            OperationResult<InternalSalesforceContact> contactResult = await UpdateSF("Contact", contact.Id, sfData);

            if (!contactResult.Success)
            {
                string error = $"Failed to update the contact from Salesforce due to the error: {contactResult.Message}";
                LogException(error);
                throw new Exception(error);
            }

            // Returned unchanged. Nothing read back from the service is merged into it.
            return contact;
        }

        /// <summary>
        /// Creates one attendance record that links the account, contact and course, with one flag
        /// for each course section. It throws on failure and returns nothing, not even the new
        /// record's Id.
        /// </summary>
        public async Task CreateSalesforceAttendance(string accountId, string contactId, string courseId, 
            bool concepts, bool studentOptions, bool timetableDev, bool dailyOrg, bool primary, 
            string invoiceName, string invoiceEmail, string purchaseOrder)
        {
            // Notes__c is stamped with local time as day/month/year and a 12-hour clock with
            // AM/PM. For example, 14:05 appears as 02:05PM.
            InternalSalesforceAttendance sfData = new InternalSalesforceAttendance
            {
                Account__c = accountId,
                Contact__c = contactId,
                Special_Event__c = courseId,
                Concepts__c = concepts,
                Student_Options__c = studentOptions,
                Timetable_Dev__c = timetableDev,
                Daily_Org__c = dailyOrg,
                Primary__c = primary,
                Name_on_invoice__c = invoiceName,
                Email_invoice_to__c = invoiceEmail,
                Purchase_Order__c = purchaseOrder,
                Notes__c = $"Submitted via website {DateTime.Now:dd/MM/yyyy hh:mmtt}",
            };

            // "SFDC_Attendance__c" is the object type the record is created under.
            OperationResult<string> contactResult = await CreateSF("SFDC_Attendance__c", sfData);

            if (!contactResult.Success)
            {
                string error = $"Failed to create the attendance from Salesforce due to the error: {contactResult.Message}";
                LogException(error);
                // A failure is turned into a thrown Exception, so callers must catch it rather
                // than check a result.
                throw new Exception(error);
            }
        }

        /// <summary>
        /// contactId1 is the main contact, and contactId2 to contactId4 fill the extra participant
        /// fields. The opportunity is always created as a WPM Workshop at the Interested stage.
        /// </summary>
        public async Task CreateSalesforceOpportunity(string accountId, DateTime preferredDate, string contactId1, string contactId2, 
            string contactId3, string contactId4, string schoolName, string workshopType, string invoiceName, string invoiceEmail, string purchaseOrder)
        {
            // CloseDate uses the current UTC time, while the Description stamp uses local time in
            // the same format as the attendance notes.
            InternalSalesforceOpportunity sfData = new InternalSalesforceOpportunity
            {
                AccountId = accountId,
                Contact__c = contactId1,
                Type = "WPM Workshop",
                Name = "WPM Workshop - " + schoolName,
                X2nd_ParticipantName__c = contactId2,
                X3rd_Participant__c = contactId3,
                X4th_Participant__c = contactId4,
                CloseDate = DateTime.UtcNow,
                ForecastCategoryName = "Pipeline",
                StageName = "Interested",
                Fast_Track_Preferred_Date__c = preferredDate,
                Fast_Track_Workshop__c = workshopType,

                Name_for_invoice__c = invoiceName,
                Email_Address_for_Invoice_to__c = invoiceEmail,
                Purchase_Order_Number__c = purchaseOrder,
                Description = $"Submitted via website {DateTime.Now:dd/MM/yyyy hh:mmtt}",
            };

            // Created under the standard "Opportunity" object type. The new Id is not returned to
            // the caller.
            OperationResult<string> contactResult = await CreateSF("Opportunity", sfData);

            if (!contactResult.Success)
            {
                string error = $"Failed to create the opportunity from Salesforce due to the error: {contactResult.Message}";
                LogException(error);
                // Thrown with the service error text after logging, the same as the other write
                // methods.
                throw new Exception(error);
            }
        }

        /// <summary>
        /// Uses the current culture for parsing; empty or unparseable text gives null instead of an
        /// exception.
        /// </summary>
        private static DateTime? TryParseDate(string value)
        {
            // Null or empty text is rejected before TryParse is called. A date with a time part
            // keeps that time in the result.
            if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out DateTime tempDate))
                return tempDate;
            return null;
        }

        /// <summary>
        /// Null or empty gives null, and so does any text int.TryParse rejects. For example, "5"
        /// gives 5 but "5.0" gives null under the default integer style.
        /// </summary>
        private static int? TryParseInt(string value)
        {
            if (!string.IsNullOrEmpty(value) && int.TryParse(value, out int tempInt))
                return tempInt;
            return null;
        }

        /// <summary>
        /// Parsed with the current culture, so "2.5" gives 2.5 only where the decimal separator is
        /// a point. Under a comma-decimal culture the result differs.
        /// </summary>
        private static double? TryParseDouble(string value)
        {
            if (!string.IsNullOrEmpty(value) && double.TryParse(value, out double tempDouble))
                return tempDouble;
            return null;
        }

        /// <summary>
        /// With client id "abc" and username "svc-user" this yields "[I: abc, S: ***, U: svc-user,
        /// P: ***]". Only the id and the username ever appear.
        /// </summary>
        private string AuthenticationInformation()
        {
            return $"[I: {settings.ClientId}, S: ***, U: {settings.Username}, P: ***]";
        }

        /// <summary>
        /// Escapes backslashes before quotes, so the backslash added for a quote is not doubled.
        /// For example, O'Neil becomes O\'Neil. Null passes through as null.
        /// </summary>
        private string CleanseParameter(string param)
        {
            // Working through both steps, the input a\'b first becomes a\\'b and then a\\\'b. Both
            // the existing backslash and the quote end up escaped.
            return param?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
