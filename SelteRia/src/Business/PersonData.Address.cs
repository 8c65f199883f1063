/*
 * Recycles one of a person's addresses: after the access check, the address itself is recycled,
 * then the person's links to it are stamped.
 */
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Business
{
	public partial class PersonData
	{
		public async Task RecyclePersonAddress(int personId, int addressId, int requestorId)
		{
			await DataAccessSecurity.CheckPersonAccess(personId, requestorId);
			await ContactData.RecycleAddress(addressId, requestorId);

			using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
			{
				// Only links whose person row exists are matched, and every duplicate link for the
				// pair gets stamped.
				foreach (var pa in ctx.People.Join(ctx.PersonAddresses, p => p.ID, q => q.PersonID, (p, q) => new { p, q }).Where(pq => pq.p.ID == personId && pq.q.AddressID == addressId).Select(pq => pq.q))
				{
					pa.RecycledOn = DatesAndTimes.Now;
					pa.RecycledBy = requestorId;
				}
				await ctx.SaveChangesAsync();
			}
		}
	}
}
