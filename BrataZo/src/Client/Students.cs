/*
 * Static wrappers over the StudentsClient service proxy for student records. They cover a
 * code-in-use check, counting, listing current and archived students, bulk add and update, bulk
 * state changes by id, and imports that return a TDS_ImportLog. Each method opens its own
 * ServicesClient<StudentsClient> in a using block and awaits one call before returning. The client
 * is therefore disposed after the call finishes, and exceptions pass straight to the caller.
 */
using BrataZo.Services;
using Newtonsoft.Json;

namespace BrataZo.Client
{
    public class Students
    {
        /// <summary>
        /// The argument order differs from the proxy's: code comes first here, but personId is sent
        /// first.
        /// </summary>
        public static async Task<bool> StudentCodeInUse(string code, int personId)
        {
            using (var client = new ServicesClient<StudentsClient>())
            {
                // Returning from inside the using block still waits for the call before disposal,
                // because the value returned is the awaited result.
                return await client.GetClient().Students_StudentCodeInUseAsync(personId, code);
            }
        }

        public static async Task<int> Count()
        {
            int result = 0;

            using (var client = new ServicesClient<StudentsClient>())
            {
                result = await client.GetClient().Students_CountAsync();
            }

            return result;
        }

        /// <summary>
        /// List and Archives call separate operations. Which students appear in each is decided by
        /// the service.
        /// </summary>
        public static async Task<IEnumerable<Student>> List()
        {
            IEnumerable<Student> result;

            using (var client = new ServicesClient<StudentsClient>())
            {
                result = await client.GetClient().Students_ListAsync();
            }

            return result;
        }

        public static async Task<IEnumerable<Student>> Archives()
        {
            IEnumerable<Student> result;

            using (var client = new ServicesClient<StudentsClient>())
            {
                result = await client.GetClient().Students_ArchivesAsync();
            }

            return result;
        }

        /// <summary>
        /// Add and Update return the service's collection, not the input. The sequence is passed
        /// through without ToArray.
        /// </summary>
        public static async Task<IEnumerable<Student>> Add(IEnumerable<Student> students)
        {
            IEnumerable<Student> result;

            using (var client = new ServicesClient<StudentsClient>())
            {
                result = await client.GetClient().Students_AddAsync(students);
            }

            return result;
        }

        public static async Task<IEnumerable<Student>> Update(IEnumerable<Student> students)
        {
            IEnumerable<Student> result;

            using (var client = new ServicesClient<StudentsClient>())
            {
                result = await client.GetClient().Students_UpdateAsync(students);
            }

            return result;
        }

        /// <summary>
        /// Recycle, Restore, Delete and Archive each take a batch of int ids and return nothing. An
        /// empty sequence is passed on with no local check.
        /// </summary>
        public static async Task Recycle(IEnumerable<int> studentIds)
        {
            using (var client = new ServicesClient<StudentsClient>())
            {
                await client.GetClient().Students_RecycleAsync(studentIds);
            }
        }

        public static async Task Restore(IEnumerable<int> studentIds)
        {
            using (var client = new ServicesClient<StudentsClient>())
            {
                await client.GetClient().Students_RestoreAsync(studentIds);
            }
        }

        public static async Task Delete(IEnumerable<int> studentIds)
        {
            using (var client = new ServicesClient<StudentsClient>())
            {
                await client.GetClient().Students_DeleteAsync(studentIds);
            }
        }

        public static async Task Archive(IEnumerable<int> studentIds)
        {
            using (var client = new ServicesClient<StudentsClient>())
            {
                await client.GetClient().Students_ArchiveAsync(studentIds);
            }
        }

        /// <summary>
        /// ImportFromSOF and ImportFromTDF differ only in the id passed and the proxy operation
        /// called. Both return the service's TDS_ImportLog.
        /// </summary>
        public static async Task<TDS_ImportLog> ImportFromSOF(int sofId)
        {
            using (var client = new ServicesClient<StudentsClient>())
            {
                return await client.GetClient().Students_ImportFromSOFAsync(sofId);
            }
        }

        public static async Task<TDS_ImportLog> ImportFromTDF(int tdfId)
        {
            using (var client = new ServicesClient<StudentsClient>())
            {
                return await client.GetClient().Students_ImportFromTDFAsync(tdfId);

            }
        }
    }
}
