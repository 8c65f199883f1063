/*
 * Static client-side wrappers over the StudentsOptionsClient service proxy, covering SO_File
 * records and the per-file collections of links, students, subjects, views, lines, options and
 * constraints. Every method opens its own ServicesClient<StudentsOptionsClient> in a using block,
 * takes the proxy from GetClient(), awaits one remote call and returns what that call yields. No
 * method calls another, so no call order is needed and no state is kept between calls. Because
 * each await sits inside its using block, the client is disposed only after the call finishes,
 * including when it throws. Exceptions are not caught here and reach the caller unchanged.
 */
using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// The class has no fields, so concurrent calls share nothing on this side, and every call
    /// builds and disposes its own client instance.
    /// </summary>
    public class StudentOptions
    {
        /// <summary>
        /// The initial 0 only satisfies definite assignment. It is replaced by the awaited count,
        /// or never returned if the call throws.
        /// </summary>
        public static async Task<int> File_Count()
        {
            int result = 0;

            // The await must stay inside the block. Returning the unawaited task instead would end
            // the using block, and dispose the client, before the remote call completes.
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_File_CountAsync();
            }

            return result;
        }

        /// <summary>
        /// The collection is returned exactly as the service sends it, with no filtering, sorting
        /// or copying on the client.
        /// </summary>
        public static async Task<IEnumerable<SO_File>> File_List()
        {
            IEnumerable<SO_File> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_File_ListAsync();
            }

            return result;
        }


        /// <summary>
        /// Fetches one file by its item id. What comes back for an id that does not exist is
        /// decided by the service, since no check is made here.
        /// </summary>
        public static async Task<SO_File> File_Get(int itemId)
        {
            SO_File result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_File_GetAsync(itemId);
            }

            return result;
        }

        /// <summary>
        /// Returns the collection the service sends back rather than the input items, so callers
        /// should read results from the return value.
        /// </summary>
        public static async Task<IEnumerable<SO_File>> File_Add(IEnumerable<SO_File> items)
        {
            IEnumerable<SO_File> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                // ToArray enumerates items once before the request, so a lazy sequence is
                // materialised here. A null items argument throws ArgumentNullException before any
                // request is made.
                result = await client.GetClient().StudentsOptions_File_AddAsync(items.ToArray());
            }

            return result;
        }


        /// <summary>
        /// Mirrors File_Add, including the array conversion of items, but calls the update
        /// operation and returns its reply.
        /// </summary>
        public static async Task<IEnumerable<SO_File>> File_Update(IEnumerable<SO_File> items)
        {
            IEnumerable<SO_File> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_File_UpdateAsync(items.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Recycle, restore and delete each act on a single int id and return no value. Success is
        /// signalled only by the task completing without an exception.
        /// </summary>
        public static async Task File_Recycle(int id)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_File_RecycleAsync(id);
            }
        }

        /// <summary>
        /// Counterpart of File_Recycle: it takes the same kind of id and calls the service's
        /// restore operation.
        /// </summary>
        public static async Task File_Restore(int id)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_File_RestoreAsync(id);
            }
        }

        /// <summary>
        /// Calls the delete operation. How its effect differs from File_Recycle is decided by the
        /// service, not by this wrapper.
        /// </summary>
        public static async Task File_Delete(int id)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_File_DeleteAsync(id);
            }
        }

        /// <summary>
        /// Looks a file up by sofId rather than by the file's own item id, and yields a single
        /// SO_File.
        /// </summary>
        public static async Task<SO_File> File_GetBySOF(int sofId)
        {
            SO_File result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_File_GetBySOFAsync(sofId);
            }

            return result;
        }

        /// <summary>
        /// Unlike File_GetBySOF, this returns a collection, so one ttfId can yield several SO_File
        /// records or none.
        /// </summary>
        public static async Task<IEnumerable<SO_File>> File_GetByTT_File(int ttfId)
        {
            IEnumerable<SO_File> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_File_GetByTT_FileAsync(ttfId);
            }

            return result;

        }

        /// <summary>
        /// Sends soFileId and then ttfId. Both are ints, so swapping the arguments still compiles
        /// but sends each id in the other's position.
        /// </summary>
        public static async Task File_Link_SOTTFile(int soFileId, int ttfId)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_File_Link_SOTTFileAsync(soFileId, ttfId);
            }
        }


        /// <summary>
        /// From here on, each group (Link, Student, Subject, View, Line, Option, Constraint) takes
        /// fileId first to scope the request. This count comes straight from the service.
        /// </summary>
        public static async Task<int> Link_Count(int fileId)
        {
            int result = 0;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_LinkCountAsync(fileId);
            }

            return result;
        }

        /// <summary>
        /// Returns the links for fileId as received. An unknown fileId is handled by the service.
        /// </summary>
        public static async Task<IEnumerable<SO_Link>> Link_List(int fileId)
        {
            IEnumerable<SO_Link> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_LinkListAsync(fileId);
            }

            return result;
        }

        /// <summary>
        /// Unlike File_Add, items go to the proxy without ToArray. A lazy sequence is therefore
        /// enumerated whenever the proxy reads it, not here.
        /// </summary>
        public static async Task<IEnumerable<SO_Link>> Link_Add(int fileId, IEnumerable<SO_Link> items)
        {
            IEnumerable<SO_Link> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_LinkAddAsync(fileId, items);
            }

            return result;
        }


        /// <summary>
        /// Same shape as Link_Add but calls the update operation. The returned links come from the
        /// service, not from the input.
        /// </summary>
        public static async Task<IEnumerable<SO_Link>> Link_Update(int fileId, IEnumerable<SO_Link> items)
        {
            IEnumerable<SO_Link> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_LinkUpdateAsync(fileId, items);
            }

            return result;
        }

        /// <summary>
        /// Deletes by ids typed long, while the import methods below take int ids. The ids name the
        /// link records to remove under fileId.
        /// </summary>
        public static async Task Link_Delete(int fileId, IEnumerable<long> itemIds)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_LinkDeleteAsync(fileId, itemIds);
            }
        }

        /// <summary>
        /// The count for one file comes directly from the service, with no local caching between
        /// calls.
        /// </summary>
        public static async Task<int> Student_Count(int fileId)
        {
            int result = 0;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_StudentCountAsync(fileId);
            }

            return result;
        }

        /// <summary>
        /// Lists the student entries held under fileId as SO_Student records.
        /// </summary>
        public static async Task<IEnumerable<SO_Student>> Student_List(int fileId)
        {
            IEnumerable<SO_Student> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_StudentListAsync(fileId);
            }

            return result;
        }


        /// <summary>
        /// The Student group has no Add wrapper in this class; Student_Import is the method here
        /// that brings entries in.
        /// </summary>
        public static async Task<IEnumerable<SO_Student>> Student_Update(int fileId, IEnumerable<SO_Student> items)
        {
            IEnumerable<SO_Student> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_StudentUpdateAsync(fileId, items);
            }

            return result;
        }

        /// <summary>
        /// Takes long ids of SO_Student entries, matching the other per-file delete wrappers.
        /// </summary>
        public static async Task Student_Delete(int fileId, IEnumerable<long> itemIds)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_StudentDeleteAsync(fileId, itemIds);
            }
        }

        /// <summary>
        /// Takes int ids and returns an SO_File rather than a collection of students, so the caller
        /// gets a file record back after the import.
        /// </summary>
        public static async Task<SO_File> Student_Import(int fileId, IEnumerable<int> itemIds)
        {
            SO_File result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_StudentImportAsync(fileId, itemIds);
            }

            return result;
        }

        /// <summary>
        /// Subjects follow the same per-file pattern as links, plus an import operation like the
        /// one for students.
        /// </summary>
        public static async Task<int> Subject_Count(int fileId)
        {
            int result = 0;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_SubjectCountAsync(fileId);
            }

            return result;
        }

        public static async Task<IEnumerable<SO_Subject>> Subject_List(int fileId)
        {
            IEnumerable<SO_Subject> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_SubjectListAsync(fileId);
            }

            return result;
        }

        /// <summary>
        /// Passes items straight through without ToArray, like the other per-file Add wrappers.
        /// </summary>
        public static async Task<IEnumerable<SO_Subject>> Subject_Add(int fileId, IEnumerable<SO_Subject> items)
        {
            IEnumerable<SO_Subject> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_SubjectAddAsync(fileId, items);
            }

            return result;
        }


        public static async Task<IEnumerable<SO_Subject>> Subject_Update(int fileId, IEnumerable<SO_Subject> items)
        {
            IEnumerable<SO_Subject> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_SubjectUpdateAsync(fileId, items);
            }

            return result;
        }

        /// <summary>
        /// Removes subjects by long ids within fileId, with no local validation of the id list.
        /// </summary>
        public static async Task Subject_Delete(int fileId, IEnumerable<long> itemIds)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_SubjectDeleteAsync(fileId, itemIds);
            }
        }

        /// <summary>
        /// Same shape as Student_Import: int ids go in, and the file record comes back instead of
        /// the imported subjects.
        /// </summary>
        public static async Task<SO_File> Subject_Import(int fileId, IEnumerable<int> itemIds)
        {
            SO_File result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_SubjectImportAsync(fileId, itemIds);
            }

            return result;
        }


        /// <summary>
        /// View, Line, Option and Constraint repeat the Link pattern: Count, List, Add, Update and
        /// Delete with long ids, each scoped by fileId.
        /// </summary>
        public static async Task<int> View_Count(int fileId)
        {
            int result = 0;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_ViewCountAsync(fileId);
            }

            return result;
        }

        public static async Task<IEnumerable<SO_View>> View_List(int fileId)
        {
            IEnumerable<SO_View> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_ViewListAsync(fileId);
            }

            return result;
        }

        /// <summary>
        /// Returns the views the service sends back after adding. Items pass through without
        /// conversion.
        /// </summary>
        public static async Task<IEnumerable<SO_View>> View_Add(int fileId, IEnumerable<SO_View> items)
        {
            IEnumerable<SO_View> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_ViewAddAsync(fileId, items);
            }

            return result;
        }


        public static async Task<IEnumerable<SO_View>> View_Update(int fileId, IEnumerable<SO_View> items)
        {
            IEnumerable<SO_View> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_ViewUpdateAsync(fileId, items);
            }

            return result;
        }

        /// <summary>
        /// An empty itemIds sequence is passed on as is, since no local check guards it.
        /// </summary>
        public static async Task View_Delete(int fileId, IEnumerable<long> itemIds)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_ViewDeleteAsync(fileId, itemIds);
            }
        }

        /// <summary>
        /// Counts the lines under fileId, as reported by the service.
        /// </summary>
        public static async Task<int> Line_Count(int fileId)
        {
            int result = 0;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_LineCountAsync(fileId);
            }

            return result;
        }

        public static async Task<IEnumerable<SO_Line>> Line_List(int fileId)
        {
            IEnumerable<SO_Line> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_LineListAsync(fileId);
            }

            return result;
        }

        /// <summary>
        /// Adds lines under fileId. The service's reply, not the input, is returned.
        /// </summary>
        public static async Task<IEnumerable<SO_Line>> Line_Add(int fileId, IEnumerable<SO_Line> items)
        {
            IEnumerable<SO_Line> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_LineAddAsync(fileId, items);
            }

            return result;
        }


        public static async Task<IEnumerable<SO_Line>> Line_Update(int fileId, IEnumerable<SO_Line> items)
        {
            IEnumerable<SO_Line> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_LineUpdateAsync(fileId, items);
            }

            return result;
        }

        /// <summary>
        /// Removes lines by long ids within fileId.
        /// </summary>
        public static async Task Line_Delete(int fileId, IEnumerable<long> itemIds)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_LineDeleteAsync(fileId, itemIds);
            }
        }

        /// <summary>
        /// Counts the options under fileId, as reported by the service.
        /// </summary>
        public static async Task<int> Option_Count(int fileId)
        {
            int result = 0;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_OptionCountAsync(fileId);
            }

            return result;
        }

        public static async Task<IEnumerable<SO_Option>> Option_List(int fileId)
        {
            IEnumerable<SO_Option> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_OptionListAsync(fileId);
            }

            return result;
        }

        /// <summary>
        /// Adds options under fileId and returns the service's collection.
        /// </summary>
        public static async Task<IEnumerable<SO_Option>> Option_Add(int fileId, IEnumerable<SO_Option> items)
        {
            IEnumerable<SO_Option> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_OptionAddAsync(fileId, items);
            }

            return result;
        }


        public static async Task<IEnumerable<SO_Option>> Option_Update(int fileId, IEnumerable<SO_Option> items)
        {
            IEnumerable<SO_Option> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_OptionUpdateAsync(fileId, items);
            }

            return result;
        }

        /// <summary>
        /// Removes options by long ids within fileId.
        /// </summary>
        public static async Task Option_Delete(int fileId, IEnumerable<long> itemIds)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_OptionDeleteAsync(fileId, itemIds);
            }
        }

        /// <summary>
        /// Counts the constraints under fileId, as reported by the service.
        /// </summary>
        public static async Task<int> Constraint_Count(int fileId)
        {
            int result = 0;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_ConstraintCountAsync(fileId);
            }

            return result;
        }

        public static async Task<IEnumerable<SO_Constraint>> Constraint_List(int fileId)
        {
            IEnumerable<SO_Constraint> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_ConstraintListAsync(fileId);
            }

            return result;
        }

        /// <summary>
        /// Adds constraints under fileId. Like the other Add wrappers, it hands the sequence over
        /// without ToArray.
        /// </summary>
        public static async Task<IEnumerable<SO_Constraint>> Constraint_Add(int fileId, IEnumerable<SO_Constraint> items)
        {
            IEnumerable<SO_Constraint> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_ConstraintAddAsync(fileId, items);
            }

            return result;
        }


        public static async Task<IEnumerable<SO_Constraint>> Constraint_Update(int fileId, IEnumerable<SO_Constraint> items)
        {
            IEnumerable<SO_Constraint> result;

            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                result = await client.GetClient().StudentsOptions_ConstraintUpdateAsync(fileId, items);
            }

            return result;
        }

        /// <summary>
        /// Removes constraints by long ids within fileId, completing the per-file wrappers.
        /// </summary>
        public static async Task Constraint_Delete(int fileId, IEnumerable<long> itemIds)
        {
            using (var client = new ServicesClient<StudentsOptionsClient>())
            {
                await client.GetClient().StudentsOptions_ConstraintDeleteAsync(fileId, itemIds);
            }
        }
    
}
}
