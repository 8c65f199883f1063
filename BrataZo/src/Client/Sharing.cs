/*
 * Static async wrappers manage report shares through a remote sharing service, each opening a
 * SharingClient wrapper in a using block and awaiting one call. Share details travel as
 * ReportShare objects identified by Guid, while the raw bytes are fetched separately with GetData.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrataZo.Client
{
    public class Sharing
    {

    public static async Task<int> Count()
    {
        var result = 0;

        using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SharingClient>())
        {
            result = await client.GetClient().Sharing_CountAsync();
        }

        return result;
    }

    public static async Task<IEnumerable<ReportShare>> List()
    {
        IEnumerable<ReportShare> result;

        using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SharingClient>())
        {
            result = await client.GetClient().Sharing_ListAsync();
        }

        return result;
    }

    public static async Task<ReportShare> Get(Guid id)
    {
        // The new ReportShare is only a starting value that the awaited reply replaces; a failing
        // call throws instead of returning it.
        var result = new ReportShare();

        using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SharingClient>())
        {
            result = await client.GetClient().Sharing_GetAsync(id);
        }

        return result;
    }

    public static async Task<byte[]> GetData(Guid id)
    {
        // The service's bytes likewise overwrite this empty array, so it is never returned,
        // whether the call succeeds or fails.
        var result = new byte[] { };

        using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SharingClient>())
        {
            result = await client.GetClient().Sharing_GetDataAsync(id);
        }
        return result;
    }

    public static async Task<ReportShare> Add(ReportShare share, byte[] data)
    {
        var result = new ReportShare();

        using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SharingClient>())
        {
            // Combines the details and bytes into one ReportSharePackage so that both travel in a
            // single Sharing_AddAsync call, the same call the package overload uses.
            result = await client.GetClient().Sharing_AddAsync(new BrataZo.Services.ReportSharePackage() { Details = share, Data = data });
        }

        return result;
    }

    public static async Task<ReportShare> Add(BrataZo.Services.ReportSharePackage package)
    {
        var result = new ReportShare();

        using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SharingClient>())
        {
            // For callers that already hold a package, which is forwarded as is, with no check
            // that Details or Data are set.
            result = await client.GetClient().Sharing_AddAsync(package);
        }

        return result;
    }

    public static async Task<ReportShare> Update(ReportShare share)
    {
        var result = new ReportShare();

        using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SharingClient>())
        {
            result = await client.GetClient().Sharing_UpdateAsync(share);
        }

        return result;
    }

    public static async Task Delete(Guid id)
    {
        using (var client = new BrataZo.Services.ServicesClient<BrataZo.Services.SharingClient>())
        {
            await client.GetClient().Sharing_DeleteAsync(id);
        }
    }

    }
}
