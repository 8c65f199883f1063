/*
 * Asynchronous wrappers over the room service. Each method opens its own ServicesClient for
 * RoomsClient, awaits a single call, and disposes the client once that call completes. No state is
 * shared between methods. Batch operations pass their whole collection or id list in one request,
 * and results are the service's returned objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nito.AsyncEx;
using BrataZo.Services;

namespace BrataZo.Client
{
	public class Rooms
	{
		/// <summary>
		/// The service call takes userId first and code second, the reverse of this method's
		/// parameter order.
		/// </summary>
		public static async Task<bool> RoomCodeInUse(string code, int userId)
		{
			using (var client = new ServicesClient<RoomsClient>())
			{
				return await client.GetClient().Rooms_RoomCodeInUseAsync(userId, code);
			}
		} //end RoomCodeInUse

		public static async Task<int> Count()
		{
			int result = 0;
			using (var client = new ServicesClient<RoomsClient>())
			{
				result = await client.GetClient().Rooms_CountAsync();
			}
			return result;
		} //end Count

		public static async Task<IEnumerable<Room>> List()
		{
			IEnumerable<Room> result;
			using (var client = new ServicesClient<RoomsClient>())
			{
				result = await client.GetClient().Rooms_ListAsync();
			}
			return result;
		} //end List

		public static async Task<IEnumerable<Room>> Archives()
		{
			IEnumerable<Room> result;
			using (var client = new ServicesClient<RoomsClient>())
			{
				result = await client.GetClient().Rooms_ArchivesAsync();
			}
			return result;
		} //end Archives

		public static async Task<IEnumerable<Room>> Add(IEnumerable<Room> rooms)
		{
			IEnumerable<Room> result;
			using (var client = new ServicesClient<RoomsClient>())
			{
				result = await client.GetClient().Rooms_AddAsync(rooms);
			}
			return result;
		} //end Add

		public static async Task<IEnumerable<Room>> Update(IEnumerable<Room> rooms)
		{
			IEnumerable<Room> result;
			using (var client = new ServicesClient<RoomsClient>())
			{
				result = await client.GetClient().Rooms_UpdateAsync(rooms);
			}
			return result;
		} //end Update

		/// <summary>
		/// Delete and Archive send all of subjectIds in one call; an empty sequence is passed
		/// through unchanged.
		/// </summary>
		public static async Task Delete(IEnumerable<int> subjectIds)
		{
			using (var client = new ServicesClient<RoomsClient>())
			{
				await client.GetClient().Rooms_DeleteAsync(subjectIds);
			}
		} //end Delete

		public static async Task Archive(IEnumerable<int> subjectIds)
		{
			using (var client = new ServicesClient<RoomsClient>())
			{
				await client.GetClient().Rooms_ArchiveAsync(subjectIds);
			}
		} //end Archive

		/// <summary>
		/// Returning inside the using block still disposes the client, but only after the awaited
		/// import log has arrived.
		/// </summary>
		public static async Task<TDS_ImportLog> ImportFromTDF(int tdfId)
		{
			using (var client = new ServicesClient<RoomsClient>())
			{
				return await client.GetClient().Rooms_ImportFromTDFAsync(tdfId);
			}
		} //end ImportFromTDF
	} //end Class
} //end Namespace
