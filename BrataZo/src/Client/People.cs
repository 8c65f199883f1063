/*
 * Asks the PeopleClient service to clear one person's profile picture, then disposes the client.
 */
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client;

public class People
{
    public static async Task ClearProfilePicture(int personId)
    {
        using var client = new ServicesClient<PeopleClient>();
        await client.GetClient().People_ClearProfilePictureAsync(personId);
    }
}
