/*
 * Wraps the remote preferences service for client code: each static method opens its own service
 * client, forwards its arguments to one matching asynchronous service operation, awaits it and
 * hands the result back. The class holds no fields, so nothing carries over from one call to the
 * next and every call makes and disposes its own client. Operations are grouped by the record they
 * act on: files, students with their receipts and confirmations, subjects, groups, streams and
 * rules. Each group mostly offers count, list, get, new, add or update, and recycle, restore and
 * delete. Most add and update calls turn their sequences into arrays first, export results arrive
 * as Base64 text and are decoded to bytes, and rule updates alone are retried after a specific
 * failure.
 */
using System;
using System.Threading.Tasks;
namespace BrataZo.Client {
    using System.Linq;
    using WebService = global::BrataZo.Services;

    /// <summary>
    /// Has only static members and no fields, so nothing needs constructing before a call.
    /// Concurrent calls share no object of this class; each holds its own service client only for
    /// the duration of its await.
    /// </summary>
    public class PreferencesManager
    {
        /// <summary>
        /// Returns the file count exactly as the service reports it, with no caching, so two calls
        /// can differ if the data changes in between.
        /// </summary>
        public async static Task<int> File_Count()
        {
            // Starts at 0 but is always replaced by the service value before it is returned,
            // because a failing call leaves the method by exception instead.
            int result = 0;
            // The await sits inside the using block, so the client is disposed only after the call
            // has completed. If the call throws, the client is still disposed and the exception
            // reaches the caller.
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_File_CountAsync();
            }                                        
            return (result);
        }

