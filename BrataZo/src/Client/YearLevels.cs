using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
	/// <summary>
	/// Provides access to the Year Level WCF services on the DORTERIX server.
	/// </summary>
	public class YearLevels
	{
		/// <summary>
		/// Returns a count of year levels.
		/// </summary>
		/// <returns>The count of year levels.</returns>
		public static async Task<int> Count()
		{
			// Stays zero only if never assigned; a failed call throws rather than returning zero.
			int result = 0;
			using (ServicesClient<YearLevelsClient> client = new ServicesClient<YearLevelsClient>())
			{
				result = await client.GetClient().YearLevels_CountAsync();
			}
			return result;
		}

		/// <summary>
		/// Returns a list of year levels.
		/// </summary>
		/// <returns>The list of year levels.</returns>
		public static async Task<IEnumerable<YearLevel>> List()
		{
			IEnumerable<YearLevel> result;
			using (ServicesClient<YearLevelsClient> client = new ServicesClient<YearLevelsClient>())
			{
				result = await client.GetClient().YearLevels_ListAsync();
			}
			return result;
		}

		/// <summary>
		/// Returns a list of archived year levels.
		/// </summary>
		/// <returns>The list of year levels.</returns>
		public static async Task<IEnumerable<YearLevel>> Archives()
		{
			IEnumerable<YearLevel> result;
			using (ServicesClient<YearLevelsClient> client = new ServicesClient<YearLevelsClient>())
			{
				// Archived year levels are fetched separately; List is a distinct call and is not
				// shown to include them.
				result = await client.GetClient().YearLevels_ArchivesAsync();
			}
			return result;
		}

		/// <summary>
		/// Adds a list of year levels.
		/// </summary>
		/// <param name="items">The list of year levels to add.</param>
		/// <returns>The add results.</returns>
		public static async Task<IEnumerable<YearLevel>> Add(IEnumerable<YearLevel> items)
		{
			IEnumerable<YearLevel> result;
			using (ServicesClient<YearLevelsClient> client = new ServicesClient<YearLevelsClient>())
			{
				// Results are the service's view of the added items and should replace the
				// caller's copies.
				result = await client.GetClient().YearLevels_AddAsync(items);
			}
			return result;
		}

		/// <summary>
		/// Updates a list of year levels.
		/// </summary>
		/// <param name="items">The list of year levels to update.</param>
		/// <returns>The update results.</returns>
		public static async Task<IEnumerable<YearLevel>> Update(IEnumerable<YearLevel> items)
		{
			IEnumerable<YearLevel> result;
			using (ServicesClient<YearLevelsClient> client = new ServicesClient<YearLevelsClient>())
			{
				result = await client.GetClient().YearLevels_UpdateAsync(items);
			}
			return result;
		}

		/// <summary>
		/// Delete a list of year levels.
		/// </summary>
		/// <param name="ids">The list of year level ids to delete.</param>
		public static async Task Delete(IEnumerable<int> ids)
		{
			using (ServicesClient<YearLevelsClient> client = new ServicesClient<YearLevelsClient>())
			{
				// Delete and Archive both take ids and return nothing, so any failure surfaces
				// only as an exception from the await.
				await client.GetClient().YearLevels_DeleteAsync(ids);
			}
		}

		/// <summary>
		/// Archive a list of year levels.
		/// </summary>
		/// <param name="ids">The list of year level ids to archive.</param>
		public static async Task Archive(IEnumerable<int> ids)
		{
			using (ServicesClient<YearLevelsClient> client = new ServicesClient<YearLevelsClient>())
			{
				await client.GetClient().YearLevels_ArchiveAsync(ids);
			}
		}

		/// <summary>
		/// Imports year levels from a TDF.
		/// </summary>
		/// <param name="tdfId">The TDF unique identifier.</param>
		/// <returns>The import log.</returns>
		public static async Task<TDS_ImportLog> ImportFromTDF(int tdfId)
		{
			using (ServicesClient<YearLevelsClient> client = new ServicesClient<YearLevelsClient>())
			{
				// Unlike the users import, no import options are accepted here.
				return await client.GetClient().YearLevels_ImportFromTDFAsync(tdfId);
			}
		}
	}
}
