/*
 * Each method checks that the requestor may reach a set of ids and refuses only by throwing
 * UnauthorizedAccessException, whose message lists every requested id. All of them return at once
 * for an empty set. All but one skip the check for a requestor with admin rights; the vendor check
 * instead needs super-admin rights. The checks find the requestor's schools through SchoolPeople
 * rows tied to the requestor's user by PersonID. The vendor check needs a match for every id,
 * while the other four pass when at least one requested item matches one of those links.
 */
using Microsoft.EntityFrameworkCore;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Authentication.Model;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        public async static Task ThrowErrorIfNoSAMLIdentityProviderAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                int[] schoolIDs = new int[0];
                // Provider schools are read from the authentication context into an array, which
                // the primary-database query then uses as a plain list of values.
                using (var context = await AuthContext.GetContext())
                {
                    // Ids matching no provider leave this array empty, so the later query finds no
                    // row and the request is refused.
                    schoolIDs =
                        await
                            context.SAMLIdentityProviders
                                .Where(a => ids.Contains(a.ProviderID))
                                .Select(a => a.SchoolID)
                                .ToArrayAsync();
                }
                using (var pcontext = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Passes when the requestor is linked to any one of the providers' schools;
                    // for example, providers in schools 3 and 8 with a requestor linked only to 8
                    // are allowed.
                    if (
                        !await
                            pcontext.SchoolPeople.Join(pcontext.Users, q => q.PersonID, v => v.PersonID,
                                    (q, v) => new {q, v})
                                .Where(
                                    h => schoolIDs.Contains(h.q.SchoolID) &&
                                          h.v.UserID.Equals(requestorId))
                                .Select(h => h.v)
                                .AnyAsync())
                    {
                        throw new System.UnauthorizedAccessException("You do not have access to the SAML Identity Provider " + ArrayToString(ids));
                    }
                }
            }
        }

      
        public async static Task ThrowErrorIfNoGenerationEventAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
             
                using (var pcontext = new TDSContext(TDSContext.ConnectionType.Primary))
                {


                    // Passes when some school of the requestor's person has a Contents row whose
                    // ContentID is among ids; the user filter sits inside Users.Any, so only that
                    // person's SchoolPeople rows count.
                    if (
                        !await
                            pcontext.SchoolPeople.Where(a => a.Person.Users.Any(b =>  b.UserID == requestorId &&   a.School.Contents.Any(c => ids.Contains(c.ContentID)))).AnyAsync())

                    {
                        throw new System.UnauthorizedAccessException("You do not have access to the Generation Event " + ArrayToString(ids));
                    }
                }
            }
        }

        public async static Task ThrowErrorIfNoVendorAccess(IEnumerable<long> ids, int requestorId)
        {
            // Only super-admin rights bypass this check; plain admin rights do not.
            if (ids.Any() && !await AuthenticationData.CheckHasSuperAdmin(requestorId))
            {
                using (var pcontext = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // The distinct LEAID values of the requestor's schools are loaded into memory,
                    // cast to long to match the id type.
                    var vendorIDs = await pcontext.SchoolPeople.Where(a => a.Person.Users.Any(b => b.UserID == requestorId)).Select(a => (long)a.School.LEAID).Distinct().ToArrayAsync();
                    // Each requested id must be one of those LEAIDs; for example, schools in LEAs
                    // 5 and 7 with ids {5, 9} leave 9 unmatched, so it throws.
                    if (ids.Any(id => !vendorIDs.Contains(id)))
                    {
                        throw new System.UnauthorizedAccessException("You do not have access to the Vendor(LEA) " + ArrayToString(ids));
                    }
                }
            }
        }

        public async static Task ThrowErrorIfNoEducationOrganizationAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var pcontext = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Ids are compared with SchoolID here, and a link to any one requested school
                    // is enough.
                    if (
                        !await
                            pcontext.SchoolPeople.Where(a => a.Person.Users.Any(b =>  b.UserID == requestorId && ids.Contains(a.SchoolID))).AnyAsync())
                    {
                        // The message names the entity by the OrganizationDetails type name rather
                        // than a fixed word.
                        throw new System.UnauthorizedAccessException("You do not have access to the " + typeof(OrganizationDetails).Name + " " + DataAccessSecurity.ArrayToString(ids));
                    }
                }
            }
        }

        public async static Task ThrowErrorIfNoGradeAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any() && !await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var pcontext = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Ids are compared with the grade level on the requestor's SchoolPeople rows,
                    // and one matching row allows the whole set.
                    if (
                        !await
                            pcontext.SchoolPeople.Join(pcontext.Users, q => q.PersonID, v => v.PersonID,
                                    (q, v) => new { q, v })
                                .Where(
                                    h => ids.Contains(h.q.GradeLevel.GradeLevelID) &&
                                          h.v.UserID.Equals(requestorId))
                                .Select(h => h.v)
                                .AnyAsync())
                    {
                        throw new System.UnauthorizedAccessException("You do not have access to the Grade Level " + ArrayToString(ids));
                    }
                }
            }
        }
    }
}
