using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// Static wrapper over the generated TermDatesClient; Services.TermDates is the record type,
    /// distinct from this class of the same name.
    /// </summary>
    public class TermDates
    {
        public static async Task<IEnumerable<Services.TermDates>> List()
        {
            IEnumerable<Services.TermDates> result;

            // The await sits inside the using, so the connection is disposed only after the call
            // completes; each call opens and closes its own connection.
            using (ServicesClient<TermDatesClient> client = new())
                result = await client.GetClient().TermDates_ListAsync();

            return result;
        }

        /// <summary>
        /// Returns the records the service sends back, not the input sequence.
        /// </summary>
        public static async Task<IEnumerable<Services.TermDates>> Add(IEnumerable<Services.TermDates> termDates)
        {
            IEnumerable<Services.TermDates> result;

            using (ServicesClient<TermDatesClient> client = new())
                result = await client.GetClient().TermDates_AddAsync(termDates);

            return result;
        }

        public static async Task<IEnumerable<Services.TermDates>> Update(IEnumerable<Services.TermDates> termDates)
        {
            IEnumerable<Services.TermDates> result;

            using (ServicesClient<TermDatesClient> client = new())
                result = await client.GetClient().TermDates_UpdateAsync(termDates);

            return result;
        }

        public static async Task Delete(int id)
        {
            using (ServicesClient<TermDatesClient> client = new())
                await client.GetClient().TermDates_DeleteAsync(id);
        }
    }
}
