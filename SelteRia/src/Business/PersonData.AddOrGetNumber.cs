/*
 * Links a number of a given type to a person, or returns that person's existing unrecycled number
 * of the same type instead of adding a second one. After the access check it confirms the person
 * exists, creates the number through ContactData.AddNumber and stores the person-number link. For
 * a mobile number it also copies the number onto the person's login record when that record has no
 * mobile number yet.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;

namespace SelteRia.Business
{
    public partial class PersonData
    {
        public static async Task<NORLAVEX_Number> AddOrGetNumber(int personId, NORLAVEX_Number number, bool bypassDPL, int requestorId)
        {
            // Access is checked before the database context is opened.
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            using var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            var matchingIds = db.People
                .Where(p => p.ID.Equals(personId))
                .Select(p => p.ID);
            
            if (matchingIds.Any())
            {
                // Only numbers whose RecycledOn is unset count, so a recycled number of the same
                // type does not stop a new one being added.
                var existingNumbers = db.Numbers.Join(db.PersonNumbers, p => p.ID, q => q.NumberID, (p, q) => new { p, q })
                    .Where(h => h.p.Type.Equals(number.Type) && h.q.PersonID.Equals(personId) && !h.p.RecycledOn.HasValue)
                    .Select(h => h.p);

                if (existingNumbers.Count() == 0)
                {
                    // The returned number replaces the argument, so the link below uses its ID.
                    var newNumber = await ContactData.AddNumber(number, requestorId);
                    number = newNumber;

                    db.PersonNumbers.Add(new PersonNumber
                    {
                        PersonID = personId,
                        NumberID = number.ID,
                    });
                    await db.SaveChangesAsync();

                    // Only mobile numbers are copied, and only when a user row has this PersonID.
                    if (number.Type == NORLAVEX_Number.NumberType.Mobile)
                    {
                        var primaryUser = await db.Users.FirstOrDefaultAsync(a => a.PersonID == personId);
                        if (primaryUser != null)
                        {
                            using AuthContext authContext = await AuthContext.GetContext(false);

                            SelteRia.DBData.Authentication.Model.User authUser = await authContext.Users.FirstAsync(a => a.UserID == primaryUser.UserID);
                            // A mobile number already on the login record is kept, not
                            // overwritten.
                            if (string.IsNullOrEmpty(authUser.MobileNumber))
                            {
                                authUser.MobileNumber = number.PhoneNumber;
                                await authContext.SaveChangesAsync();
                            }
                        }
                    }
                }
                else
                {
                    // With no ordering, if several numbers match, which one is returned is not
                    // fixed.
                    number = new NORLAVEX_Number(existingNumbers.Take(1).Single());
                }
            }
            else
            {
                // Reached when no person row has this ID, before anything is added.
                throw new Exception("Error: Person not found.");
            }

            return number;
        }

    }
}
