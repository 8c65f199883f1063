/*
 * Wraps the address operations the service offers for people and for schools: listing live and
 * recycled entries, fetching one, creating blanks, adding, updating, recycling, restoring and
 * deleting. Each method builds its own service client, awaits a single call inside a using block
 * and returns what the service sent back, so no state is kept between calls. Recycle, Restore and
 * Delete each take one address id and return nothing. SchoolListAll is the only method that
 * reshapes its result; the others pass the reply through unchanged.
 */
using BrataZo.Services;

namespace BrataZo.Client
{ 
    public class Addresses
    {
        public static async Task<IEnumerable<TDS_Address>> List(int personId)
        {
            // The local is assigned only inside the using block; if the call throws, the exception
            // propagates and nothing is returned.
            IEnumerable<TDS_Address> addresses;

            using (var client = new ServicesClient<AddressesClient>())
            {
                addresses = await client.GetClient().Addresses_ListAsync(personId);
            }

            return addresses;
        }

        public static async Task<IEnumerable<TDS_Address>> ListRecycled(int personId)
        {
            IEnumerable<TDS_Address> addresses;

            using (var client = new ServicesClient<AddressesClient>())
            {
                addresses = await client.GetClient().Addresses_ListRecycledAsync(personId);
            }

            return addresses;
        }

        public static async Task<TDS_Address> Get(int addressId)
        {
            TDS_Address address;

            using (var client = new ServicesClient<AddressesClient>())
            {
                address = await client.GetClient().Addresses_GetAsync(addressId);
            }

            return address;
        }

        /// <summary>
        /// New takes no owner, unlike AddPersonNew and AddSchoolNew, which pass a person or school
        /// id along with the request.
        /// </summary>
        public static async Task<TDS_Address> New()
        {
            TDS_Address address;

            using (var client = new ServicesClient<AddressesClient>())
            {
                address = await client.GetClient().Addresses_NewAsync();
            }

            return address;
        }

        /// <summary>
        /// The result is the collection the service returns, not the input sequence that was passed
        /// in.
        /// </summary>
        public static async Task<IEnumerable<TDS_Address>> AddPerson(int personId, IEnumerable<TDS_Address> addresses)
        {
            IEnumerable<TDS_Address> newaddresses;

            using (var client = new ServicesClient<AddressesClient>())
            {
                newaddresses = await client.GetClient().Addresses_AddAsync(personId, addresses);
            }

            return newaddresses;
        }

        public static async Task<TDS_Address> AddPersonNew(int personId)
        {
            TDS_Address newaddress;

            using (var client = new ServicesClient<AddressesClient>())
            {
                newaddress = await client.GetClient().Addresses_AddNewAsync(personId);
            }

            return newaddress;
        }

        /// <summary>
        /// As with AddPerson, the caller gets back the service's returned collection; the input
        /// sequence is only sent.
        /// </summary>
        public static async Task<IEnumerable<TDS_Address>> Update(IEnumerable<TDS_Address> addresses)
        {
            IEnumerable<TDS_Address> newaddresses;

            using (var client = new ServicesClient<AddressesClient>())
            {
                newaddresses = await client.GetClient().Addresses_UpdateAsync(addresses);
            }

            return newaddresses;
        }

        public static async Task Recycle(int addressId)
        {
            using (var client = new ServicesClient<AddressesClient>())
            {
                await client.GetClient().Addresses_RecycleAsync(addressId);
            }
        }

        public static async Task Restore(int addressId)
        {
            using (var client = new ServicesClient<AddressesClient>())
            {
                await client.GetClient().Addresses_RestoreAsync(addressId);
            }
        }

        public static async Task Delete(int addressId)
        {
            using (var client = new ServicesClient<AddressesClient>())
            {
                await client.GetClient().Addresses_DeleteAsync(addressId);
            }
        }

        public static async Task<IEnumerable<TDS_Address>> SchoolList(int schoolId)
        {
            IEnumerable<TDS_Address> addresses;

            using (var client = new ServicesClient<AddressesClient>())
            {
                addresses = await client.GetClient().Addresses_SchoolListAsync(schoolId);
            }

            return addresses;
        }

        /// <summary>
        /// The service reply is keyed by strings; this method turns each key into an int, so
        /// callers can look up addresses by a numeric key.
        /// </summary>
        public static async Task<IDictionary<int,TDS_Address>> SchoolListAll()
        {
            IDictionary<int, TDS_Address> addresses;

            using (var client = new ServicesClient<AddressesClient>())
            {
                // int.Parse throws FormatException on a non-numeric key and OverflowException
                // outside the int range. ToDictionary throws ArgumentException if two keys parse
                // to the same number; for example, "7" and "07" both give 7. Any such exception
                // escapes after the using block has disposed the client.
                addresses = (await client.GetClient().Addresses_SchoolListAllAsync()).ToDictionary(a => int.Parse(a.Key), b => b.Value);
            }

            return addresses;
        }

        public static async Task<IEnumerable<TDS_Address>> ListSchoolRecycled(int schoolId)
        {
            IEnumerable<TDS_Address> addresses;

            using (var client = new ServicesClient<AddressesClient>())
            {
                addresses = await client.GetClient().Addresses_ListSchoolRecycledAsync(schoolId);
            }

            return addresses;
        }

        public static async Task<TDS_Address> AddSchoolNew(int schoolId)
        {
            TDS_Address newaddress;

            using (var client = new ServicesClient<AddressesClient>())
            {
                newaddress = await client.GetClient().Addresses_AddSchoolNewAsync(schoolId);
            }

            return newaddress;
        }
        /// <summary>
        /// The school counterpart of AddPerson: the school id and the addresses go to the service
        /// together, and the returned collection is handed back.
        /// </summary>
        public static async Task<IEnumerable<TDS_Address>> AddSchool(int schoolId,IEnumerable<TDS_Address> addresses)
        {
            IEnumerable<TDS_Address> newaddresses;

            using (var client = new ServicesClient<AddressesClient>())
            {
                newaddresses = await client.GetClient().Addresses_AddSchoolAsync(schoolId, addresses);
            }

            return newaddresses;
        }
    }
}
