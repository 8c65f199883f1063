/*
 * Fetches digest strings from the UIDigests service, with one static async method per kind of
 * digest. Each method opens its own ServicesClient in a using block, awaits a single service
 * operation and returns that string. The client is disposed only after the awaited call completes,
 * because the return sits inside the using block.
 */
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
	public class UIDigests
	{
		/// <summary>
		/// This is the only digest that takes an argument, and folderId is passed to the service
		/// unchanged.
		/// </summary>
		public static async Task<string> FolderDigest(int folderId)
		{
			using (ServicesClient<UIDigestsClient> client = new ServicesClient<UIDigestsClient>()) {
				return await client.GetClient().UIDigests_FolderDigestAsync(folderId);
			}
		}

		public static async Task<string> TimetableDigest()
		{
			using (ServicesClient<UIDigestsClient> client = new ServicesClient<UIDigestsClient>()) {
				return await client.GetClient().UIDigests_TimetableDigestAsync();
			}
		}

		public static async Task<string> PublishedTimetableDigest()
		{
			using (ServicesClient<UIDigestsClient> client = new ServicesClient<UIDigestsClient>()) {
				return await client.GetClient().UIDigests_PublishedTimetableDigestAsync();
			}
		}

		public static async Task<string> OrganiserDigest()
		{
			using (ServicesClient<UIDigestsClient> client = new ServicesClient<UIDigestsClient>()) {
				return await client.GetClient().UIDigests_OrganiserDigestAsync();
			}
		}

		public static async Task<string> UsersDigest()
		{
			using (ServicesClient<UIDigestsClient> client = new ServicesClient<UIDigestsClient>()) {
				return await client.GetClient().UIDigests_UsersDigestAsync();
			}
		}

		/// <summary>
		/// This method and CMFileDigest call the PMFiles and CMFiles operations, whose names lack
		/// the Digest suffix the other operations use.
		/// </summary>
		public static async Task<string> PMFileDigest()
		{
			using (ServicesClient<UIDigestsClient> client = new ServicesClient<UIDigestsClient>()) {
				return await client.GetClient().UIDigests_PMFilesAsync();
			}
		}

		public static async Task<string> CMFileDigest()
		{
			using (ServicesClient<UIDigestsClient> client = new ServicesClient<UIDigestsClient>()) {
				return await client.GetClient().UIDigests_CMFilesAsync();
			}
		}
	}
}