        /// <summary>
        /// Returns the file sequence exactly as the service returns it; no filtering, ordering or
        /// copying happens here.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_File>> File_List()
        {
            // The empty list is replaced by the service result on success and never reaches the
            // caller, since a failure leaves by exception.
            System.Collections.Generic.IEnumerable<WebService.WP_File> result = new System.Collections.Generic.List<WebService.WP_File>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_File_ListAsync();
            }                        
            return (result);
        }

        /// <summary>
        /// Fetches one file by its int id; what happens for an unknown id is decided entirely by
        /// the service.
        /// </summary>
        public async static Task<WebService.WP_File> File_Get(int itemId)
        {
            WebService.WP_File result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_File_GetAsync(itemId);
            }                        
            return (result);
        }

        /// <summary>
        /// Returns the WP_File the service builds for the given code. This method stores nothing
        /// itself and passes the code through unchanged.
        /// </summary>
        public async static Task<WebService.WP_File> File_New(string code)
        {
            WebService.WP_File result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_File_NewAsync(code);
            }                                    
            return (result);
        }

        /// <summary>
        /// Sends the whole batch in one service call and returns the sequence the service sends
        /// back, not the caller's items.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_File>> File_Add(System.Collections.Generic.IEnumerable<WebService.WP_File> items)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_File> result = new System.Collections.Generic.List<WebService.WP_File>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                // GetClient() is evaluated before items.ToArray(), so a null items throws
                // ArgumentNullException inside the using block and the client is still disposed.
                // An empty sequence goes out as an empty array.
                result = await client.GetClient().PreferencesManager_File_AddAsync(items.ToArray());
            }                                    
            return (result);
        }

        /// <summary>
        /// Works like File_Add but calls the update operation. The returned sequence comes from the
        /// service, so callers should use it rather than assume their own objects were changed.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_File>> File_Update(System.Collections.Generic.IEnumerable<WebService.WP_File> items)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_File> result = new System.Collections.Generic.List<WebService.WP_File>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                // ToArray enumerates the caller's sequence exactly once here, so a lazily built
                // sequence is run a single time per update.
                result = await client.GetClient().PreferencesManager_File_UpdateAsync(items.ToArray());
            }                                    
            return (result);
        }

        /// <summary>
        /// Recycle, restore and delete each forward a single int file id and return no value. A
        /// completed task is the only signal of success, and service failures surface as exceptions
        /// when the task is awaited.
        /// </summary>
        public async static Task File_Recycle(int id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_File_RecycleAsync(id);
            }                                    
        }

        /// <summary>
        /// Forwards the id to the restore operation; any precondition, such as the file having been
        /// recycled before, is checked by the service, not here.
        /// </summary>
        public async static Task File_Restore(int id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_File_RestoreAsync(id);
            }                        
        }

        /// <summary>
        /// Forwards the id to the delete operation with no confirmation or check on this side.
        /// </summary>
        public async static Task File_Delete(int id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_File_DeleteAsync(id);
            }                        
        }

        /// <summary>
        /// Passes fileId, sofId and the import options straight through and returns the per-item
        /// results the service produces.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<ISpreadsheetImportResult>> File_Import(int fileId, int sofId, WebService.WP_ImportOptions options)
        {
            System.Collections.Generic.IEnumerable<ISpreadsheetImportResult> result = new System.Collections.Generic.List<ISpreadsheetImportResult>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                // The options object is sent as given; no defaults are filled in and no null check
                // is made here.
                result = await client.GetClient().PreferencesManager_File_ImportAsync(fileId, sofId, options);
            }                        
            return (result);
        }

        /// <summary>
        /// Returns the export as raw bytes rather than text, so callers can write it straight to a
        /// file or stream.
        /// </summary>
        public async static Task<byte[]> File_Export(int fileId, WP_ExportOptions options)
        {
            byte[] result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                // The service answers with Base64 text, which is decoded here before the client is
                // disposed. Text that is not valid Base64 raises FormatException; for example, the
                // text "AQID" would decode to the three bytes 1, 2, 3.
                result = Convert.FromBase64String(await client.GetClient().PreferencesManager_File_ExportAsync(fileId, options));
            }
            return (result);

        }

        /// <summary>
        /// Same decode path as File_Export but takes no options, so its content depends only on
        /// fileId and the service.
        /// </summary>
        public async static Task<byte[]> File_Spreadsheet(int fileId)
        {
            byte[] result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                // Convert.FromBase64String throws ArgumentNullException if the service returns
                // null and FormatException for malformed text; both propagate to the caller.
                result = Convert.FromBase64String(await client.GetClient().PreferencesManager_File_SpreadsheetAsync(fileId));
            }
            return result;

        }

        /// <summary>
        /// Returns the int the service reports for the copy operation; this method does not
        /// interpret or check it.
        /// </summary>
        public async static Task<int> File_Copy(int fileId, WP_CopyOptions options)
        {
            int result = 0;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_File_CopyAsync(fileId, options);
            }                        
            return (result);
        }

        /// <summary>
        /// Passes studentCode through unchanged and returns the service's file sequence as is;
        /// matching rules live on the service side.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_File>> File_FindStudent(string studentCode)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_File> result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_File_FindStudentAsync(studentCode);
            }
            return (result);
        }
        /// <summary>
        /// Returns directly from inside the using block. The awaited value is produced before
        /// disposal runs, so the client stays open for the whole call.
        /// </summary>
        public async static Task<EditState> GetEditStateForFile(int fileId)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {                
                return await client.GetClient().PreferencesManager_GetEditStateForFileAsync(fileId);
            }
        }

        /// <summary>
        /// Returns the user ids the service lists for the file, in the order the service gives
        /// them.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<int>> GetFileUsers(int fileId)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                return await client.GetClient().PreferencesManager_File_GetFileUsersAsync(fileId);
            }
        }
        /// <summary>
        /// The userIds array is sent as given, with no de-duplication or null check. Whether it
        /// replaces or extends the existing list is up to the service.
        /// </summary>
        public async static Task SetFileUsers(int fileId, int[] userIds)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_File_SetFileUsersAsync(fileId, userIds);
            }
        }


        /// <summary>
        /// Counts students within a single file, so the id selects the scope of the count.
        /// </summary>
        public async static Task<int> Student_Count(int fileId)
        {
            int result = 0;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Student_CountAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Lists students for one file; the placeholder empty list is always replaced by the
        /// service result.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WP_Student>> Student_List(int fileId)
        {
            System.Collections.Generic.IEnumerable<WP_Student> result = new System.Collections.Generic.List<WP_Student>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Student_ListAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Fetches one student by its int id, while the student recycle, restore and delete methods
        /// below take long ids.
        /// </summary>
        public async static Task<WP_Student> Student_Get(int itemId)
        {
            WP_Student result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Student_GetAsync(itemId);
            }                        
            return (result);
        }

        /// <summary>
        /// Unlike the update methods, the id sequence is passed on as an IEnumerable without
        /// ToArray. It is enumerated wherever the service proxy reads it, not here.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WP_Student>> Student_Import(int studentGroupId, System.Collections.Generic.IEnumerable<int> studentIds)
        {
            System.Collections.Generic.IEnumerable<WP_Student> result = new System.Collections.Generic.List<WP_Student>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Student_ImportAsync(studentGroupId, studentIds);
            }                        
            return (result);
        }

        /// <summary>
        /// Sends the changed students in one batch and returns the service's copies.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WP_Student>> Student_Update(System.Collections.Generic.IEnumerable<WP_Student> items)
        {
            System.Collections.Generic.IEnumerable<WP_Student> result = new System.Collections.Generic.List<WP_Student>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                // ToArray materialises the sequence before the call, so changes to the caller's
                // collection after this point are not sent.
                result = await client.GetClient().PreferencesManager_Student_UpdateAsync(items.ToArray());
            }                                    
            return (result);
        }

        /// <summary>
        /// Sends one receipt for the student with the long id and returns the receipt object the
        /// service sends back, which may carry fields the service has filled in.
        /// </summary>
        public async static Task<WebService.WP_Receipt> AddReceipt(long studentId, WebService.WP_Receipt receipt)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                return await client.GetClient().PreferencesManager_Student_ReceiptAsync(studentId, receipt);
            }
        }

        /// <summary>
        /// Forwards only the receipt id, with no payload; the confirmation details come from state
        /// already held by the service.
        /// </summary>
        public async static Task SetStudentConfirmation(long receiptId)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Student_ConfirmationAsync(receiptId);
            }
        }


        /// <summary>
        /// Reads the parent confirmations held for a receipt; nothing is cached, so each call goes
        /// back to the service.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_ParentConfirmation>> GetConfirmations(long receiptId)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                return await client.GetClient().PreferencesManager_Student_GetConfirmationsAsync(receiptId);
            }
        }

        /// <summary>
        /// The confirmations sequence is passed through without ToArray. The returned sequence
        /// reflects the service's stored state after the update.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_ParentConfirmation>> UpdateConfirmations(long receiptId, System.Collections.Generic.IEnumerable<WebService.WP_ParentConfirmation> confirmations)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                return await client.GetClient().PreferencesManager_Student_ConfirmationsAsync(receiptId, confirmations);
            }
        }

        /// <summary>
        /// Student recycle, restore and delete take long ids, unlike the file ones, and the id is
        /// forwarded unchanged to the matching operation.
        /// </summary>
        public async static Task Student_Recycle(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Student_RecycleAsync(id);
            }                                    
        }

        /// <summary>
        /// Restore is a separate service operation from recycle; this side does not check which
        /// state the student is in.
        /// </summary>
        public async static Task Student_Restore(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Student_RestoreAsync(id);
            }                        
        }

        /// <summary>
        /// Forwards the id to the delete operation with no check or confirmation on this side.
        /// </summary>
        public async static Task Student_Delete(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Student_DeleteAsync(id);
            }                        
        }

        /// <summary>
        /// Takes an int receiptId although the other receipt methods use long. The HtmlPackage
        /// content is forwarded as given, and the task completes when the service call returns.
        /// </summary>
        public async static Task EmailConfirmations(int receiptId, HtmlPackage content)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_EmailConfirmationsAsync(receiptId, content);
            }
        }


        /// <summary>
        /// Counts subjects within one file.
        /// </summary>
        public async static Task<int> Subject_Count(int fileId)
        {
            int result = 0;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Subject_CountAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Lists the subjects of one file as the service returns them.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WP_Subject>> Subject_List(int fileId)
        {
            System.Collections.Generic.IEnumerable<WP_Subject> result = new System.Collections.Generic.List<WP_Subject>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Subject_ListAsync(fileId);
            }                        
            return (result);
        }
        
        /// <summary>
        /// Takes fileId first and sends items without ToArray, unlike Group_Add, Stream_Add and
        /// Rule_Add, which take items first and convert them to an array.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WP_Subject>> Subject_Add(int fileId, System.Collections.Generic.IEnumerable<WP_Subject> items)
        {
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                return await client.GetClient().PreferencesManager_SubjectAddAsync(fileId, items);
            }
        }

        /// <summary>
        /// Fetches one subject by its int id.
        /// </summary>
        public async static Task<WP_Subject> Subject_Get(int itemId)
        {
            WP_Subject result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Subject_GetAsync(itemId);
            }                        
            return (result);
        }

        /// <summary>
        /// Unlike File_New, Group_New and Stream_New, this also needs the fileId, which is passed
        /// through with the code.
        /// </summary>
        public async static Task<WP_Subject> Subject_New(int fileId, string code)
        {
            WP_Subject result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Subject_NewAsync(fileId, code);
            }                                    
            return (result);
        }

        /// <summary>
        /// Batch update; the returned sequence comes from the service rather than being the
        /// caller's items.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WP_Subject>> Subject_Update(System.Collections.Generic.IEnumerable<WP_Subject> items)
        {
            System.Collections.Generic.IEnumerable<WP_Subject> result = new System.Collections.Generic.List<WP_Subject>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Subject_UpdateAsync(items.ToArray());
            }                                    
            return (result);
        }

        /// <summary>
        /// Subject recycle, restore and delete forward a long id and return no value.
        /// </summary>
        public async static Task Subject_Recycle(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Subject_RecycleAsync(id);
            }                                    
        }

        /// <summary>
        /// Forwards the id to the subject restore operation unchanged.
        /// </summary>
        public async static Task Subject_Restore(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Subject_RestoreAsync(id);
            }              
        }

        /// <summary>
        /// Forwards the id to the subject delete operation unchanged.
        /// </summary>
        public async static Task Subject_Delete(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Subject_DeleteAsync(id);
            }              
        }

        /// <summary>
        /// The group id and subject id sequence are forwarded as given; the ids are not converted
        /// to an array here.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WP_Subject>> Subject_Import(int studentGroupId, System.Collections.Generic.IEnumerable<int> subjectIds)        
        {
            System.Collections.Generic.IEnumerable<WP_Subject> result = new System.Collections.Generic.List<WP_Subject>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Subject_ImportAsync(studentGroupId, subjectIds);
            }                        
            return (result);
        }
        
        /// <summary>
        /// Same shape as File_Import but takes no options object, so only fileId and sofId reach
        /// the service.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<ISpreadsheetImportResult>> File_Import_CompletedSubjects(int fileId, int sofId)
        {
            System.Collections.Generic.IEnumerable<ISpreadsheetImportResult> result = new System.Collections.Generic.List<ISpreadsheetImportResult>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_File_Import_CompletedSubjectsAsync(fileId, sofId);
            }                        
            return (result);
        }



        /// <summary>
        /// Counts groups within one file.
        /// </summary>
        public async static Task<int> Group_Count(int fileId)
        {
            int result = 0;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Group_CountAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Lists the groups of one file.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Group>> Group_List(int fileId)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Group> result = new System.Collections.Generic.List<WebService.WP_Group>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Group_ListAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Fetches one group by its int id.
        /// </summary>
        public async static Task<WebService.WP_Group> Group_Get(int itemId)
        {
            WebService.WP_Group result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Group_GetAsync(itemId);
            }                        
            return (result);
        }

        /// <summary>
        /// Builds a group from a code alone; no file id is involved at this step.
        /// </summary>
        public async static Task<WebService.WP_Group> Group_New(string code)
        {
            WebService.WP_Group result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Group_NewAsync(code);
            }                                    
            return (result);
        }

        /// <summary>
        /// Parameters arrive as (items, fileId) but the service expects (fileId, items), so the
        /// call reverses them. Stream_Add and Rule_Add follow the same pattern.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Group>> Group_Add(System.Collections.Generic.IEnumerable<WebService.WP_Group> items, int fileId )
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Group> result = new System.Collections.Generic.List<WebService.WP_Group>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                // The file id goes first here; swapping these arguments would not compile, because
                // the service takes the id first and the items second.
                result = await client.GetClient().PreferencesManager_Group_AddAsync(fileId, items.ToArray());                
            }                                    
            return (result);
        }

        /// <summary>
        /// Batch update of groups with no file id, so the groups themselves must identify what they
        /// belong to.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Group>> Group_Update(System.Collections.Generic.IEnumerable<WebService.WP_Group> items)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Group> result = new System.Collections.Generic.List<WebService.WP_Group>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Group_UpdateAsync(items.ToArray());
            }                                    
            return (result);
        }

        /// <summary>
        /// Passes the group id and copy options through and returns the int the service reports,
        /// without interpreting it.
        /// </summary>
        public async static Task<int> Group_Copy(int groupId, WebService.WP_GroupCopyOptions options)
        {
            int result = 0;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Group_CopyAsync(groupId, options);
            }                        
            return (result);
        }

        /// <summary>
        /// Group recycle, restore and delete forward a long id and return no value.
        /// </summary>
        public async static Task Group_Recycle(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Group_RecycleAsync(id);
            }                                    
        }

        /// <summary>
        /// Forwards the id to the group restore operation unchanged.
        /// </summary>
        public async static Task Group_Restore(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Group_RestoreAsync(id);
            }              
        }

        /// <summary>
        /// Forwards the id to the group delete operation unchanged.
        /// </summary>
        public async static Task Group_Delete(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Group_DeleteAsync(id);
            }              
        }

        /// <summary>
        /// Counts streams within one file.
        /// </summary>
        public async static Task<int> Stream_Count(int fileId)
        {
            int result = 0;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Stream_CountAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Lists the streams of one file.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Stream>> Stream_List(int fileId)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Stream> result = new System.Collections.Generic.List<WebService.WP_Stream>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Stream_ListAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Fetches one stream by its int id.
        /// </summary>
        public async static Task<WebService.WP_Stream> Stream_Get(int itemId)
        {
            WebService.WP_Stream result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Stream_GetAsync(itemId);
            }                        
            return (result);
        }

        /// <summary>
        /// Builds a stream from a code alone, like Group_New.
        /// </summary>
        public async static Task<WebService.WP_Stream> Stream_New(string code)
        {
            WebService.WP_Stream result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Stream_NewAsync(code);
            }            
            return (result);
        }

        /// <summary>
        /// As with Group_Add, the caller passes items first and the service call receives fileId
        /// first.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Stream>> Stream_Add(System.Collections.Generic.IEnumerable<WebService.WP_Stream> items, int fileId)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Stream> result = new System.Collections.Generic.List<WebService.WP_Stream>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Stream_AddAsync(fileId, items.ToArray());
            }            
            return (result);
        }

        /// <summary>
        /// Batch update of streams; the returned sequence comes from the service.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Stream>> Stream_Update(System.Collections.Generic.IEnumerable<WebService.WP_Stream> items)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Stream> result = new System.Collections.Generic.List<WebService.WP_Stream>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Stream_UpdateAsync(items.ToArray());
            }            
            return (result);
        }

        /// <summary>
        /// Stream recycle, restore and delete forward a long id and return no value.
        /// </summary>
        public async static Task Stream_Recycle(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Stream_RecycleAsync(id);
            }           
        }

        /// <summary>
        /// Forwards the id to the stream restore operation unchanged.
        /// </summary>
        public async static Task Stream_Restore(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Stream_RestoreAsync(id);
            }           
        }

        /// <summary>
        /// Forwards the id to the stream delete operation unchanged.
        /// </summary>
        public async static Task Stream_Delete(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Stream_DeleteAsync(id);
            }           
        }

        /// <summary>
        /// Counts rules within one file.
        /// </summary>
        public async static Task<int> Rule_Count(int fileId)
        {
            int result = 0;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Rule_CountAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Lists the rules of one file.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Rule>> Rule_List(int fileId)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Rule> result = new System.Collections.Generic.List<WebService.WP_Rule>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Rule_ListAsync(fileId);
            }                        
            return (result);
        }

        /// <summary>
        /// Fetches one rule by its int id.
        /// </summary>
        public async static Task<WebService.WP_Rule> Rule_Get(int itemId)
        {
            WebService.WP_Rule result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Rule_GetAsync(itemId);
            }                        
            return (result);
        }

        /// <summary>
        /// Builds a rule from a name rather than a code; the name is passed through unchanged.
        /// </summary>
        public async static Task<WebService.WP_Rule> Rule_New(string name)
        {
            WebService.WP_Rule result;
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Rule_NewAsync(name);
            }               
            return (result);
        }

        /// <summary>
        /// As with Group_Add, the parameters arrive as (items, fileId) and are passed to the
        /// service as (fileId, items).
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Rule>> Rule_Add(System.Collections.Generic.IEnumerable<WebService.WP_Rule> items, int fileId)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Rule> result = new System.Collections.Generic.List<WebService.WP_Rule>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                result = await client.GetClient().PreferencesManager_Rule_AddAsync(fileId, items.ToArray());
            }            
            return (result);
        }

        /// <summary>
        /// The only method here that retries. Every path either assigns result from the service and
        /// breaks out, or throws, so the placeholder empty list is never returned.
        /// </summary>
        public async static Task<System.Collections.Generic.IEnumerable<WebService.WP_Rule>> Rule_Update(System.Collections.Generic.IEnumerable<WebService.WP_Rule> items)
        {
            System.Collections.Generic.IEnumerable<WebService.WP_Rule> result = new System.Collections.Generic.List<WebService.WP_Rule>();
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                // Sometimes this service calls fails so we need to retry for up to 5 tries.
                int retryAttempts = 5;
                // Trace: if attempts at counter 0 and 1 fail and the one at counter 2 succeeds,
                // result holds the third response and the break ends the loop. If all attempts at
                // counter 0 to 4 fail, the throw fires at counter 4.
                for (int counter = 0; counter < retryAttempts; counter++)
                {
                    try {
                        // GetClient() and items.ToArray() are evaluated again on every attempt.
                        // The same service client object is reused across attempts, and a lazily
                        // built sequence is enumerated once per attempt, so it must yield the same
                        // items each time.
                        result = await client.GetClient().PreferencesManager_Rule_UpdateAsync(items.ToArray());
                        // Leaving the loop right after a success stops a rule update that has
                        // already been accepted from being sent again.
                        break;
                    }
                    catch (ZenvaFen.Security.Errors.TDSFailureException ex)
                    {
                        // With retryAttempts at 5 the test is counter >= 4. Failures at counter 0
                        // to 3 are swallowed and the loop tries again at once with no delay, while
                        // the failure at counter 4 is wrapped in a new Exception whose
                        // InnerException is that last TDSFailureException. Any other exception
                        // type is not caught and leaves on the first attempt.
                        if (counter >= retryAttempts - 1) throw new Exception("Error updating rules", ex);
                    }
                }
            }            
            // Reached only after a successful attempt, so result always holds the service's
            // response here.
            return (result);
        }

        /// <summary>
        /// Rule recycle, restore and delete forward a long id once, with none of the retrying used
        /// by Rule_Update.
        /// </summary>
        public async static Task Rule_Recycle(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Rule_RecycleAsync(id);
            }           
        }

        /// <summary>
        /// Forwards the id to the rule restore operation unchanged.
        /// </summary>
        public async static Task Rule_Restore(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Rule_RestoreAsync(id);
            }            
        }

        /// <summary>
        /// Forwards the id to the rule delete operation unchanged; a failure surfaces to the caller
        /// on the first attempt.
        /// </summary>
        public async static Task Rule_Delete(long id)
        {            
            using (var client = new WebService.ServicesClient<WebService.PreferencesManagerClient>())
            {
                await client.GetClient().PreferencesManager_Rule_DeleteAsync(id);
            }          
        }

    }

}
