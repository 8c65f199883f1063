/*
 * Links an email address to a person after an access check. It confirms the person exists and does
 * nothing more if the same address string is already linked; otherwise it creates the address
 * through ContactData and adds a join row. A primary address clears the flag on the person's other
 * addresses. Once the primary database is saved, the person's user record in the authentication
 * database takes that address as its username and email, in a separate save.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq.Expressions;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Email;
using ZenvaFen;
using ZenvaFen.Extensions;
using ZenvaFen.Security;

namespace SelteRia.Business
{
    public partial class PersonData
    {
        public static async Task<TDS_EmailAddress> RegisterEmailAddress(int requestorId, int personId, TDS_EmailAddress address)
        {
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            using TDSContext norlavexDb = new(TDSContext.ConnectionType.Primary);
            
            //Error if not exists
            IQueryable<int> matchingPersonIds = norlavexDb.People.Where(p => p.ID.Equals(personId)).Select(p => p.ID);

            // When no person row has this ID, control goes to the else branch, which throws.
            if (matchingPersonIds.Any())
            {
                //Nothing to do if this address is already linked to the person
                bool emailAlreadyLinked = await (from p in norlavexDb.EmailAddresses
                                                 join q in norlavexDb.PersonEmailAddresses on p.ID equals q.EmailAddressID
                                                 where p.Address.Equals(address.Address) && q.PersonID.Equals(personId)
                                                 select p).AnyAsync();

                // When the address is already linked, the input object is returned unchanged, with
                // nothing saved and no primary handling.
                if (!emailAlreadyLinked)
                {
                    // For example, a person with no linked addresses, or only non-primary ones,
                    // gets this address as primary even if the caller passed Primary false.
                    if (!await norlavexDb.PersonEmailAddresses.AnyAsync(a => a.PersonID == personId && a.EmailAddress.Primary))
                        address.Primary = true;

                    // The returned object replaces the local one; its ID feeds the join row and
                    // its Primary flag drives both primary branches below.
                    address = await ContactData.AddEmailAddress(address, requestorId);

                    //Some services use the user email address as their login, the corresponding row in the authentication database 
                    //must be updated to match.
                    if (address.Primary)
                    {
                        //Verify no one else has this as their account email address
                        int onBehalfUserId = await norlavexDb.Users.Where(a => a.PersonID == personId).Select(a => a.UserID).FirstOrDefaultAsync();

                        // A person without a user row yields 0 here, so the username check is
                        // skipped; the throw happens after AddEmailAddress has already run.
                        if (onBehalfUserId > 0 && await UserData.UsernameInUse(address.Address, onBehalfUserId))
                        {
                            throw new Exception("This email address is already in use as the primary address by another account, you can still register it for this account however it cannot be the primary address.");
                        }

                        //Remove primary flag on anything else
                        foreach (PersonEmailAddress pe in await norlavexDb.PersonEmailAddresses.Where(p => p.PersonID == personId).ToArrayAsync())
                        {
                            // The new address is not linked yet, so this loop leaves its flag
                            // alone.
                            pe.EmailAddress.Primary = false;
                        }
                    }

                    //Associate new email address
                    norlavexDb.PersonEmailAddresses.Add(new PersonEmailAddress()
                    {
                        PersonID = personId,
                        EmailAddressID = address.ID
                    });

                    // Writes the cleared flags and the new link together, before the
                    // authentication database is touched.
                    await norlavexDb.SaveChangesAsync();

                    if (address.Primary)
                    {
                        var user = await norlavexDb.Users.Where(a => a.PersonID == personId).FirstOrDefaultAsync();

                        if (user != null)
                        {
                            //Also update the corresponding NORLAVEX auth user record's account login
                            using var authDb = await AuthContext.GetContext();

                            // FirstAsync throws when no authentication row matches, after the
                            // primary save has already committed.
                            var userAuth = await authDb.Users.Where(a => a.UserID == user.UserID).FirstAsync();

                            userAuth.Username = address.Address;
                            userAuth.EmailAddress = address.Address;

                            await authDb.SaveChangesAsync();
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Error: Person not found.");
            }

            return address;
        }
    }
}
