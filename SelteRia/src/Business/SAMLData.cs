/*
 * Reads and writes SAML identity provider records in the authentication database, with each
 * provider tied to one school. Each method that opens an AuthContext first awaits a
 * DataAccessSecurity check for the requestor, by school id or by provider id. The check's result
 * is not used, so it can only stop a call by throwing, and it runs before any query. The
 * single-item add and update methods wrap their item in a one-element collection and return the
 * first result of the batch version. RefreshProviderUsingMetadata reads federation metadata named
 * by a school setting and sends changed endpoints back through the update path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.Model;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business
{
    /// <summary>
    /// Holds no state: every member is static, and each call opens and disposes its own context, so
    /// no tracked entity carries over from one call to the next.
    /// </summary>
    public class SAMLData
    {
        //CRUD SAML Identity Providers
        public static async Task<int> CountSAMLIdentityProvider(int schoolId, int requestorId)
        {
            // The count runs in the database through CountAsync; a school with no providers gives
            // 0.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (var db = await AuthContext.GetContext())
            {
                return await db.SAMLIdentityProviders.Where(a => a.SchoolID == schoolId).CountAsync();
            }
        }

        public static async Task<IEnumerable<TDS_SAMLIdentityProvider>> ListSAMLIdentityProvider(int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (var db = await AuthContext.GetContext())
            {
                // Each row is projected into a TDS_SAMLIdentityProvider, and the array is built
                // before the using block disposes the context; an unknown school yields an empty
                // array rather than null.
                return await db.SAMLIdentityProviders.Where(a => a.SchoolID == schoolId).Select(a => new TDS_SAMLIdentityProvider(a)).ToArrayAsync();
            }
        }

        public static async Task<IEnumerable<TDS_SAMLIdentityProvider>> PagedSAMLIdentityProvider(int schoolId, int page, int pageSize, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            using (var db = await AuthContext.GetContext())
            {
                // page is zero-based: page 2 with pageSize 10 skips 20 rows and returns at most
                // 10, and a page past the end returns an empty array.
                return await db.SAMLIdentityProviders.Where(a => a.SchoolID == schoolId).Select(a => new TDS_SAMLIdentityProvider(a)).Skip(page * pageSize).Take(pageSize).ToArrayAsync();
            }
        }

        public static async Task<TDS_SAMLIdentityProvider> GetSAMLIdentityProvider(int samlIdentityProviderId, int requestorId)
        {
            // Access is checked on the provider id itself. If the check lets an id through that
            // has no row, FirstOrDefaultAsync returns null instead of throwing.
            await DataAccessSecurity.CheckSAMLIdentityProviderAccess(samlIdentityProviderId, requestorId);
            using (var db = await AuthContext.GetContext())
            {
                return await db.SAMLIdentityProviders.Where(a => a.ProviderID == samlIdentityProviderId).Select(a => new TDS_SAMLIdentityProvider(a)).FirstOrDefaultAsync();
            }
        }

        public static TDS_SAMLIdentityProvider GetNewSAMLIdentityProvider(int requestorId)
        {
            // Builds a blank provider in memory only, with empty login, logout and fingerprint
            // strings and MatchOn 0; nothing is checked or stored.
            return new TDS_SAMLIdentityProvider(new SelteRia.DBData.Primary.Model.SAMLIdentityProvider() { Login = "", Logout = "", Fingerprint = "", MatchOn = 0 });
        }

        public static async Task<TDS_SAMLIdentityProvider> AddSAMLIdentityProvider(TDS_SAMLIdentityProvider samlIdentityProvider, int schoolId, int requestorId)
        {
            // Returns null only when the batch call returns no items.
            return (await AddSAMLIdentityProviders([samlIdentityProvider], schoolId, requestorId)).FirstOrDefault();
        }


        /// <summary>
        /// Stores each input under the given schoolId, whatever SchoolID the input carries. It
        /// overwrites the school's first existing provider row when there is one and inserts only
        /// when there is none. All changes go out in one SaveChangesAsync after the loop, so a
        /// throw part way through saves nothing.
        /// </summary>
        public static async Task<IEnumerable<TDS_SAMLIdentityProvider>> AddSAMLIdentityProviders(IEnumerable<TDS_SAMLIdentityProvider> samlIdentityProviders, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var stored = new List<DBData.Authentication.Model.SAMLIdentityProvider>();
            using (var db = await AuthContext.GetContext())
            {
                foreach (var provider in samlIdentityProviders)
                {
                    // A positive ID marks the input as already stored and fails the whole batch;
                    // an ID of 0 or less passes.
                    if (provider.ID > 0)
                        throw new Exception("An existing SAML identity provider cannot be inserted, it must be updated");

                    // The lookup is by school only, not by the input's ID, so any school that
                    // already has a provider gets that row overwritten.
                    var currProvder = await db.SAMLIdentityProviders.Where(a => a.SchoolID == schoolId).FirstOrDefaultAsync();
                    if (currProvder != null)
                    {
                        currProvder.Login = provider.Login;
                        currProvder.Logout = provider.Logout;
                        currProvder.Fingerprint = provider.Fingerprint;
                        currProvder.MatchOn = provider.MatchOn;
                    }
                    else
                    {
                        // The school id is written back onto the caller's own input object as well
                        // as onto the new entity.
                        provider.SchoolID = schoolId;
                        // Assigning inside the Add call keeps currProvder pointing at the new
                        // entity, so the line below collects it for the result.
                        db.SAMLIdentityProviders.Add(currProvder = new DBData.Authentication.Model.SAMLIdentityProvider() { SchoolID = schoolId, Login = provider.Login, Logout = provider.Logout, Fingerprint = provider.Fingerprint, MatchOn = provider.MatchOn });
                    }
                    stored.Add(currProvder);
                }
                await db.SaveChangesAsync();
            }

            // The stored rows, read after the save gave them their ids.
            return stored.Select(a => new TDS_SAMLIdentityProvider(a)).ToArray();
        }

        public static async Task<TDS_SAMLIdentityProvider> UpdateSAMLIdentityProvider(TDS_SAMLIdentityProvider samlIdentityProvider, int requestorId)
        {
            return (await UpdateSAMLIdentityProviders([samlIdentityProvider], requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// An empty input returns an empty list with no access check and no database call.
        /// Otherwise all ids are checked in one call before the context is opened.
        /// </summary>
        public static async Task<IEnumerable<TDS_SAMLIdentityProvider>> UpdateSAMLIdentityProviders(IEnumerable<TDS_SAMLIdentityProvider> samlIdentityProviders, int requestorId)
        {
            List<TDS_SAMLIdentityProvider> result = new List<TDS_SAMLIdentityProvider>();

            if (samlIdentityProviders.Any())
            {
                await DataAccessSecurity.CheckSAMLIdentityProviderAccess(samlIdentityProviders.Select(p => p.ID).ToArray(), requestorId);
                using (var db = await AuthContext.GetContext())
                {
                    foreach (var provider in samlIdentityProviders)
                    {
                        // Each row is loaded by ID and its four endpoint fields are overwritten;
                        // SchoolID is left as stored.
                        var currProvder = await db.SAMLIdentityProviders.FirstOrDefaultAsync(a => a.ProviderID == provider.ID);
                        if (currProvder != null)
                        {
                            currProvder.Login = provider.Login;
                            currProvder.Logout = provider.Logout;
                            currProvder.Fingerprint = provider.Fingerprint;
                            currProvder.MatchOn = provider.MatchOn;
                            // The result wraps the tracked entity before the save, which is enough
                            // here because the row already has its id.
                            result.Add(new TDS_SAMLIdentityProvider(currProvder));
                        }
                        else
                            throw new Exception("Error: SAML identity provider not found.");
                    }
                    // Reached only when every id was found. A missing id throws first, and the
                    // context is disposed without saving, so no edit made to the earlier rows is
                    // kept.
                    await db.SaveChangesAsync();
                }
            }

            return result;
        }

        public static async Task DeleteSAMLIdentityProviders(IEnumerable<int> samlIdentityProviderIds, int requestorId)
        {
            // The whole id set is checked at once. Ids with no row are simply not matched, and an
            // empty set removes nothing but still calls SaveChangesAsync.
            await DataAccessSecurity.CheckSAMLIdentityProviderAccess(samlIdentityProviderIds, requestorId);
            using (var db = await AuthContext.GetContext())
            {
                // Rows are loaded first because RemoveRange works on entities, not keys; the
                // Contains filter is sent to the database as part of the query.
                db.SAMLIdentityProviders.RemoveRange(await db.SAMLIdentityProviders.Where(a => samlIdentityProviderIds.Contains((int)a.ProviderID)).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Uses the school's SSO-Config setting as the metadata source for a refresh. The refresh
        /// copies new endpoints and the certificate thumbprint onto provider and saves it only when
        /// that thumbprint differs from the stored Fingerprint. The same provider object is
        /// returned either way; the bool is true only when it was changed and saved. No school
        /// access check is made here, and the save runs through the update path with requestor id
        /// 1.
        /// </summary>
        public static async Task<Tuple<bool, TDS_SAMLIdentityProvider>> RefreshProviderUsingMetadata(int schoolId, TDS_SAMLIdentityProvider provider)
        {
            //refresh the provider details from the school's setting
            var metaDataPath = await SettingsData.GetSetting(schoolId, "SSO-Config", 1);
            // A null or empty setting skips the refresh and returns (false, provider).
            if (metaDataPath != null && metaDataPath.Length > 0)
            {
                var federationSettings = ZenvaFen.Security.SAML.Federation.ReadFederationSettings(metaDataPath);
                // Equal thumbprints mean nothing is changed or written.
                if (provider.Fingerprint != federationSettings.Certificate.Thumbprint)
                {
                    //update the provider
                    foreach (var service in federationSettings.Metadata.IdPSsoDescriptor.SingleSignOnServices)
                        if (service.Binding.ToString() == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
                            provider.Login = service.Location.ToString();
                    foreach (var service in federationSettings.Metadata.IdPSsoDescriptor.SingleLogoutServices)
                        if (service.Binding.ToString() == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
                            provider.Logout = service.Location.ToString();
                    // In both loops above, when several services carry the wanted binding, the
                    // last one wins; when none does, the old Login or Logout value stays. Example:
                    // one HTTP-POST sign-on service and no HTTP-Redirect logout service changes
                    // Login and keeps Logout.
                    provider.Fingerprint = federationSettings.Certificate.Thumbprint;

                    //update the provider
                    await UpdateSAMLIdentityProvider(provider, 1);

                    // The update path throws if provider has no matching stored row, so a refresh
                    // only succeeds for a provider that was added before.
                    return new Tuple<bool, TDS_SAMLIdentityProvider>(true, provider);
                }
            }
            
            return new Tuple<bool, TDS_SAMLIdentityProvider>(false, provider);
        }
    }
}
