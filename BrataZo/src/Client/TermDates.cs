/*
 * Sends term-date list, add, update and delete requests to TermDatesClient. Each call creates its
 * own ServicesClient wrapper, awaits the remote operation and disposes the wrapper, so no state is
 * kept between calls.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// Static wrapper over the generated TermDatesClient; SelteRia.DBData.Primary.Model.TermDates is the record type,
    /// distinct from this class of the same name.
    /// </summary>
    public class TermDates
    {
        public static async Task<IEnumerable<SelteRia.DBData.Primary.Model.TermDates>> List()
        {
            IEnumerable<SelteRia.DBData.Primary.Model.TermDates> result;

            // The await sits inside the using, so the wrapper is disposed only after the list
            // arrives.
            using (ServicesClient<TermDatesClient> client = new())
                result = await client.GetClient().TermDates_ListAsync();

            return result;
        }

        /// <summary>
        /// Sends the whole collection in one request and returns the collection the service sends
        /// back, not the argument.
        /// </summary>
        public static async Task<IEnumerable<SelteRia.DBData.Primary.Model.TermDates>> Add(IEnumerable<SelteRia.DBData.Primary.Model.TermDates> termDates)
        {
            IEnumerable<SelteRia.DBData.Primary.Model.TermDates> result;

            using (ServicesClient<TermDatesClient> client = new())
                result = await client.GetClient().TermDates_AddAsync(termDates);

            return result;
        }

        public static async Task<IEnumerable<SelteRia.DBData.Primary.Model.TermDates>> Update(IEnumerable<SelteRia.DBData.Primary.Model.TermDates> termDates)
        {
            IEnumerable<SelteRia.DBData.Primary.Model.TermDates> result;

            using (ServicesClient<TermDatesClient> client = new())
                result = await client.GetClient().TermDates_UpdateAsync(termDates);

            return result;
        }

        /// <summary>
        /// Returns no result; an exception from the service call propagates after the wrapper has
        /// been disposed.
        /// </summary>
        public static async Task Delete(int id)
        {
            using (ServicesClient<TermDatesClient> client = new())
                await client.GetClient().TermDates_DeleteAsync(id);
        }
    }
}
