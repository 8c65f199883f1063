/*
 * Static wrappers that forward phone-number operations to PhoneNumbersClient and return its
 * results unchanged. Every method creates its own ServicesClient in a using declaration, so it
 * lives for one awaited call and is disposed when the method returns, with no state shared between
 * calls. Listing and adding take a person id, while fetching, recycling, restoring and deleting
 * take a number id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client;

public class PhoneNumbers
{
    public static async Task<IEnumerable<NORLAVEX_Number>> List(int personId)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        return await client.GetClient().PhoneNumbers_ListAsync(personId);
    }

    public static async Task<IEnumerable<NORLAVEX_Number>> ListRecycled(int personId)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        return await client.GetClient().PhoneNumbers_ListRecycledAsync(personId);
    }

    /// <summary>
    /// The result type is nullable, so callers must check for null before using it.
    /// </summary>
    public static async Task<NORLAVEX_Number?> Get(int numberId)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        return await client.GetClient().PhoneNumbers_GetAsync(numberId);
    }

    /// <summary>
    /// Takes no person id and returns a non-nullable result, unlike AddNew below, which takes a
    /// person id and may return null.
    /// </summary>
    public static async Task<NORLAVEX_Number> New()
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        return await client.GetClient().PhoneNumbers_NewAsync();
    }

    public static async Task<NORLAVEX_Number?> AddNew(int personId)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        return await client.GetClient().PhoneNumbers_AddNewAsync(personId);
    }

    /// <summary>
    /// The whole input sequence goes to the service in one call, and the service's returned
    /// sequence is passed back as is.
    /// </summary>
    public static async Task<IEnumerable<NORLAVEX_Number>> Add(int personId, IEnumerable<NORLAVEX_Number> numbers)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        return await client.GetClient().PhoneNumbers_AddAsync(personId, numbers);
    }

    public static async Task<IEnumerable<NORLAVEX_Number>> Update(IEnumerable<NORLAVEX_Number> numbers)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        return await client.GetClient().PhoneNumbers_UpdateAsync(numbers);
    }

    public static async Task Recycle(int numberId)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        await client.GetClient().PhoneNumbers_RecycleAsync(numberId);
    }

    public static async Task Restore(int numberId)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        await client.GetClient().PhoneNumbers_RestoreAsync(numberId);
    }

    public static async Task Delete(int numberId)
    {
        using var client = new ServicesClient<PhoneNumbersClient>();
        await client.GetClient().PhoneNumbers_DeleteAsync(numberId);
    }
}
