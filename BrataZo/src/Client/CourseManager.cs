/*
 * Wraps the remote CourseManager service in static async helpers for student files, timetable
 * files, file users, course changes, students, subjects, classes, constraints, lines and
 * composites. Each method opens its own ServicesClient<CourseManagerClient> in a using block,
 * takes the proxy from GetClient(), awaits one remote operation and disposes the client once that
 * await finishes or faults. No state is shared between calls, and no call order is enforced here:
 * ids and file ids obtained from one helper are simply passed back into others. Results are handed
 * on as the proxy returns them, apart from the export, which is decoded from Base64 into bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// Has no fields, so concurrent calls never share a client; every call creates and disposes its
    /// own connection wrapper.
    /// </summary>
    public class CourseManager
    {
        #region studentfile

        /// <summary>
        /// Sends no file id, so the count comes from the service for all student files it chooses
        /// to report.
        /// </summary>
        public static async Task<int> File_Count()
        {
            // The zero is replaced by the awaited count; if the remote call throws, the exception
            // leaves the using block after disposal and this zero is not returned. The same holds
            // for every method below that seeds a default result.
            var result = 0;
            // Dispose runs only after the awaited call completes, so the client stays alive for
            // the whole remote operation but never beyond the method.
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_StudentFile_CountAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<WP_File>> File_List()
        {
            var result = Enumerable.Empty<WP_File>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_StudentFile_ListAsync();
            }
            return result;
        }

        /// <summary>
        /// Calls a different list endpoint from File_List; both yield WP_File items, and how their
        /// content differs is decided by the service, not here.
        /// </summary>
        public static async Task<IEnumerable<WP_File>> File_ListLight()
        {
            var result = Enumerable.Empty<WP_File>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_StudentFile_ListLightAsync();
            }
            return result;
        }

        /// <summary>
        /// The return type is nullable and the proxy's value is passed straight through, so callers
        /// must handle null; no not-found check or exception is added here.
        /// </summary>
        public static async Task<WP_File?> File_Get(int itemId)
        {
            WP_File? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_StudentFile_GetAsync(itemId);
            }
            return result;
        }

        /// <summary>
        /// Returns nothing, so the caller learns of failure only through an exception from the
        /// awaited call.
        /// </summary>
        public static async Task File_Delete(int id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_StudentFile_DeleteAsync(id);
            }
        }

        /// <summary>
        /// sofId is forwarded unchanged; the per-item outcomes reported by the service are returned
        /// as is, so an empty sequence from the service stays empty.
        /// </summary>
        public static async Task<IEnumerable<ISpreadsheetImportResult>> File_Import(int sofId)
        {
            var result = Enumerable.Empty<ISpreadsheetImportResult>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_StudentFile_ImportAsync(sofId);
            }
            return result;
        }

        /// <summary>
        /// The result is the raw exported content, produced by decoding the Base64 text the service
        /// returns.
        /// </summary>
        public static async Task<byte[]> File_Export(int sofId)
        {
            var result = Enumerable.Empty<byte>().ToArray();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                // A new default WP_ExportOptions is always sent, so callers can't choose options.
                // Convert.FromBase64String turns text such as "AQID" into the three bytes 1, 2, 3;
                // a malformed string raises FormatException and a null one ArgumentNullException,
                // and the using block still disposes the client.
                result = Convert.FromBase64String(await client.GetClient().CourseManager_StudentFile_ExportAsync(sofId, new WP_ExportOptions()));
            }
            return result;
        }

        #endregion

        #region coursefile

        /// <summary>
        /// The methods ending in TD mirror the student-file ones but call the TimetableFile
        /// endpoints and work with CM_File instead of WP_File; this region has no light list and no
        /// export.
        /// </summary>
        public static async Task<int> File_CountTD()
        {
            var result = 0;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_TimetableFile_CountAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<CM_File>> File_ListTD()
        {
            var result = Enumerable.Empty<CM_File>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_TimetableFile_ListAsync();
            }
            return result;
        }

        /// <summary>
        /// As with File_Get, a null from the service reaches the caller unchanged.
        /// </summary>
        public static async Task<CM_File?> File_GetTD(int itemId)
        {
            CM_File? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_TimetableFile_GetAsync(itemId);
            }
            return result;
        }

        public static async Task File_DeleteTD(int id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_TimetableFile_DeleteAsync(id);
            }
        }

        /// <summary>
        /// tdfId is forwarded unchanged, and the import outcomes come back in the same
        /// ISpreadsheetImportResult form as File_Import.
        /// </summary>
        public static async Task<IEnumerable<ISpreadsheetImportResult>> File_ImportTD(int tdfId)
        {
            var result = Enumerable.Empty<ISpreadsheetImportResult>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_TimetableFile_ImportAsync(tdfId);
            }
            return result;
        }

        #endregion

        #region dataset

        /// <summary>
        /// Returns from inside the using block: the awaited value is captured first, then the
        /// client is disposed, and only then does the returned task complete.
        /// </summary>
        public static async Task<IEnumerable<int>> GetFileUsers(int fileId)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                return await client.GetClient().CourseManager_StudentFile_GetFileUsersAsync(fileId);
            }
        }

        /// <summary>
        /// fileId and userIds go to the service exactly as given; any checking of the ids, such as
        /// duplicates or an empty array, is left to the service.
        /// </summary>
        public static async Task SetFileUsers(int fileId, int[] userIds)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_StudentFile_SetFileUsersAsync(fileId, userIds);
            }
        }

        #endregion dataset


        #region Course changes

        /// <summary>
        /// The nullable return type lets a null from the service reach the caller as null rather
        /// than as an empty sequence. studentCode and both dates are passed unchanged; nothing here
        /// checks that startDate is not after endDate.
        /// </summary>
        public static async Task<IEnumerable<CM_GetFileChanges>?> GetCourseChanges(int fileId, string studentCode, DateTime startDate, DateTime endDate)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                return await client.GetClient().CourseManager_GetCourseChangesAsync(fileId, studentCode, startDate, endDate);
            }
        }

        #endregion

        #region student
        /// <summary>
        /// Counts students for a single file, unlike File_Count, which takes no file id.
        /// </summary>
        public static async Task<int> Student_Count(int fileId)
        {
            var result = 0;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Student_CountAsync(fileId);
            }
            return result;
        }

        public static async Task<IEnumerable<WP_Student>> Student_List(int fileId)
        {
            var result = Enumerable.Empty<WP_Student>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Student_ListAsync(fileId);
            }
            return result;
        }

        /// <summary>
        /// Looks up by an int itemId, while Student_Recycle, Student_Restore and Student_Delete
        /// identify a student by a long id.
        /// </summary>
        public static async Task<WP_Student?> Student_Get(int itemId)
        {
            WP_Student? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Student_GetAsync(itemId);
            }
            return result;
        }

        /// <summary>
        /// items.ToArray() runs after the client is created but before the remote operation, so a
        /// deferred query is enumerated once, at this point, and a null items throws
        /// ArgumentNullException without reaching the service. The returned sequence is whatever
        /// the service sends back for the update.
        /// </summary>
        public static async Task<IEnumerable<WP_Student>> Student_Update(IEnumerable<WP_Student> items)
        {
            var result = Enumerable.Empty<WP_Student>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Student_UpdateAsync(items.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Recycle, Restore and Delete are three separate remote operations; this wrapper does not
        /// check the student's state, so calling Restore on a student that was never recycled is
        /// left for the service to handle.
        /// </summary>
        public static async Task Student_Recycle(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Student_RecycleAsync(id);
            }
        }

        public static async Task Student_Restore(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Student_RestoreAsync(id);
            }
        }

        public static async Task Student_Delete(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Student_DeleteAsync(id);
            }
        }

        /// <summary>
        /// receiptId and the HtmlPackage are forwarded unchanged; the method yields no result, so
        /// the caller learns of failure only through an exception.
        /// </summary>
        public static async Task EmailConfirmations(int receiptId, HtmlPackage content)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_EmailConfirmationsAsync(receiptId, content);
            }
        }

        #endregion student

        #region subject

        public static async Task<int> Subject_Count(int fileId)
        {
            var result = 0;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Subject_CountAsync(fileId);
            }
            return result;
        }

        /// <summary>
        /// Lists subjects for one file; the count from Subject_Count uses the same fileId and a
        /// separate remote call, so the two can differ if the data changes in between.
        /// </summary>
        public static async Task<IEnumerable<WP_Subject>> Subject_List(int fileId)
        {
            var result = Enumerable.Empty<WP_Subject>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Subject_ListAsync(fileId);
            }
            return result;
        }

        public static async Task<WP_Subject?> Subject_Get(int itemId)
        {
            WP_Subject? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Subject_GetAsync(itemId);
            }
            return result;
        }

        /// <summary>
        /// Takes (fileId, code) in the same order as the remote call, unlike Class_New,
        /// Constraint_New and Line_New, which take the code or name first.
        /// </summary>
        public static async Task<WP_Subject?> Subject_New(int fileId, string code)
        {
            // Left unassigned, unlike the other methods; this compiles because the await assigns
            // it on every path that reaches the return.
            WP_Subject? result;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Subject_NewAsync(fileId, code);
            }
            return result;
        }


        /// <summary>
        /// As with Student_Update, items is copied into an array before the remote operation, so a
        /// null items throws ArgumentNullException without reaching the service.
        /// </summary>
        public static async Task<IEnumerable<WP_Subject>> Subject_Update(IEnumerable<WP_Subject> items)
        {
            IEnumerable<WP_Subject> result = Array.Empty<WP_Subject>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Subject_UpdateAsync(items.ToArray());
            }
            return result;
        }

        public static async Task Subject_Recycle(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Subject_RecycleAsync(id);
            }
        }


        public static async Task Subject_Restore(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Subject_RestoreAsync(id);
            }
        }

        public static async Task Subject_Delete(long id)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Subject_DeleteAsync(id);
            }
        }

        /// <summary>
        /// Takes (subjectIds, fileId) but forwards them as (fileId, subjectIds). subjectIds is
        /// passed as the sequence itself, not copied into an array, so a deferred query is not
        /// enumerated here.
        /// </summary>
        public static async Task Subject_Import(IEnumerable<int> subjectIds, int fileId)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Subject_ImportAsync(fileId, subjectIds);
            }
        }

        #endregion subject

        #region class

        public static async Task<int> Class_Count(int fileId)
        {
            var result = 0;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Class_CountAsync(fileId);
            }
            return result;
        }

        public static async Task<IEnumerable<WP_Class>> Class_List(int fileId)
        {
            var result = Enumerable.Empty<WP_Class>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Class_ListAsync(fileId);
            }
            return result;
        }

        public static async Task<WP_Class?> Class_Get(int itemId)
        {
            WP_Class? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Class_GetAsync(itemId);
            }
            return result;
        }

        /// <summary>
        /// Takes (code, fileId) and sends (fileId, code) to the service, so callers must follow
        /// this method's order, not the service's.
        /// </summary>
        public static async Task<WP_Class?> Class_New(string code, int fileId)
        {
            WP_Class? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Class_NewAsync(fileId, code);
            }
            return result;
        }

        /// <summary>
        /// Unlike Class_New, which sends only a code, this sends whole WP_Class objects in one
        /// batch under fileId and returns the items the service sends back.
        /// </summary>
        public static async Task<IEnumerable<WP_Class>> Class_Add(IEnumerable<WP_Class> items, int fileId)
        {
            var result = Enumerable.Empty<WP_Class>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Class_AddAsync(fileId, items.ToArray());
            }
            return result;
        }

        public static async Task<IEnumerable<WP_Class>> Class_Update(IEnumerable<WP_Class> items)
        {
            var result = Enumerable.Empty<WP_Class>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Class_UpdateAsync(items.ToArray());
            }
            return result;
        }

        public static async Task Class_Recycle(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Class_RecycleAsync(id);
            }
        }

        public static async Task Class_Restore(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Class_RestoreAsync(id);
            }
        }

        /// <summary>
        /// Takes a long id, while Class_Get uses an int itemId; values read from an int Get can be
        /// passed here through implicit widening.
        /// </summary>
        public static async Task Class_Delete(long id)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Class_DeleteAsync(id);
            }
        }

        #endregion class

        #region constraint

        /// <summary>
        /// Counts constraints for one file through its own remote call, separate from
        /// Constraint_List.
        /// </summary>
        public static async Task<int> Constraint_Count(int fileId)
        {
            var result = 0;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Constraint_CountAsync(fileId);
            }
            return result;
        }

        public static async Task<IEnumerable<WP_Constraint>> Constraint_List(int fileId)
        {
            var result = Enumerable.Empty<WP_Constraint>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Constraint_ListAsync(fileId);
            }
            return result;
        }

        public static async Task<WP_Constraint?> Constraint_Get(int itemId)
        {
            WP_Constraint? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Constraint_GetAsync(itemId);
            }
            return result;
        }

        /// <summary>
        /// Takes (code, fileId) but sends (fileId, code), as Class_New does.
        /// </summary>
        public static async Task<WP_Constraint?> Constraint_New(string code, int fileId)
        {
            WP_Constraint? result;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Constraint_NewAsync(fileId, code);
            }
            return result;
        }

        /// <summary>
        /// items is copied into an array before the remote operation, so a null items throws
        /// ArgumentNullException without reaching the service; the items the service sends back are
        /// returned.
        /// </summary>
        public static async Task<IEnumerable<WP_Constraint>> Constraint_Add(IEnumerable<WP_Constraint> items, int fileId)
        {
            var result = Enumerable.Empty<WP_Constraint>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Constraint_AddAsync(fileId, items.ToArray());
            }
            return result;
        }

        public static async Task<IEnumerable<WP_Constraint>> Constraint_Update(IEnumerable<WP_Constraint> items)
        {
            var result = Enumerable.Empty<WP_Constraint>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Constraint_UpdateAsync(items.ToArray());
            }
            return result;
        }

        public static async Task Constraint_Recycle(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Constraint_RecycleAsync(id);
            }
        }

        public static async Task Constraint_Restore(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Constraint_RestoreAsync(id);
            }
        }

        /// <summary>
        /// Delete is a separate remote operation from Recycle, and this wrapper sends no
        /// confirmation or state check before it.
        /// </summary>
        public static async Task Constraint_Delete(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Constraint_DeleteAsync(id);
            }
        }

        #endregion constraint

        #region line

        public static async Task<int> Line_Count(int fileId)
        {
            var result = 0;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Line_CountAsync(fileId);
            }
            return result;
        }

        public static async Task<IEnumerable<WP_Line>> Line_List(int fileId)
        {
            var result = Enumerable.Empty<WP_Line>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Line_ListAsync(fileId);
            }
            return result;
        }

        public static async Task<WP_Line?> Line_Get(int itemId)
        {
            WP_Line? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Line_GetAsync(itemId);
            }
            return result;
        }

        /// <summary>
        /// Takes (name, fileId) and sends (fileId, name); a line is created from a name, whereas
        /// classes and constraints are created from a code.
        /// </summary>
        public static async Task<WP_Line?> Line_New(string name, int fileId)
        {
            WP_Line? result = null;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Line_NewAsync(fileId, name);
            }
            return result;
        }

        /// <summary>
        /// Batch add for one file, returning the service's copies of the added lines; the array
        /// copy happens before the remote operation.
        /// </summary>
        public static async Task<IEnumerable<WP_Line>> Line_Add(IEnumerable<WP_Line> items, int fileId)
        {
            var result = Enumerable.Empty<WP_Line>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Line_AddAsync(fileId, items.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Sends no file id; the lines themselves carry whatever the service needs to locate them.
        /// </summary>
        public static async Task<IEnumerable<WP_Line>> Line_Update(IEnumerable<WP_Line> items)
        {
            var result = Enumerable.Empty<WP_Line>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Line_UpdateAsync(items.ToArray());
            }
            return result;
        }

        public static async Task Line_Recycle(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Line_RecycleAsync(id);
            }
        }

        public static async Task Line_Restore(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Line_RestoreAsync(id);
            }
        }

        public static async Task Line_Delete(long id)
        {            
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Line_DeleteAsync(id);
            }
        }

        #endregion line

        #region composite

        /// <summary>
        /// Sends no file id, unlike Composite_List and CompositeDigest_List, so its number is not
        /// tied to the fileId given to those list methods.
        /// </summary>
        public static async Task<int> Composite_Count()
        {
            var result = 0;
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Composite_CountAsync();
            }
            return result;
        }

        public static async Task<IEnumerable<CM_Composite>> Composite_List(int fileId)
        {
            var result = Enumerable.Empty<CM_Composite>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_Composite_ListAsync(fileId);
            }
            return result;
        }

        /// <summary>
        /// Uses a separate digest endpoint and returns CM_CompositeDigest items rather than
        /// CM_Composite.
        /// </summary>
        public static async Task<IEnumerable<CM_CompositeDigest>> CompositeDigest_List(int fileId)
        {
            var result = Enumerable.Empty<CM_CompositeDigest>();
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                result = await client.GetClient().CourseManager_CompositeDigest_ListAsync(fileId);
            }
            return result;
        }

        /// <summary>
        /// Passes items through without ToArray and returns nothing, so unlike Class_Add or
        /// Line_Add the caller gets no service-returned copies back.
        /// </summary>
        public static async Task Composite_Add(IEnumerable<CM_Composite> items)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Composite_AddAsync(items);
            }
        }

        public static async Task Composite_Update(IEnumerable<CM_Composite> items)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Composite_UpdateAsync(items);
            }
        }

        /// <summary>
        /// Deletes by sending whole CM_Composite objects rather than a single long id, as the other
        /// delete methods do; the sequence is handed to the proxy without being copied.
        /// </summary>
        public static async Task Composite_Delete(IEnumerable<CM_Composite> items)
        {
            using (var client = new ServicesClient<CourseManagerClient>())
            {
                await client.GetClient().CourseManager_Composite_DeleteAsync(items);
            }
        }

        #endregion composite
    }
}
