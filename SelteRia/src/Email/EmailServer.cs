/*
 * Resolves the mail server settings and sender addresses a school uses to send email. Each method
 * first reads the school's own rows through a TDSContext and, when none match, falls back to an
 * account-level row read with raw SQL from the "_NORLAVEXGlobalUniversal" context, mapping it into
 * a new entity. GetConfiguredEmailServer and GetConfiguredSendAddress resolve the two halves
 * separately, GetConfiguredSendAddressAndServer resolves both with one primary context, and
 * GetConfiguredSendAddresses returns every address of the school or the single fallback. The
 * methods are static and hold no shared state, so they can be called in any order.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.Model.Email;

namespace SelteRia.Email;

/// <summary>
/// Holds only static methods, and each call opens and disposes its own contexts.
/// </summary>
public  class EmailServer
{
    /// <summary>
    /// Resolution order is the school's own server row, then the server row of the school that owns
    /// sendFromAddressId, then the account-level server, and it throws when all three miss. For
    /// example, school 5 with no server row and address 12 belonging to school 3 yields school 3's
    /// server row.
    /// </summary>
    public static async Task<NORLAVEX_EmailServer> GetConfiguredEmailServer(int schoolId, int? sendFromAddressId)
    {
        NORLAVEX_EmailServer EmailServer;
        using var db = new TDSContext();
        // When a school has several server rows, FirstOrDefaultAsync takes the first match, with
        // no ordering applied.
        EmailServer = await db.NORLAVEX_EmailServer.Where(x => x.SchoolID == schoolId).FirstOrDefaultAsync();
        if(EmailServer == null && sendFromAddressId != null)
        {
            var sendFrom = await db.NORLAVEX_SendFromAddress.Where(x => x.ID == sendFromAddressId.Value).FirstOrDefaultAsync();
            // sendFrom is null when the address id matches no row, so this lookup is skipped and
            // the account-wide server is used.
            if (sendFrom != null)
                EmailServer = await db.NORLAVEX_EmailServer.Where(x => x.SchoolID == sendFrom.SchoolID).FirstOrDefaultAsync();
        }
        if (EmailServer == null)
        {
            using var db2 = new TDSContext("_NORLAVEXGlobalUniversal");
            // The account lookup expects a row for the school, because Rows[0] on an empty result
            // throws before the server search runs.
            var query = await db2.ExecuteSQLStatement($"SELECT pkAccountID FROM tblAccount WHERE SchoolID = {schoolId}");
            int accountID = Int32.Parse(query.Data.Tables[0].Rows[0][0].ToString());
            // An account may be linked to several shared servers; only the first returned id is
            // used, and an account with none ends in the exception below.
            var query2 = await db2.ExecuteSQLStatement($"SELECT pkGlobalUniversalEmailServerID FROM tblGlobalUniversalEmailServer WHERE fkAccountIDAllowedEmailServerSelection = {accountID}");
            if (query2.Data.Tables[0].Rows.Count != 0)
            {
                int globalUniversalEmailServerID = Int32.Parse(query2.Data.Tables[0].Rows[0][0].ToString());
                var query3 = await db2.ExecuteSQLStatement($"SELECT * FROM tblGlobalUniversalEmailServer WHERE pkGlobalUniversalEmailServerID = {globalUniversalEmailServerID}");

                // The entity is built but never added to a context, so nothing is saved. SchoolID
                // is set to the requested school even though the settings come from the shared
                // row. SMTPPort must parse as an int, and SMTPUseSSL is unboxed directly, so a
                // null column value throws InvalidCastException.
                EmailServer = new NORLAVEX_EmailServer
                {
                    SchoolID = schoolId,
                    SendEmailUsingWhichProvider = query3.Data.Tables[0].Rows[0]["SendEmailUsingWhichProvider"].ToString(),
                    SMTPPort = int.Parse(query3.Data.Tables[0].Rows[0]["SMTPPort"].ToString()),
                    SMTPPassword = query3.Data.Tables[0].Rows[0]["SMTPPassword"].ToString(),
                    SMTPEmailServer = query3.Data.Tables[0].Rows[0]["SMTPEmailServer"].ToString(),
                    SMTPUseSSL = (bool)query3.Data.Tables[0].Rows[0]["SMTPUseSSL"],
                    AzureEmailCommunicationServicesConnectionString = query3.Data.Tables[0].Rows[0]["AzureEmailCommunicationServicesConnectionString"].ToString(),
                };
            }
            else
            {
                throw new Exception("No Email Server found");
            }
        }

        return EmailServer;
    }


    /// <summary>
    /// Picks the address by id when one is given, otherwise the school's IsDefault address. A given
    /// id that matches nothing does not fall back to the school default; it goes straight to the
    /// account-level address.
    /// </summary>
    public static async Task<NORLAVEX_SendFromAddress> GetConfiguredSendAddress(int schoolId, int? sendFromAddressId)
    {
        NORLAVEX_SendFromAddress sendFrom;
        using var db = new TDSContext();

        if (sendFromAddressId != null)
            sendFrom = await db.NORLAVEX_SendFromAddress.Where(x => x.ID == sendFromAddressId.Value).FirstOrDefaultAsync();
        else
            sendFrom = await db.NORLAVEX_SendFromAddress.Where(x => x.SchoolID == schoolId && x.IsDefault).FirstOrDefaultAsync();

        if(sendFrom == null)
        {
            using var db2 = new TDSContext("_NORLAVEXGlobalUniversal");
            // The subquery matches every account of the school and only the first row is read, so
            // an empty result makes Rows[0] throw.
            var result = await db2.ExecuteSQLStatement($"Select [FromEmailAddress],[FromName],[ReplyToEmailAddress],[ReplyToName] from [tblGlobalUniversalEmailServer] where [fkAccountIDAllowedEmailServerSelection] in (Select [pkAccountID] from [tblAccount] where [SchoolID] = {schoolId})");

            // The fallback has no ID or SchoolID set, is not tracked by a context, and is marked
            // IsDefault = false.
            sendFrom = new NORLAVEX_SendFromAddress
            {
                AddressToSendFrom = result.Data.Tables[0].Rows[0]["FromEmailAddress"].ToString(),
                AddressToSendFromName = result.Data.Tables[0].Rows[0]["FromName"].ToString(),
                ReplyToAddress = result.Data.Tables[0].Rows[0]["ReplyToEmailAddress"].ToString(),
                ReplyToName = result.Data.Tables[0].Rows[0]["ReplyToName"].ToString(),
                IsDefault = false
            };
        }

        return sendFrom;

    }
    /// <summary>
    /// Same lookups as the two methods above but sharing one context. As in
    /// GetConfiguredEmailServer, a missing address row skips the sender-school lookup.
    /// </summary>
    public static async Task<Tuple<NORLAVEX_EmailServer, NORLAVEX_SendFromAddress>> GetConfiguredSendAddressAndServer(int schoolId, int? sendFromAddressId)
    {
        NORLAVEX_EmailServer EmailServer;
        NORLAVEX_SendFromAddress sendFrom;
        using var db = new TDSContext();
        EmailServer = await db.NORLAVEX_EmailServer.Where(x => x.SchoolID == schoolId).FirstOrDefaultAsync();

        if (sendFromAddressId != null)
            sendFrom = await db.NORLAVEX_SendFromAddress.Where(x => x.ID == sendFromAddressId.Value).FirstOrDefaultAsync();
        else
            sendFrom = await db.NORLAVEX_SendFromAddress.Where(x => x.SchoolID == schoolId && x.IsDefault).FirstOrDefaultAsync();

        // The sender-school lookup reuses the address already loaded above and runs only when an
        // explicit id was passed, so a default address found by school never redirects the server.
        if(EmailServer == null)
        {
            if(sendFromAddressId != null)
            {
                if (sendFrom != null)
                {
                    EmailServer = await db.NORLAVEX_EmailServer.Where(x => x.SchoolID == sendFrom.SchoolID).FirstOrDefaultAsync();
                }
            }
        }

        // The server fallback runs before the address fallback, so a missing server throws even
        // when the address would have resolved.
        if(EmailServer == null)
        {
            using var db2 = new TDSContext("_NORLAVEXGlobalUniversal");
            var query = await db2.ExecuteSQLStatement($"SELECT pkAccountID FROM tblAccount WHERE SchoolID = {schoolId}");
            int accountID = Int32.Parse(query.Data.Tables[0].Rows[0][0].ToString());
            var query2 = await db2.ExecuteSQLStatement($"SELECT pkGlobalUniversalEmailServerID FROM tblGlobalUniversalEmailServer WHERE fkAccountIDAllowedEmailServerSelection = {accountID}");
            if (query2.Data.Tables[0].Rows.Count != 0)
            {
                int globalUniversalEmailServerID = Int32.Parse(query2.Data.Tables[0].Rows[0][0].ToString());
                var query3 = await db2.ExecuteSQLStatement($"SELECT * FROM tblGlobalUniversalEmailServer WHERE pkGlobalUniversalEmailServerID = {globalUniversalEmailServerID}");

                EmailServer = new NORLAVEX_EmailServer
                {
                    SchoolID = schoolId,
                    SendEmailUsingWhichProvider = query3.Data.Tables[0].Rows[0]["SendEmailUsingWhichProvider"].ToString(),
                    SMTPPort = int.Parse(query3.Data.Tables[0].Rows[0]["SMTPPort"].ToString()),
                    SMTPPassword = query3.Data.Tables[0].Rows[0]["SMTPPassword"].ToString(),
                    SMTPEmailServer = query3.Data.Tables[0].Rows[0]["SMTPEmailServer"].ToString(),
                    SMTPUseSSL = (bool)query3.Data.Tables[0].Rows[0]["SMTPUseSSL"],
                    AzureEmailCommunicationServicesConnectionString = query3.Data.Tables[0].Rows[0]["AzureEmailCommunicationServicesConnectionString"].ToString(),
                };
            }
            else
            {
                throw new Exception("No Email Server found");
            }
        }

        if (sendFrom == null)
        {
            using var db2 = new TDSContext("_NORLAVEXGlobalUniversal");
            var result = await db2.ExecuteSQLStatement($"Select [FromEmailAddress],[FromName],[ReplyToEmailAddress],[ReplyToName] from [tblGlobalUniversalEmailServer] where [fkAccountIDAllowedEmailServerSelection] in (Select [pkAccountID] from [tblAccount] where [SchoolID] = {schoolId})");

            sendFrom = new NORLAVEX_SendFromAddress
            {
                AddressToSendFrom = result.Data.Tables[0].Rows[0]["FromEmailAddress"].ToString(),
                AddressToSendFromName = result.Data.Tables[0].Rows[0]["FromName"].ToString(),
                ReplyToAddress = result.Data.Tables[0].Rows[0]["ReplyToEmailAddress"].ToString(),
                ReplyToName = result.Data.Tables[0].Rows[0]["ReplyToName"].ToString(),
                IsDefault = false
            };
        }
        // Item1 is the server and Item2 the address, and neither is null on return.
        return new(EmailServer, sendFrom);

    }
    /// <summary>
    /// Returns the school's address rows in database order. When the school has none, it returns a
    /// one-element list holding the account-level address, built as in GetConfiguredSendAddress.
    /// </summary>
    public static async Task<IEnumerable<NORLAVEX_SendFromAddress>> GetConfiguredSendAddresses(int schoolId, int? sendFromAddressId)
    {
        using var db = new TDSContext();
        var addresses = await db.NORLAVEX_SendFromAddress.Where(x => x.SchoolID == schoolId).ToArrayAsync();
        if (!addresses.Any()) 
        {
            using var db2 = new TDSContext("_NORLAVEXGlobalUniversal");
            var result = await db2.ExecuteSQLStatement($"Select [FromEmailAddress],[FromName],[ReplyToEmailAddress],[ReplyToName] from [tblGlobalUniversalEmailServer] where [fkAccountIDAllowedEmailServerSelection] in (Select [pkAccountID] from [tblAccount] where [SchoolID] = {schoolId})");
            // addresses is empty here, so the list starts empty and ends with just the fallback
            // entry.
            var newAddresses = addresses.ToList();
            newAddresses.Add(new NORLAVEX_SendFromAddress
            {
                AddressToSendFrom = result.Data.Tables[0].Rows[0]["FromEmailAddress"].ToString(),
                AddressToSendFromName = result.Data.Tables[0].Rows[0]["FromName"].ToString(),
                ReplyToAddress = result.Data.Tables[0].Rows[0]["ReplyToEmailAddress"].ToString(),
                ReplyToName = result.Data.Tables[0].Rows[0]["ReplyToName"].ToString(),
                IsDefault = false
            });

            return newAddresses;
        }
        return addresses;

    }
}
