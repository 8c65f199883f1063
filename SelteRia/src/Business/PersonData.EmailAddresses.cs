/*
 * Links email addresses to a person and reads them back, checking the requestor's access to that
 * person before any database work. Adding either creates a new address with its person link or
 * reactivates a recycled one. Reading filters the person's links by recycled state, then marks
 * each address with its unsubscription status.
 */
namespace SelteRia.Business
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Microsoft.EntityFrameworkCore;
	using SelteRia.Business;
	using SelteRia.DBData.Primary;
	using SelteRia.DBData.Primary.Model;
	using SelteRia.Messaging;
	using SelteRia.Model.Email;
	using ZenvaFen;

	public partial class PersonData
	{
		public async Task AddEmail(int personId,string address,int requestorId)
		{
			await DataAccessSecurity.CheckPersonAccess(personId,requestorId);

			using (var context=new TDSContext(TDSContext.ConnectionType.Primary,false,false))
			{
				// Matches only addresses already linked to this person, so the same address text
				// linked to another person still leads to a new address row.
				var results=from q in context.PersonEmailAddresses
							join p in context.EmailAddresses on q.EmailAddressID equals p.ID
							where q.PersonID.Equals(personId) && p.Address.Equals(address)
							select p;

				// If this email address isn't in the DB, create it
				if (results.Count() == 0)
				{
					EmailAddress address_=new EmailAddress()
					{
						Address=address,
						CreatedOn=DatesAndTimes.Now,
						CreatedBy=requestorId,
						EditedOn=DatesAndTimes.Now,
						EditedBy=requestorId,
						Primary=context.PersonEmailAddresses.Where(q => q.PersonID.Equals(personId) && !q.RecycledOn.HasValue).Count() == 0, // If this is the first email address saved for this person, make it the primary one
					};

					context.EmailAddresses.Add(address_);
					// Saving here gives address_ its generated ID, which the link row below needs.
					await context.SaveChangesAsync();

					context.PersonEmailAddresses.Add(new PersonEmailAddress()
					{
						EmailAddressID=address_.ID,
						PersonID=personId
					});

					await context.SaveChangesAsync();
				}
				else // Email address is in the DB
				{
					// If this person has several matching rows, the first one is used.
					EmailAddress address_=results.Take(1).Single();

					// If this address was recycled, reactivate it
					if (address_.RecycledOn.HasValue)
					{
						address_.RecycledOn=null;
						address_.RecycledBy=null;

						foreach (PersonEmailAddress a in address_.PersonEmailAddresses.Where(q => q.PersonID == personId))
						{
							a.RecycledOn=null;
							a.RecycledBy=null;
						}
					}

					await context.SaveChangesAsync();
				}
			}
		}

		public async Task<IEnumerable<TDS_EmailAddress>> GetEmailAddresses(int personId,bool notRecycled,int requestorId)
		{
			// A zero ID returns an empty list before any access check.
			if (personId == default(int))
				return [];

			await DataAccessSecurity.CheckPersonAccess(personId,requestorId);

			List<TDS_EmailAddress> results=new List<TDS_EmailAddress>();

			using (TDSContext context=new TDSContext(TDSContext.ConnectionType.Primary,false,false))
			{
				// Links are kept when their recycled state differs from notRecycled: true returns
				// only active links, false only recycled ones.
				var result=await (from x in context.PersonEmailAddresses
									  join y in context.EmailAddresses on x.EmailAddressID equals y.ID
									  where x.PersonID == personId // The email addresses for this person
									  && x.RecycledOn.HasValue != notRecycled
									  select y).ToArrayAsync();

				foreach (var row in result)
					results.Add(new TDS_EmailAddress(row,false));
			}

			// Runs after the context is disposed, with one awaited lookup per address.
			foreach (var result in results)
				result.Unsubscribed=await MessageUnsubscribe.HasUnsubscription(result.Address);

			return results.ToArray();
		}
	}
}
