/*
 * Recycles or restores a person's phone number, or restores a person's address, in two steps:
 * ContactData changes the contact row, then the matching person-link rows are stamped with the
 * time and requester, or have both stamps cleared. Each three-argument method checks the
 * requester's access to the person before anything changes. The number overloads that take only a
 * number first look up its owning person, then delegate.
 */
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class PersonData
    {
        public static async Task RecyclePersonNumber(int personId, int numberId, int requestorId){
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            await ContactData.RecycleNumber(numberId, requestorId);

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Joining through People keeps only links whose person row exists; every link row
                // for this person and number is matched, so duplicate links are all stamped, and
                // when none match the save below writes nothing.
                var personNumbers = (from p in ctx.People
                                     join q in ctx.PersonNumbers on p.ID equals q.PersonID
                                     where p.ID.Equals(personId) && q.NumberID.Equals(numberId)
                                     select q);

                foreach (var x in personNumbers)
                {
                    // RecycledOn and RecycledBy are always set as a pair here and cleared as a
                    // pair by the restore methods.
                    x.RecycledOn = DatesAndTimes.Now;
                    x.RecycledBy = requestorId;
                }

                // One save commits the stamps on all matched links together.
                await ctx.SaveChangesAsync();
            }

        }

        public static async Task RestorePersonAddress(int personId, int addressId, int requestorId){
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            await ContactData.RestoreAddress(addressId, requestorId);

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var personAddresses = (from p in ctx.People
                                     join q in ctx.PersonAddresses on p.ID equals q.PersonID
                                     where p.ID.Equals(personId) && q.AddressID.Equals(addressId)
                                     select q);

                foreach (var x in personAddresses)
                {
                    // Clearing both stamps marks the link active again, undoing what the recycle
                    // step sets.
                    x.RecycledOn = null;
                    x.RecycledBy = null;
                }

                await ctx.SaveChangesAsync();
            }

        }

          public static async Task RestorePersonNumber(int personId, int numberId, int requestorId){
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            await ContactData.RestoreNumber(numberId, requestorId);

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var personNumbers = (from p in ctx.People
                                     join q in ctx.PersonNumbers on p.ID equals q.PersonID
                                     where p.ID.Equals(personId) && q.NumberID.Equals(numberId)
                                     select q);

                foreach (var x in personNumbers)
                {
                    // Mirrors RestorePersonAddress, but for number links.
                    x.RecycledOn = null;
                    x.RecycledBy = null;
                }

                await ctx.SaveChangesAsync();
            }

        }

        /// <summary>
        /// Recycles or restores a number given alone (as the service's PhoneNumbers/Recycle and
        /// Restore take it) on its row and the link to its person, which the person's lists read.
        /// </summary>
        public static async Task RecyclePersonNumber(int numberId, int requestorId) => await RecyclePersonNumber(await GetNumberPersonId(numberId), numberId, requestorId);
        public static async Task RestorePersonNumber(int numberId, int requestorId) => await RestorePersonNumber(await GetNumberPersonId(numberId), numberId, requestorId);

        private static async Task<int> GetNumberPersonId(int numberId)
        {
            using TDSContext db = new();
            // With no OrderBy, the first of several links for one number is not fixed; if no link
            // exists, FirstOrDefaultAsync yields 0, and that person id is then passed to the
            // access check.
            return await db.PersonNumbers.Where(p => p.NumberID == numberId).Select(p => p.PersonID).FirstOrDefaultAsync();
        }

    }
}
