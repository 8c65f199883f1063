/*
 * Static async wrappers that forward each subject operation to the remote SubjectsClient service
 * and return the service's result unchanged. Every method opens its own
 * ServicesClient<SubjectsClient> and awaits a single call on GetClient() inside the using scope,
 * so the client is disposed only after that call completes. No connection is shared between calls,
 * and the methods can be called in any order. If a service call throws, the exception reaches the
 * caller after the client has been disposed.
 */
using System.Threading.Tasks;

namespace BrataZo.Client
{
    public class Subjects
    {
        /// <summary>
        /// The service call takes userId before code, the reverse of this method's parameter order,
        /// and its true/false answer is returned as is.
        /// </summary>
        public static async Task<bool> SubjectCodeInUse(string code, int userId)
        {
            using var client = new Services.ServicesClient<Services.SubjectsClient>();
            return await client.GetClient().Subjects_SubjectCodeInUseAsync(userId, code);
        }

        /// <summary>
        /// The starting value of 0 is never returned on its own: the service count replaces it, or
        /// the call's exception escapes the using block.
        /// </summary>
        public static async Task<int> Count()
        {
            var result = 0;
            using (var client = new Services.ServicesClient<Services.SubjectsClient>())
            {
                result = await client.GetClient().Subjects_CountAsync();
            }

            return result;
        }

        public static async Task<System.Collections.Generic.IEnumerable<Subject>> List()
        {
            System.Collections.Generic.IEnumerable<Subject> result;
            using (var client = new Services.ServicesClient<Services.SubjectsClient>())
            {
                result = await client.GetClient().Subjects_ListAsync();
            }

            return result;
        }

        /// <summary>
        /// List and Archives differ only in the service endpoint they call, and each returns the
        /// service's sequence as received.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Subject>> Archives()
        {
            System.Collections.Generic.IEnumerable<Subject> result;
            using (var client = new Services.ServicesClient<Services.SubjectsClient>())
            {
                result = await client.GetClient().Subjects_ArchivesAsync();
            }

            return result;
        }

        /// <summary>
        /// Add and Update send the whole batch in one service call and return the subjects the
        /// service sends back, not the input sequence.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Subject>> Add(System.Collections.Generic.IEnumerable<Subject> subjects)
        {
            System.Collections.Generic.IEnumerable<Subject> result;
            using (var client = new Services.ServicesClient<Services.SubjectsClient>())
            {
                result = await client.GetClient().Subjects_AddAsync(subjects);
            }

            return result;
        }

        public static async Task<System.Collections.Generic.IEnumerable<Subject>> Update(System.Collections.Generic.IEnumerable<Subject> subjects)
        {
            System.Collections.Generic.IEnumerable<Subject> result;
            using (var client = new Services.ServicesClient<Services.SubjectsClient>())
            {
                result = await client.GetClient().Subjects_UpdateAsync(subjects);
            }

            return result;
        }

        public static async Task Delete(System.Collections.Generic.IEnumerable<int> subjectIds)
        {
            using var client = new Services.ServicesClient<Services.SubjectsClient>();
            await client.GetClient().Subjects_DeleteAsync(subjectIds);
        }

        public static async Task Archive(System.Collections.Generic.IEnumerable<int> subjectIds)
        {
            using (var client = new Services.ServicesClient<Services.SubjectsClient>())
            {
                await client.GetClient().Subjects_ArchiveAsync(subjectIds);
            }
        }

        /// <summary>
        /// Both import methods pass a single source identifier to the service and return the
        /// TDS_ImportLog object it produces for that identifier.
        /// </summary>
        public static async Task<TDS_ImportLog> ImportFromSOF(int sofId)
        {
            using var client = new Services.ServicesClient<Services.SubjectsClient>();
            return await client.GetClient().Subjects_ImportFromSOFAsync(sofId);
        }

        public static async Task<TDS_ImportLog> ImportFromTDF(int tdfId)
        {
            using var client = new Services.ServicesClient<Services.SubjectsClient>();
            return await client.GetClient().Subjects_ImportFromTDFAsync(tdfId);
        }
    }
}
