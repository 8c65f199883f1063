/*
 * Returns a person's primary email after an access check, taking the first active primary link and
 * setting its unsubscribed flag from the unsubscription lookup.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;
using SelteRia.Messaging;
using SelteRia.Model.Email;
using ZenvaFen;

namespace SelteRia.Business
{
	public partial class PersonData
	{
		public async Task<TDS_EmailAddress> GetPrimaryEmail(int personId, int requestorId)
		{
			await DataAccessSecurity.CheckPersonAccess(personId, requestorId);
			TDS_EmailAddress? pe = null;
			using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
			{
				// Take(1) yields at most one row, so pe is assigned zero or one times; recycled
				// links are excluded.
				foreach (var e in await ctx.PersonEmailAddresses.Join(ctx.EmailAddresses, a => a.EmailAddressID, b => b.ID, (a, b) => new { a, b })
					.Where(a => a.a.PersonID == personId && a.a.EmailAddress.Primary && !a.a.RecycledOn.HasValue).Select(a => a.b).Take(1).ToArrayAsync())
					pe = new(e, false);
			}
			if (pe != null)
			{
				// prepopulate the email address with the unsubscribed flag
				TDS_EmailAddress pe1 = pe;
				pe1.Unsubscribed = await MessageUnsubscribe.HasUnsubscription(pe.Address);
			}
			// With no primary email, an empty default object is returned rather than null.
			return pe ?? new();
		}
	}
}
