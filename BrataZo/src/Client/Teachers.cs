/*
 * Static wrappers over the TeachersClient service proxy. They check whether a teacher code is
 * taken, count teachers, list current and archived ones, add and update in batches, and recycle,
 * restore, delete and archive by id sequences. They also run an import from a TDF id. Every method
 * opens a new ServicesClient<TeachersClient> in a using block for one awaited call, so nothing is
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;
using Task = System.Threading.Tasks.Task;

namespace BrataZo.Client
{
    public class Teachers
    {
        /// <summary>
        /// The proxy takes personId first and code second, the reverse of this method's parameters,
        /// so that mapping must be kept when either signature changes.
        /// </summary>
        public static async Task<bool> TeacherCodeInUse(string code, int personId)
        {
            using (var client = new ServicesClient<TeachersClient>())
            {
                // Returning from inside the using block still disposes the client, but only after
                // the awaited call has completed.
                return await client.GetClient().Teachers_TeacherCodeInUseAsync(personId, code);
            }
        }



        public static async Task<int> Count()
        {
            var teacherCount = 0;

            using (var client = new ServicesClient<TeachersClient>())
            {
                teacherCount = await client.GetClient().Teachers_CountAsync();
            }

            return teacherCount;
        }



        public static async Task<IEnumerable<Teacher>> List()
        {
            // No default is assigned here, unlike the other wrapper classes; the variable is set
            // by the awaited call, or the method throws.
            IEnumerable<Teacher> teachers;
            using (var client = new ServicesClient<TeachersClient>())
            {
                teachers = await client.GetClient().Teachers_ListAsync();
            }

            return teachers;
        }



        public static async Task<IEnumerable<Teacher>> Archives()
        {
            IEnumerable<Teacher> teachers;
            using (var client = new ServicesClient<TeachersClient>())
            {
                teachers = await client.GetClient().Teachers_ArchivesAsync();
            }

            return teachers;
        }



        public static async Task<IEnumerable<Teacher>> Add(IEnumerable<Teacher> teachers)
        {
            IEnumerable<Teacher> records;
            using (var client = new ServicesClient<TeachersClient>())
            {
                 records = await client.GetClient().Teachers_AddAsync(teachers);
            }

            return records;
        }



        public static async Task<IEnumerable<Teacher>> Update(IEnumerable<Teacher> teachers)
        {
            IEnumerable<Teacher> records;
            using (var client = new ServicesClient<TeachersClient>())
            {
                records = await client.GetClient().Teachers_UpdateAsync(teachers);
            }

            return records;
        }



        /// <summary>
        /// Recycle, Restore, Delete and Archive all take a sequence of ids and send it in one
        /// request, so a single id must be wrapped in a collection.
        /// </summary>
        public static async Task Recycle(IEnumerable<int> teacherIds)
        {
            using (var client = new ServicesClient<TeachersClient>())
            {
                await client.GetClient().Teachers_RecycleAsync(teacherIds);
            }
        }



        public static async Task Restore(IEnumerable<int> teacherIds)
        {
            using (var client = new ServicesClient<TeachersClient>())
            {
                await client.GetClient().Teachers_RestoreAsync(teacherIds);
            }
        }



        public static async Task Delete(IEnumerable<int> teacherIds)
        {
            using (var client = new ServicesClient<TeachersClient>())
            {
                await client.GetClient().Teachers_DeleteAsync(teacherIds);
            }
        }



        public static async Task Archive(IEnumerable<int> teacherIds)
        {
            using (var client = new ServicesClient<TeachersClient>())
            {
                await client.GetClient().Teachers_ArchiveAsync(teacherIds);
            }
        }



        /// <summary>
        /// Returns the TDS_ImportLog the service produces for the import of tdfId.
        /// </summary>
        public static async Task<TDS_ImportLog> ImportFromTDF(int tdfId)
        {
            using (var client = new ServicesClient<TeachersClient>())
            {
                return await client.GetClient().Teachers_ImportFromTDFAsync(tdfId);
            }
        }
    }
}
