/*
 * Keeps each school's SMTP server settings and the addresses mail may be sent from, using
 * TDSContext with soft deletion: rows get RecycledBy/RecycledOn stamps instead of being removed.
 * Every method that opens its own context first awaits a DataAccessSecurity check, and changes go
 * through the Log helpers as they are made. The add and update paths write the server and then
 * bring its stored send-from addresses into line with the submitted list, through the private add
 * and edit helpers that share the caller's context. TestConnection loads a school's server and
 * starts background tasks that send a test message through it. RunTest turns the SMTP outcome into
 * a ServerTestResponse and a message, and UpdateTestStatus stores them as the Tested flag and
 * ErrorMessage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BCrypt.Net;
using Microsoft.EntityFrameworkCore;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Net.Sockets;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Email;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using ZenvaFen;
using ZenvaFen.Session;
using ZenvaFen.Security.Errors;


namespace SelteRia.Business
{
    public class EmailServerData
    {
        /// <summary>
        /// Outcome of one test send. StatusMessage and AddressStatusMessage turn it into text, and
        /// only Success is stored as a passed test.
        /// </summary>
        public enum ServerTestResponse
        {
            NotFound = 0,
            MustUseTls = 1,
            MustUseCredentials = 2,
            InvalidCredentials = 3,
            SendFromAddressNotSupported = 4,
            UnknownError = 5,
            Success = 6
        }


        static readonly object _lockEmailServer = new object();


        #region Get Email Server for school


        public static async Task<TDS_EmailServer> GetEmailServer(int emailServerId, int requestorId)
        {
            await DataAccessSecurity.CheckEmailServerAccess(emailServerId, requestorId);

            using (var db = new TDSContext())
            {
                // Recycled servers are treated as absent, so the caller gets null rather than a
                // soft-deleted row.
                var serverResult = db.EmailServers.Where(p => p.Id.Equals(emailServerId) && !p.RecycledBy.HasValue).FirstOrDefault();
                // This query runs even when the server lookup returns null; its result is then
                // discarded.
                var addressResult = db.SendFromAddresses.Where(s => s.EmailServerID.Equals(emailServerId) && !s.RecycledBy.HasValue).ToList();


                if (serverResult == null)
                    return null;


                TDS_EmailServer server = new TDS_EmailServer(serverResult);
                // Recycled addresses are left out, so callers only see addresses that can still be
                // used.
                server.SendFromAddresses = addressResult.Select(x => new TDS_SendFromAddress(x)).ToList();

                return server;
            }
        }


        #endregion


        #region Get Email Server


        /// <summary>
        /// Looks up by school rather than by server id, so the access check is on the school.
        /// </summary>
        public static async Task<TDS_EmailServer> GetEmailServerBySchool(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (var db = new TDSContext())
            {
                // FirstOrDefault with no ordering, so if a school had several live servers the one
                // returned would be whichever the database yields first.
                var serverResult = db.EmailServers.Where(p => p.SchoolID.Equals(schoolId) && !p.RecycledBy.HasValue).FirstOrDefault();
                if (serverResult == null)
                    return null;


                // Queried only after the null check, because it needs the found server's Id.
                var addressResult = db.SendFromAddresses.Where(s => s.EmailServerID.Equals(serverResult.Id) && !s.RecycledBy.HasValue).ToList();


                TDS_EmailServer server = new TDS_EmailServer(serverResult);
                server.SendFromAddresses = addressResult.Select(x => new TDS_SendFromAddress(x)).ToList();
                return server;
            }
        }


        #endregion


        #region Insert New Email Server


        public static async Task<TDS_EmailServer> AddEmailServer(TDS_EmailServer server, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // Any positive ID marks a server already stored; zero or less is taken as new.
            if (server.ID > 0)
            {
                throw new Exception("An existing email server cannot be inserted, it must be updated");
            }


            // Example: three addresses with two flagged Default fail here, before any database
            // work; zero defaults are allowed.
            if (server.SendFromAddresses.Where(x => x.Default).Count() > 1)
                throw new Exception("Only one SendFromAddress can be set as default");


            using (var db = new TDSContext())
            {
                // The school comes from the checked schoolId argument and overrides whatever the
                // caller put on the object.
                server.SchoolID = schoolId;

                server.CreatedBy = requestorId;
                server.CreatedOn = DatesAndTimes.Now;
                server.EditedBy = requestorId;
                server.EditedOn = DatesAndTimes.Now;


                // Addresses get the same audit stamps as the server before the save.
                foreach (TDS_SendFromAddress add in server.SendFromAddresses)
                {
                    add.CreatedBy = requestorId;
                    add.CreatedOn = DatesAndTimes.Now;
                    add.EditedBy = requestorId;
                    add.EditedOn = DatesAndTimes.Now;
                }


                // Only the server's data object is handed to the context here.
                db.EmailServers.Add(server.EmailServerData);
                await db.SaveChangesAsync();


                // Runs after SaveChangesAsync, once the database has assigned keys, so the ID
                // logged below is the stored one.
                server.RefreshIds();
            }


            // Logged outside the context block, so the entry is written only after the save
            // succeeded.
            await Log.AddLog(Log.Operation.Add, Log.DataType.EmailServer, server.ID, server.Address, null, "Address", null, null, requestorId);


            return server;
        }


        #endregion


        #region Update Existing Email Server


        public static async Task<TDS_EmailServer> UpdateEmailServer(TDS_EmailServer server, int schoolId, int requestorId)
        {
            // Both checks must pass: access to the existing server id and to the target school, so
            // a server cannot be moved into a school the requestor can't reach.
            await DataAccessSecurity.CheckEmailServerAccess(server.ID, requestorId);
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);


            using (var db = new TDSContext())
            {
                var logs = new TypedLogChangeSetCollection<TDS_EmailServer>();
                // The change set is built before the ID and default checks below, but nothing is
                // logged if they throw.
                var changeSet = new TypedLogChangeSet<TDS_EmailServer>(server.ID, server.Address, server.Address, server);

                if (server.ID == 0)
                {
                    throw new Exception("A new email server cannot be updated, it must be inserted");
                }


                if (server.SendFromAddresses.Where(x => x.Default).Count() > 1)
                    throw new Exception("Only one SendFromAddress can be set as default");


                server.SchoolID = schoolId;

                EmailServer currServer;
                var query = db.EmailServers.Where(p => p.Id.Equals(server.ID));



                // When a row with this ID exists, it is loaded and edited in place.
                if (server.ID > 0 && query.Any())
                    currServer = query.Single();
                else
                {
                    currServer = new EmailServer();
                }

                // Each LoggedChange is given the stored entity and the incoming object together
                // with a property name.
                changeSet.LoggedChange(currServer, server, "SchoolID");
                changeSet.LoggedChange(currServer, server, "Address");
                changeSet.LoggedChange(currServer, server, "Port");
                changeSet.LoggedChange(currServer, server, "UseCredentials");
                changeSet.LoggedChange(currServer, server, "UseSSL");
                changeSet.LoggedChange(currServer, server, "UserName");
                // The password is set directly rather than through LoggedChange.
                currServer.Password = server.Password;
                // Tested is set to null on every update, so a saved server shows as untested until
                // TestConnection runs again.
                changeSet.LoggedChange(currServer, "Tested", (object)null);
                changeSet.LoggedChange(currServer, server, "ErrorMessage");




                currServer.EditedBy = requestorId;
                currServer.EditedOn = DatesAndTimes.Now;

                logs.Add(changeSet);
                // The log call is given this same context.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.EmailServer, logs, requestorId, db);


                #region Cleanup/Recycle orphaned addresses


                // Stored, non-recycled addresses whose Id is not in the submitted list are
                // recycled. Example: stored 4, 5, 6 and submitted 5 plus a new 0 means 4 and 6 are
                // recycled here, 5 is edited and 0 is inserted below.
                var addresses = db.SendFromAddresses.Where(p => p.EmailServerID.Equals(server.ID) && !p.RecycledOn.HasValue && !server.SendFromAddresses.Select(q => q.ID).ToArray().Contains(p.Id));
                foreach (var address in addresses)
                {
                    TDS_SendFromAddress tdsAddress = new TDS_SendFromAddress(address);
                    tdsAddress.RecycleFlag = true;
                    await EditSendFromAddress(db, tdsAddress, requestorId);
                }
                #endregion
                #region Insert Or Update


                // A positive ID means an address that is already stored; anything else is inserted
                // under this server.
                foreach (var address in server.SendFromAddresses)
                {
                    if (address.ID > 0)
                    {
                        await EditSendFromAddress(db, address, requestorId);
                    }
                    else // Insert
                    {
                        address.EmailServerID = server.ID;
                        AddSendFromAddress(db, address, requestorId);
                    }
                }
                #endregion


                // One save commits the server edits, recycled addresses, edits and inserts
                // together.
                await db.SaveChangesAsync();


            }




            return server;
        }


        #endregion


        #region Send From Addresses


        /// <summary>
        /// Only adds to the context and does not save; the caller's SaveChangesAsync commits the
        /// address.
        /// </summary>
        static void AddSendFromAddress(TDSContext db, TDS_SendFromAddress address, int requestorId)
        {
            // Throws before anything is added if the address text is not a valid mail address.
            ValidateAddress(address);


            // A new address starts untested, whatever value the caller supplied.
            address.Tested = null;
            address.CreatedOn = DatesAndTimes.Now;
            address.CreatedBy = requestorId;


            address.EditedOn = DatesAndTimes.Now;
            address.EditedBy = requestorId;


            db.SendFromAddresses.Add(address.SendFromAddressData);
        }


        /// <summary>
        /// Recycles or edits one stored address in the caller's context, without saving.
        /// </summary>
        static async Task EditSendFromAddress(TDSContext db, TDS_SendFromAddress address, int requestorId)
        {
            var logs = new TypedLogChangeSetCollection<TDS_SendFromAddress>();
            var changeSet = new TypedLogChangeSet<TDS_SendFromAddress>(address.ID, address.Address, address.Address, address);

            // Validation runs for recycling too, so recycling an address whose stored text is
            // malformed throws.
            ValidateAddress(address);


            var query = db.SendFromAddresses.Where(p => p.Id.Equals(address.ID));
            // Single throws if no row has this ID, so callers must pass addresses that exist.
            var currAddress = query.Single();


            #region Recycle


            // A recycle only stamps the row and logs it; other field changes on the object are not
            // applied.
            if (address.RecycleFlag)
            {
                currAddress.RecycledOn = DatesAndTimes.Now;
                currAddress.RecycledBy = requestorId;
                await Log.AddLog(Log.Operation.Recycle, Log.DataType.SendFromAddress, address.ID, address.Address, null, "SendFromAddress", null, null, requestorId);
            }
            #endregion
            #region Update


            else
            {
                changeSet.LoggedChange(currAddress, address, "Default");
                changeSet.LoggedChange(currAddress, address, "Address");
                changeSet.LoggedChange(currAddress, address, "Global");
                // Editing an address clears its Tested state, as a server update does.
                changeSet.LoggedChange(currAddress, "Tested", (object)null);
                currAddress.EditedBy = requestorId;
                currAddress.EditedOn = DatesAndTimes.Now;
                logs.Add(changeSet);


                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.SendFromAddress, logs, requestorId, db);
            }
            #endregion
        }


        #endregion


        #region Recycle Email Server


        /// <summary>
        /// Soft-deletes one server and every address in its SendFromAddresses collection.
        /// </summary>
        public static async Task RecycleEmailServer(int emailServerId, int requestorId)
        {
            await DataAccessSecurity.CheckEmailServerAccess(emailServerId, requestorId);
            using (var db = new TDSContext())
            {


                var query = db.EmailServers.Where(p => p.Id.Equals(emailServerId));
                // Single throws when the id does not exist. Already recycled servers are
                // restamped, because no RecycledBy filter is applied.
                var server = query.Single();


                server.RecycledBy = requestorId;
                server.RecycledOn = DatesAndTimes.Now;


                // No recycled filter here, so addresses recycled earlier get new stamps and
                // another log entry.
                foreach (var address in server.SendFromAddresses)
                {
                    address.RecycledBy = requestorId;
                    address.RecycledOn = DatesAndTimes.Now;
                    await Log.AddLog(Log.Operation.Recycle, Log.DataType.SendFromAddress, address.Id, address.Address, null, "SendFromAddress", null, null, requestorId);
                }


                await Log.AddLog(Log.Operation.Recycle, Log.DataType.EmailServer, emailServerId, server.Address, null, "Address", null, null, requestorId);


                // All stamps are saved together after the log calls.
                await db.SaveChangesAsync();
            }
        }


        #endregion


        #region Recycle Email Servers By School


        /// <summary>
        /// Recycles every server row for the school, recycled or not.
        /// </summary>
        public static async Task RecycleEmailServerBySchool(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (var db = new TDSContext())
            {
                var query = db.EmailServers.Where(p => p.SchoolID.Equals(schoolId));


                foreach (var server in query)
                {
                    server.RecycledBy = requestorId;
                    server.RecycledOn = DatesAndTimes.Now;


                    // Addresses are stamped but, unlike RecycleEmailServer, not logged one by one;
                    // only the server gets an entry.
                    foreach (var address in server.SendFromAddresses)
                    {
                        address.RecycledBy = requestorId;
                        address.RecycledOn = DatesAndTimes.Now;
                    }


                    await Log.AddLog(Log.Operation.Recycle, Log.DataType.EmailServer, server.Id, server.Address, null, "Address", null, null, requestorId);
                }
                await db.SaveChangesAsync();
            }
        }


        #endregion


        #region Test connection with the given details


        /// <summary>
        /// Returns once the test tasks have been started; results arrive later through
        /// UpdateTestStatus.
        /// </summary>
        public static async Task TestConnection(int schoolId, int requestorId)
        {
            // Also performs the school access check. A school with no live server just returns
            // with no test.
            TDS_EmailServer serverToTest = await GetEmailServerBySchool(schoolId, requestorId);
            if (serverToTest == null)
                return;
            // Read here, while the request whose claims hold it lasts: the tests run on after it ends
            string database = SessionAccess.GetClaim("Database");


            // The server test is started without being awaited, and SingleDatabaseContext runs it
            // against the database named in the claim read above.
            Task.Run(() => TDSContext.SingleDatabaseContext(database, async () => { await RunTest(serverToTest, requestorId); }, null));
            foreach (var address in serverToTest.SendFromAddresses)
            {
                // Waits 333 ms before starting each address test, so the sends are spaced out
                // rather than all at once.
                System.Threading.Thread.Sleep(333);
                Task.Run(() => TDSContext.SingleDatabaseContext(database, async () => { await RunTest(serverToTest, requestorId, address); }, null));
            }
        }


        /// <summary>
        /// Sends one test message, through the server itself when address is null or as the given
        /// address, and records the outcome. Exceptions other than the two caught ones leave the
        /// method before any status is stored.
        /// </summary>
        public static async Task RunTest(TDS_EmailServer serverToTest, int requestorId, TDS_SendFromAddress address = null)
        {
            bool credentialsUsed = false;
            ServerTestResponse result;
            try
            {
                // An address with empty text is rejected before connecting and ends up as
                // NotFound.
                if (address != null && string.IsNullOrEmpty(address.Address))
                    throw new InvalidInputException("Invalid address for send from");


                using (var client = new System.Net.Mail.SmtpClient(serverToTest.Address, serverToTest.Port))
                {
                    client.EnableSsl = serverToTest.UseSSL;
                    // The sender is chosen in order: the address under test, then the server's
                    // default address, then its first address, then a fixed fallback.
                    string sendAs = address?.Address ?? serverToTest.SendFromAddresses.FirstOrDefault(a => a.Default)?.Address ?? serverToTest.SendFromAddresses.FirstOrDefault()?.Address ?? "noreply@mailer.example";


                    if (serverToTest.UseCredentials)
                    {
                        credentialsUsed = true;
                        try
                        {
                            // With credentials, the sender is replaced by the tested address or
                            // else the user name, parsed by MailAddress. Example: user name "ops"
                            // has no "@" and fails to parse, so the fixed fallback is used.
                            sendAs = new System.Net.Mail.MailAddress(address?.Address ?? serverToTest.UserName).Address;
                        }
                        catch (FormatException f)
                        {
                            sendAs = "noreply@mailer.example";
                        }
                        client.Credentials = new NetworkCredential(serverToTest.UserName, serverToTest.Password);
                    }


                    client.Send(sendAs, "test@mailer.example", "Test Email", "Test Email Body");
                }
                result = ServerTestResponse.Success;
            }
            catch (SmtpException s)
            {
                switch (s.StatusCode)
                {
                    // If a TLS-first error comes back while SSL is already on, it is read as
                    // needing credentials rather than TLS.
                    case SmtpStatusCode.MustIssueStartTlsFirst:
                        result = serverToTest.UseSSL ? ServerTestResponse.MustUseCredentials : ServerTestResponse.MustUseTls;
                        break;
                    case SmtpStatusCode.ClientNotPermitted:
                        result = ServerTestResponse.InvalidCredentials;
                        break;
                    case SmtpStatusCode.MailboxUnavailable:
                        result = ServerTestResponse.SendFromAddressNotSupported;
                        break;
                    case SmtpStatusCode.TransactionFailed:
                        // A failed transaction is only counted as a refused sender when the
                        // server's message contains "SendAsDenied".
                        result = s.Message.Contains("SendAsDenied") ? ServerTestResponse.SendFromAddressNotSupported : ServerTestResponse.UnknownError;
                        break;
                    default:
                        // Any other SMTP status code, connection failures included, is reported as
                        // NotFound.
                        result = ServerTestResponse.NotFound;
                        break;
                }
            }
            catch (InvalidInputException i)
            {
                // The empty-address case above lands here.
                result = ServerTestResponse.NotFound;
            }

            // An address test updates that address's row; a server test updates the server row.
            if (address != null)
                await UpdateTestStatus(serverToTest, address, result == ServerTestResponse.Success, AddressStatusMessage(result, credentialsUsed, serverToTest.UserName), requestorId);
            else
                await UpdateTestStatus(serverToTest, result == ServerTestResponse.Success, StatusMessage(result, credentialsUsed, serverToTest.UserName), requestorId);
        }


        /// <summary>
        /// Message stored on the server row; Success falls through to the default case.
        /// </summary>
        static string StatusMessage(ServerTestResponse status, bool credentialsUsed, string username)
        {
            switch (status)
            {
                case ServerTestResponse.NotFound:
                    return "The server could not be found";
                case ServerTestResponse.MustUseTls:
                    return "Secure connection must be used";
                case ServerTestResponse.MustUseCredentials:
                    // With credentials sent, the text says they were invalid and, for user names
                    // ending in one mail domain, adds an HTML hint; without credentials it says
                    // they are required.
                    return credentialsUsed ? "Credentials invalid" + (username.ToLower().EndsWith("@gmail.com") ? " (You may need to enable <a target=\"_blank\" href=\"https://support.google.com/accounts/answer/6010255\">Less Secure Apps</a> on your Google account)" : "") : "Credentials are required";
                case ServerTestResponse.InvalidCredentials:
                    return "Credentials invalid";
                case ServerTestResponse.SendFromAddressNotSupported:
                    return "Send-from address was not supported";
                case ServerTestResponse.UnknownError:
                    return "A problem we haven't catered for happened while attempting to connect to the remote server";
                default:
                    return "Success";
            }
        }


        /// <summary>
        /// Wording for an address test: NotFound is reported as a missing address, and MustUseTls
        /// and InvalidCredentials, which concern the server, become "Server configuration invalid".
        /// </summary>
        static string AddressStatusMessage(ServerTestResponse status, bool credentialsUsed, string username)
        {
            switch (status)
            {
                case ServerTestResponse.NotFound:
                    return "No address was provided";
                case ServerTestResponse.MustUseTls:
                    return "Server configuration invalid";
                case ServerTestResponse.MustUseCredentials:
                    return credentialsUsed ? "Credentials invalid" + (username.ToLower().EndsWith("@gmail.com") ? " (You may need to enable <a target=\"_blank\" href=\"https://support.google.com/accounts/answer/6010255\">Less Secure Apps</a> on your Google account)" : "") : "Credentials are required";
                case ServerTestResponse.InvalidCredentials:
                    return "Server configuration invalid";
                case ServerTestResponse.SendFromAddressNotSupported:
                    return "Send-from address was not supported";
                case ServerTestResponse.UnknownError:
                    return "A problem we haven't catered for happened while attempting to connect to the remote server";
                default:
                    return "Success";
            }
        }


        /// <summary>
        /// Stores a server test result and logs the change in its own context, since it runs in a
        /// background task after the request's context is gone.
        /// </summary>
        static async Task UpdateTestStatus(TDS_EmailServer server, bool passed, string message, int requestorId)
        {
            await DataAccessSecurity.CheckEmailServerAccess(server.ID, requestorId);

            using (var db = new TDSContext())
            {
                if (server.ID == 0)
                {
                    throw new Exception("A new email server cannot be updated, it must be inserted");
                }



                EmailServer currServer = null;
                var query = db.EmailServers.Where(p => p.Id.Equals(server.ID));
                // A lookup is made only for a positive ID that exists in the table.
                if (server.ID > 0 && query.Any())
                {
                    currServer = query.Single();
                }


                var logs = new TypedLogChangeSetCollection<TDS_EmailServer>();
                // The stored server's address is used for the log text, not the address on the
                // tested object.
                var changeSet = new TypedLogChangeSet<TDS_EmailServer>(server.ID, currServer.Address, currServer.Address, server); // Send 'new' server to check changes against

                changeSet.LoggedChange(currServer, "Tested", passed);
                changeSet.LoggedChange(currServer, "ErrorMessage", (object)message);

                currServer.EditedBy = requestorId;
                currServer.EditedOn = DatesAndTimes.Now;
                logs.Add(changeSet);

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.EmailServer, logs, requestorId, db);
                await db.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Same as the server version but for one send-from address row; the access check is still
        /// made on the owning server.
        /// </summary>
        static async Task UpdateTestStatus(TDS_EmailServer server, TDS_SendFromAddress address, bool passed, string message, int requestorId)
        {
            await DataAccessSecurity.CheckEmailServerAccess(server.ID, requestorId);

            using (var db = new TDSContext())
            {
                if (address.ID == 0)
                {
                    throw new Exception("A new send from address cannot be updated, it must be inserted");
                }

                SendFromAddress currAddress = null;
                var query = db.SendFromAddresses.Where(p => p.Id.Equals(address.ID));
                if (address.ID > 0 && query.Any())
                {
                    currAddress = query.Single();
                }

                var logs = new TypedLogChangeSetCollection<TDS_SendFromAddress>();
                var changeSet = new TypedLogChangeSet<TDS_SendFromAddress>(address.ID, currAddress.Address, currAddress.Address, address); // Send 'new' address to check against
                changeSet.LoggedChange(currAddress, "Tested", passed);
                changeSet.LoggedChange(currAddress, "ErrorMessage", (object)message);

                currAddress.EditedBy = requestorId;
                currAddress.EditedOn = DatesAndTimes.Now;
                logs.Add(changeSet);

                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.SendFromAddress, logs, requestorId, db);
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Opens a raw TCP connection to the server's address and port, returning the client, which
        /// the caller then owns, or null with a message in errorMessage.
        /// </summary>
        static TcpClient OpenTestClient(TDS_EmailServer serverToTest, out string errorMessage)
        {
            errorMessage = "";
            TcpClient tcpClient = new TcpClient();
            try
            {
                bool TimedIn = false;
                try
                {
                    // Waits up to 10000 ms; Wait returns false on timeout instead of throwing.
                    TimedIn = tcpClient.ConnectAsync(serverToTest.Address, serverToTest.Port).Wait(10000);
                }
                catch (AggregateException ae)
                {
                    // Wait wraps connection errors in AggregateException; rethrowing the inner one
                    // lets the SocketException handler below catch it.
                    throw ae.InnerException;
                }

                // On timeout the partly connected client is not returned.
                if (!TimedIn)
                {
                    errorMessage = "Timeout trying to connect, try a different port number";
                    return null;
                }
            }
            catch (SocketException se)
            {
                errorMessage = "Address not found";
                return null;
            }
            return tcpClient;
        }

        /// <summary>
        /// Reads the first reply line, then keeps appending lines while Peek shows more buffered
        /// data, joined with spaces. Example: "250-a" then "250 b" gives "250-a 250 b".
        /// </summary>
        static string GetResponse(StreamReader reader)
        {
            string response = reader.ReadLine();


            while (reader.Peek() > -1)
                response += string.Format(" {0}", reader.ReadLine());


            return response;
        }

        /// <summary>
        /// MailAddress throws on a malformed or missing address; any failure here is rethrown as
        /// one generic Exception, so callers cannot tell the causes apart.
        /// </summary>
        static void ValidateAddress(TDS_SendFromAddress address)
        {
            try
            {
                MailAddress m = new MailAddress(address.Address);
            }
            catch
            {
                throw new Exception("Incorrent email address format");
            }
        }
        #endregion
    }
}
