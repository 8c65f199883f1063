/*
 * Static wrappers that list organisation unit types and units, and add, update and delete units,
 * through an OrganisationUnitsClient. Each call opens and disposes its own ServicesClient.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
	public class OrganisationUnits
	{
		public static async Task<IEnumerable<string>> Types()
		{
			IEnumerable<string> output;
			using (var client = new ServicesClient<OrganisationUnitsClient>())
			{
				output = await client.GetClient().OrganisationUnits_TypesAsync();
			}
			return output;
		}

		public static async Task<IEnumerable<OrganisationUnit>> List()
		{
			IEnumerable<OrganisationUnit> output;
			using (var client = new ServicesClient<OrganisationUnitsClient>())
			{
				output = await client.GetClient().OrganisationUnits_ListAsync();
			}
			return output;
		}

		/// <summary>
		/// Add and Update send a whole batch in one call and return the collection the service
		/// sends back rather than the one passed in.
		/// </summary>
		public static async Task<IEnumerable<OrganisationUnit>> Add(IEnumerable<OrganisationUnit> organisationUnits)
		{
			IEnumerable<OrganisationUnit> output;
			using (var client = new ServicesClient<OrganisationUnitsClient>())
			{
				output = await client.GetClient().OrganisationUnits_AddAsync(organisationUnits);
			}
			return output;
		}

		public static async Task<IEnumerable<OrganisationUnit>> Update(IEnumerable<OrganisationUnit> organisationUnits)
		{
			IEnumerable<OrganisationUnit> output;
			using (var client = new ServicesClient<OrganisationUnitsClient>())
			{
				output = await client.GetClient().OrganisationUnits_UpdateAsync(organisationUnits);
			}
			return output;
		}

		/// <summary>
		/// Delete takes only the unit id and uses a using declaration, so the client lives until
		/// the method ends, after the awaited call.
		/// </summary>
		public static async Task Delete(int organisationUnitId)
		{
			using var client = new ServicesClient<OrganisationUnitsClient>();
			await client.GetClient().OrganisationUnits_DeleteAsync(organisationUnitId);
		}
	}
}
