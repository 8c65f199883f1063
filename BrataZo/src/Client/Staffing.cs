/*
 * Exposes the remote staffing service as static async methods grouped by entity: files, faculties,
 * teachers, subjects, classes, constraints and year levels. Each method opens its own
 * ServicesClient<StaffingClient>, awaits one operation on GetClient(), and disposes the client
 * before handing the result back. Because the class holds no fields, no state is shared between
 * calls at this level. Count and List methods outside the file group are scoped by a fileId, while
 * the single-item Get, Recycle, Restore and Delete methods take one item id. New methods ask the
 * service for an object built from a code, name or value. Add and Update methods send a sequence
 * and return the service's sequence, and Export methods also decode a Base64 reply into bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BrataZo;
using BrataZo.Services;

namespace BrataZo.Client
{
    /// <summary>
    /// Every member follows the same shape: build a client in a using block, await exactly one call
    /// on GetClient(), and let the using dispose the client before the method returns. No exception
    /// is caught, so failures from construction, from the remote call or from disposal surface to
    /// the caller through the returned Task.
    /// </summary>
    public class Staffing
    {
        #region ST_File

        /// <summary>
        /// 取得檔案的數量，預設自動刪除的檔案將不會列出，這些檔案可以經由恢復指令回復檔案
        /// </summary>
        /// <returns></returns>
        public static async Task<int> File_Count()
        {
            int r = 0;
            // The client lives only for this one call. It is disposed when the awaited operation
            // completes, whether it succeeds or throws, so a caller keeps only the returned int
            // and never the client object.
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The number comes straight from the service and is not filtered or adjusted here,
                // so which files are counted is decided entirely on the service side.
                r = await client.GetClient().Staffing_File_CountAsync();
            }
            return r;
        }

        /// <summary>
        /// 取得檔案的清單，預設自動刪除的檔案將不會列出，這些檔案可以經由恢復指令回復檔案
        /// 預設依序按照時間由新至舊排列
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_File>> File_List()
        {
            // An empty array is the starting value. When the call completes, r is replaced by the
            // service's sequence as is, so callers get the service's contents and order with no
            // re-sorting in this wrapper.
            IEnumerable<ST_File> r = new ST_File[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                r = await client.GetClient().Staffing_File_ListAsync();
            }
            return r;
        }

        /// <summary>
        /// 取得檔案
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<ST_File> File_Get(int itemId)
        {
            // r is declared without a value. Definite assignment still holds because every path
            // that reaches the return goes through the awaited assignment, and an exception skips
            // the return altogether.
            ST_File r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                r = await client.GetClient().Staffing_File_GetAsync(itemId);
            }
            return r;
        }

        /// <summary>
        /// 宣告檔案
        /// </summary>
        /// <returns></returns>
        public static async Task<ST_File> File_New(string code)
        {
            // Only a code string is sent and no file id is involved. The returned object comes
            // from the service rather than being built locally, and this method does not add it
            // anywhere; File_Add is the separate call that sends items to be added.
            ST_File r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                r = await client.GetClient().Staffing_File_NewAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 新增檔案
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_File>> File_Add(IEnumerable<ST_File> items)
        {
            IEnumerable<ST_File> r = new ST_File[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // ToArray materializes the caller's sequence once, before it is sent. A lazy query
                // is therefore evaluated at this point, and an empty sequence is sent as a
                // zero-length array. A null sequence makes ToArray throw ArgumentNullException
                // inside the using, so the client is still disposed.
                r = await client.GetClient().Staffing_File_AddAsync(items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 更新檔案
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_File>> File_Update(IEnumerable<ST_File> items)
        {
            IEnumerable<ST_File> r = new ST_File[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The caller's sequence is only read, through ToArray. The method returns the
                // sequence the service sends back, which is a separate object from the input the
                // caller passed in.
                r = await client.GetClient().Staffing_File_UpdateAsync(items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 回收檔案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task File_Recycle(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // No result comes back. Completion of the Task only means the service call
                // finished without throwing, and the id is forwarded unchanged with no range
                // check.
                await client.GetClient().Staffing_File_RecycleAsync(id);
            }
        }


        /// <summary>
        /// 回復檔案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task File_Restore(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Restore mirrors Recycle: it takes the same kind of id and returns nothing. This
                // wrapper does not check whether the id was recycled first, so any such rule is
                // enforced by the service, if at all.
                await client.GetClient().Staffing_File_RestoreAsync(id);
            }
        }


        /// <summary>
        /// 刪除檔案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task File_Delete(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Delete is a separate service operation from Recycle, and this wrapper does not
                // require a prior Recycle call. Any ordering between the two is left to the
                // service.
                await client.GetClient().Staffing_File_DeleteAsync(id);
            }
        }



        /// <summary>
        /// 複製檔案
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static async Task<int> File_Copy(int fileId, string name)
        {
            // The method starts from -1. When the call completes, that value is replaced by
            // whatever int the service returns, which this wrapper passes back without
            // interpreting it.
            int r = -1;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // fileId and name are forwarded in that order, and name is not checked for null or
                // empty before it is sent.
                r = await client.GetClient().Staffing_File_CopyAsync(fileId, name);
            }
            return r;
        }


        /// <summary>
        /// 從 TDF 匯入檔案
        /// 合併按照科目 / 班級 / 教師 / 節課排列
        /// 排課按照科目 / 班級 / 教師 / 節課 / 序號排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static async Task<ST_ImportLog> File_ImportTDF(int fileId, ST_ImportOptions options)
        {
            // A fresh ST_ImportLog is created first, but this method never fills it in. It is
            // overwritten by the log the service returns once the import call completes.
            ST_ImportLog r = new ST_ImportLog();
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // options is forwarded as given; the wrapper reads none of its fields and makes no
                // null check before sending.
                r = await client.GetClient().Staffing_File_ImportTDFAsync(fileId, options);
            }
            return r;   
        }


        /// <summary>
        /// 從 SOF 匯入檔案
        /// 合併按照科目 / 班級 / 教師 / 節課排列
        /// 排課按照科目 / 班級 / 教師 / 節課 / 序號排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static async Task<ST_ImportLog> File_ImportSOF(int fileId, ST_ImportOptions options)
        {
            ST_ImportLog r = new ST_ImportLog();
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This import follows the same path as the TDF import, and only the service
                // operation differs. fileId identifies the file being imported into, with options
                // passed through untouched.
                r = await client.GetClient().Staffing_File_ImportSOFAsync(fileId, options);
            }
            return r;
        }


        /// <summary>
        /// 從 ST 匯入檔案
        /// 合併按照科目 / 班級 / 教師 / 節課排列
        /// 排課按照科目 / 班級 / 教師 / 節課 / 序號排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static async Task<ST_ImportLog> File_ImportST(int fileId, ST_ImportOptions options)
        {
            ST_ImportLog r = new ST_ImportLog();
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This is the third import variant with an identical flow. Because all three share
                // the same signature, calling the wrong one compiles without complaint, so the
                // method name is the only thing that selects the source format.
                r = await client.GetClient().Staffing_File_ImportSTAsync(fileId, options);
            }
            return r;
        }


        /// <summary>
        /// 將檔案匯出成 Excel 二進位資料
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<byte[]> File_ExportXls(int fileId)
        {
            // The method starts from a zero-length array, which the decoded bytes replace once the
            // call completes.
            byte[] r = new byte[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The service replies with a Base64 string, which is decoded to raw bytes before
                // the client is disposed. Every 4 Base64 characters decode to 3 bytes, minus one
                // byte per trailing '=' character, so a 4000-character reply with no padding
                // yields 3000 bytes. A malformed reply makes Convert.FromBase64String throw
                // FormatException, and no bytes are returned.
                r = Convert.FromBase64String(await client.GetClient().Staffing_File_ExportXlsAsync(fileId));
            }
            return r;
        }
        

        /// <summary>
        /// 將檔案匯出成 json 二進位資料
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<byte[]> File_ExportJson(int fileId)
        {
            byte[] r = new byte[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The decoded result is raw bytes, not text. A caller that wants the JSON as a
                // string must apply an encoding itself.
                r = Convert.FromBase64String(await client.GetClient().Staffing_File_ExportJsonAsync(fileId));
            }
            return r;
        }

        /// <summary>
        /// 將檔案匯出成 TD 二進位資料
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="tdfId"></param>
        /// <returns></returns>
        public static async Task<byte[]> File_ExportTD(int fileId, int tdfId)
        {
            byte[] r = new byte[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // tdfId is sent alongside fileId, both unchanged, and the Base64 reply is decoded
                // exactly as in the other exports. The two ids are both ints, so swapping them
                // compiles silently.
                r = Convert.FromBase64String(await client.GetClient().Staffing_File_ExportTDAsync(fileId, tdfId));
            }
            return r;
        }


        /// <summary>
        /// 將檔案匯出成 SO 二進位資料
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="sofId"></param>
        /// <returns></returns>
        public static async Task<byte[]> File_ExportSO(int fileId, int sofId)
        {
            byte[] r = new byte[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // sofId takes the place of tdfId, and the rest of the flow, including the Base64
                // decode and its FormatException on a bad reply, is the same as in the TD export.
                r = Convert.FromBase64String(await client.GetClient().Staffing_File_ExportSOAsync(fileId, sofId));
            }
            return r;
        }


        /// <summary>
        /// 重設檔案數據已經建立的權重
        /// 檔案數據進行分析和修改時必需呼叫此指令重新設定產生的硬/軟限制
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task File_ResetGenerated(int fileId)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // No method in this class calls this after an Update, Import or Add, so it runs
                // only when a caller invokes it. The Task carries no result, so success is
                // signalled only by the absence of an exception.
                await client.GetClient().Staffing_File_ResetGeneratedAsync(fileId);
            }
        }


        /// <summary>
        /// 清除檔案中不必要的排課資料
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<ST_Bundle> File_Bundle(int fileId)
        {
            ST_Bundle r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The ST_Bundle the service produces for fileId is passed back unchanged. This
                // wrapper inspects nothing in it.
                r = await client.GetClient().Staffing_File_BundleAsync(fileId);
            }
            return r;
        }

        #endregion




        #region ST_Faculty

        /// <summary>
        /// 取得某檔組的數量，預設自動刪除的項目將不會列出
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<int> Faculty_Count(int fileId)
        {
            int r = 0;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Unlike File_Count, which takes no argument, this count is scoped to the fileId
                // given, and the value is returned as the service reports it.
                r = await client.GetClient().Staffing_Faculty_CountAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得指定檔組的清單，預設自動刪除的檔組將不會列出
        /// 預設依序按照序號按序排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Faculty>> Faculty_List(int fileId)
        {
            IEnumerable<ST_Faculty> r = new ST_Faculty[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The list is limited to the fileId given. The order the caller sees is the
                // service's order, since nothing here sorts the result.
                r = await client.GetClient().Staffing_Faculty_ListAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得檔組單位
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<ST_Faculty> Faculty_Get(int itemId)
        {
            ST_Faculty r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                r = await client.GetClient().Staffing_Faculty_GetAsync(itemId);
            }
            return r;
        }

        /// <summary>
        /// 宣告檔組單位
        /// </summary>
        /// <returns></returns>
        public static async Task<ST_Faculty> Faculty_New(string code)
        {
            ST_Faculty r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Faculty_New takes only a code and no fileId. The object it returns is tied to a
                // file only later, when it is passed to Faculty_Add together with a fileId.
                r = await client.GetClient().Staffing_Faculty_NewAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 新增檔組單位
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Faculty>> Faculty_Add(IEnumerable<ST_Faculty> items, int fileId)
        {
            IEnumerable<ST_Faculty> r = new ST_Faculty[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The public signature takes (items, fileId), but the service call takes (fileId,
                // items). This wrapper swaps the order, so changes must keep both sides
                // consistent.
                r = await client.GetClient().Staffing_Faculty_AddAsync(fileId, items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 更新檔組單位
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Faculty>> Faculty_Update(IEnumerable<ST_Faculty> items)
        {
            IEnumerable<ST_Faculty> r = new ST_Faculty[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Updates carry no fileId; the items themselves are sent as an array, and the
                // service's returned sequence is handed back in place of the initial empty array.
                r = await client.GetClient().Staffing_Faculty_UpdateAsync(items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 回收檔組單位
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Faculty_Recycle(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The id is forwarded unchanged, and completion with no exception is the only
                // success signal this method gives.
                await client.GetClient().Staffing_Faculty_RecycleAsync(id);
            }
        }


        /// <summary>
        /// 回復檔組單位
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Faculty_Restore(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                await client.GetClient().Staffing_Faculty_RestoreAsync(id);
            }
        }


        /// <summary>
        /// 刪除檔組單位
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Faculty_Delete(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Faculty deletion follows the same single-id pattern as the file, teacher,
                // subject, class and constraint deletes, with no result returned.
                await client.GetClient().Staffing_Faculty_DeleteAsync(id);
            }
        }



        #endregion


        #region ST_Teacher

        /// <summary>
        /// 取得某檔組中的教師數量，預設自動刪除的項目將不會列出
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<int> Teacher_Count(int fileId)
        {
            int r = 0;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The count is per fileId and returned exactly as the service reports it, with no
                // local adjustment.
                r = await client.GetClient().Staffing_Teacher_CountAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得指定檔案教師 FacultyOrder 排序的清單，預設自動刪除的檔組將不會列出，如有需求可依下列方式排序
        /// items.OrderByDescending(x => x.FacultyOrder).ThenBy(x => x.Order).ToArray()
        /// 預設依序按照 FacultyOrder 按序排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Teacher>> Teacher_List(int fileId)
        {
            IEnumerable<ST_Teacher> r = new ST_Teacher[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The returned teachers are in the service's order. Any different ordering must be
                // applied by the caller to the returned sequence, because this wrapper applies
                // none.
                r = await client.GetClient().Staffing_Teacher_ListAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得教師
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<ST_Teacher> Teacher_Get(int itemId)
        {
            ST_Teacher r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This is a single-item fetch by itemId with no caching, so each call makes a
                // fresh service round trip through a new client.
                r = await client.GetClient().Staffing_Teacher_GetAsync(itemId);
            }
            return r;
        }

        /// <summary>
        /// 宣告教師
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static async Task<ST_Teacher> Teacher_New(string code)
        {
            ST_Teacher r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Teacher_New takes a code and returns the service's ST_Teacher. As with the other
                // New methods, nothing is added until Teacher_Add is called with a fileId.
                r = await client.GetClient().Staffing_Teacher_NewAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 宣告教師檔組
        /// </summary>
        /// <returns></returns>
        public static async Task<ST_TeacherFaculty> Teacher_NewFaculty(string code)
        {
            ST_TeacherFaculty r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This returns an ST_TeacherFaculty, a different type from the ST_Faculty returned
                // by Faculty_New, so the two results are not interchangeable.
                r = await client.GetClient().Staffing_Teacher_NewFacultyAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 新增教師
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Teacher>> Teacher_Add(IEnumerable<ST_Teacher> items, int fileId)
        {
            IEnumerable<ST_Teacher> r = new ST_Teacher[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // As in Faculty_Add, the caller's (items, fileId) order becomes (fileId, array)
                // for the service. The sequence is materialized once by ToArray before sending.
                r = await client.GetClient().Staffing_Teacher_AddAsync(fileId, items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 更新教師
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Teacher>> Teacher_Update(IEnumerable<ST_Teacher> items)
        {
            IEnumerable<ST_Teacher> r = new ST_Teacher[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Teacher_Update and TeacherOrder_Update both accept teacher sequences but call
                // different service operations. Which fields each one applies is decided by the
                // service, not by this wrapper.
                r = await client.GetClient().Staffing_Teacher_UpdateAsync(items.ToArray());
            }
            return r;
        }


        /// <summary>
        /// 更新教師順序
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Teacher>> TeacherOrder_Update(IEnumerable<ST_Teacher> items)
        {
            IEnumerable<ST_Teacher> r = new ST_Teacher[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This sends the full teacher objects, not just order values. The caller must pass
                // items already carrying the order values it wants, because nothing is computed
                // here.
                r = await client.GetClient().Staffing_TeacherOrder_UpdateAsync(items.ToArray());
            }
            return r;
        }


        /// <summary>
        /// 刪除教師全日排課
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task Teacher_RemoveAllStaffing(IEnumerable<ST_Teacher> items, int fileId)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // fileId is sent first, followed by the materialized teacher array, and no result
                // comes back. An empty sequence is still sent as a zero-length array rather than
                // skipped.
                await client.GetClient().Staffing_Teacher_RemoveAllStaffingAsync(fileId, items.ToArray());
            }
        }



        /// <summary>
        /// 回收教師
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Teacher_Recycle(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This recycles one teacher by id, forwarded unchanged, with no result.
                await client.GetClient().Staffing_Teacher_RecycleAsync(id);
            }
        }


        /// <summary>
        /// 回復教師
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Teacher_Restore(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Restore takes the same id type as Recycle and returns nothing. The wrapper keeps
                // no record of what was recycled.
                await client.GetClient().Staffing_Teacher_RestoreAsync(id);
            }
        }


        /// <summary>
        /// 刪除教師
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Teacher_Delete(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This is a separate operation from Recycle, with no prior-recycle check in this
                // wrapper.
                await client.GetClient().Staffing_Teacher_DeleteAsync(id);
            }
        }

        #endregion


        #region ST_Subject

        /// <summary>
        /// 取得某檔案中的科目數量，預設自動刪除的項目將不會列出
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<int> Subject_Count(int fileId)
        {
            int r = 0;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Subjects are counted per fileId, and the service's number is returned unchanged.
                r = await client.GetClient().Staffing_Subject_CountAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得指定的科目 FacultyOrder 排序的清單，預設自動刪除的科目將不會列出
        /// 以確保在改變科目檔組時教師仍能與檔組排序一起排序
        /// 預設依序按照 FacultyOrder 按序排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Subject>> Subject_List(int fileId)
        {
            IEnumerable<ST_Subject> r = new ST_Subject[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The sequence is returned in the service's order; the wrapper does no sorting or
                // filtering.
                r = await client.GetClient().Staffing_Subject_ListAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得科目
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<ST_Subject> Subject_Get(int itemId)
        {
            ST_Subject r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This fetches a single subject by itemId. If the call throws, the exception
                // propagates after the client is disposed.
                r = await client.GetClient().Staffing_Subject_GetAsync(itemId);
            }
            return r;
        }

        /// <summary>
        /// 宣告科目
        /// </summary>
        /// <returns></returns>
        public static async Task<ST_Subject> Subject_New(string code)
        {
            ST_Subject r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Only a code is sent. The service builds the ST_Subject, and nothing is added
                // until Subject_Add is called.
                r = await client.GetClient().Staffing_Subject_NewAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 宣告檔組
        /// </summary>
        /// <returns></returns>
        public static async Task<ST_SubjectFaculty> Subject_NewFaculty(string code)
        {
            ST_SubjectFaculty r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This returns an ST_SubjectFaculty, distinct from both ST_Faculty and
                // ST_TeacherFaculty, and it is built from a code alone.
                r = await client.GetClient().Staffing_Subject_NewFacultyAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 新增科目
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Subject>> Subject_Add(IEnumerable<ST_Subject> items, int fileId)
        {
            IEnumerable<ST_Subject> r = new ST_Subject[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The parameter order is swapped for the service, with fileId first and then the
                // materialized array, matching the other Add methods that take a fileId.
                r = await client.GetClient().Staffing_Subject_AddAsync(fileId, items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 更新科目
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Subject>> Subject_Update(IEnumerable<ST_Subject> items)
        {
            IEnumerable<ST_Subject> r = new ST_Subject[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This is a general subject update. The order-specific operation is
                // SubjectOrder_Update, which sends the same item type to a different service call.
                r = await client.GetClient().Staffing_Subject_UpdateAsync(items.ToArray());
            }
            return r;
        }


        /// <summary>
        /// 更新科目順序
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Subject>> SubjectOrder_Update(IEnumerable<ST_Subject> items)
        {
            IEnumerable<ST_Subject> r = new ST_Subject[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The full subject objects are sent, so order values must already be set on the
                // items by the caller. The service's returned sequence is passed back as is.
                r = await client.GetClient().Staffing_SubjectOrder_UpdateAsync(items.ToArray());
            }
            return r;
        }



        /// <summary>
        /// 回收科目
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Subject_Recycle(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This recycles one subject by id, forwarded unchanged, with no result.
                await client.GetClient().Staffing_Subject_RecycleAsync(id);
            }
        }


        /// <summary>
        /// 回復科目
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Subject_Restore(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This restores one subject by id, with no result.
                await client.GetClient().Staffing_Subject_RestoreAsync(id);
            }
        }


        /// <summary>
        /// 刪除科目
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Subject_Delete(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Subject deletion follows the same single-id pattern as the other regions.
                await client.GetClient().Staffing_Subject_DeleteAsync(id);
            }
        }


        #endregion


        #region ST_Class

        /// <summary>
        /// 取得某檔組中的班級數量，預設自動刪除的項目將不會列出
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<int> Class_Count(int fileId)
        {
            int r = 0;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Classes are counted per fileId, and the service's value is returned unchanged.
                r = await client.GetClient().Staffing_Class_CountAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得指定檔案的班級 FacultyOrder 排序的清單，預設自動刪除的檔組將不會列出，如有需求可依下列方式排序
        /// items.OrderByDescending(x => x.FacultyOrder).ThenBy(x => x.Order).ToArray()
        /// 預設依序按照 FacultyOrder 按序排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Class>> Class_List(int fileId)
        {
            IEnumerable<ST_Class> r = new ST_Class[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The classes are in the service's order; any re-sorting happens in caller code on
                // the returned sequence.
                r = await client.GetClient().Staffing_Class_ListAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得班級
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<ST_Class> Class_Get(int itemId)
        {
            ST_Class r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This fetches one class by itemId through a fresh client.
                r = await client.GetClient().Staffing_Class_GetAsync(itemId);
            }
            return r;
        }

        /// <summary>
        /// 宣告班級
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static async Task<ST_Class> Class_New(string code)
        {
            ST_Class r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Only a code is sent; the returned ST_Class comes from the service and is not
                // attached to any file here.
                r = await client.GetClient().Staffing_Class_NewAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 新增班級
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Class>> Class_Add(IEnumerable<ST_Class> items, int fileId)
        {
            IEnumerable<ST_Class> r = new ST_Class[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The caller's (items, fileId) becomes (fileId, array) for the service, and
                // ToArray throws on a null sequence before anything is sent.
                r = await client.GetClient().Staffing_Class_AddAsync(fileId, items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 更新班級
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Class>> Class_Update(IEnumerable<ST_Class> items)
        {
            IEnumerable<ST_Class> r = new ST_Class[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // No fileId is sent; the items alone are passed as an array and the service's
                // sequence is returned.
                r = await client.GetClient().Staffing_Class_UpdateAsync(items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 回收班級
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Class_Recycle(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This recycles one class by id, with no result.
                await client.GetClient().Staffing_Class_RecycleAsync(id);
            }
        }


        /// <summary>
        /// 回復班級
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Class_Restore(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This restores one class by id, with no result.
                await client.GetClient().Staffing_Class_RestoreAsync(id);
            }
        }


        /// <summary>
        /// 刪除班級
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Class_Delete(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Class deletion follows the same single-id pattern as the other regions.
                await client.GetClient().Staffing_Class_DeleteAsync(id);
            }
        }

        #endregion



        #region ST_Constraint

        /// <summary>
        /// 取得某檔組中的節課限制數量，預設自動刪除的項目將不會列出
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<int> Constraint_Count(int fileId)
        {
            int r = 0;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Constraints are counted per fileId, and the value comes back unchanged.
                r = await client.GetClient().Staffing_Constraint_CountAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得指定檔案節課限制的清單，預設自動刪除的檔組將不會列出
        /// 預設依序按照時間由新至舊排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Constraint>> Constraint_List(int fileId)
        {
            IEnumerable<ST_Constraint> r = new ST_Constraint[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This returns every constraint the service lists for fileId. Use
                // Constraint_ListForType to restrict the list to one ConstriantType.
                r = await client.GetClient().Staffing_Constraint_ListAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得指定檔案節課限制的清單，指定條件，預設自動刪除的檔組將不會列出
        /// 預設依序按照時間由新至舊排列
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Constraint>> Constraint_ListForType(int fileId, ConstriantType type)
        {
            IEnumerable<ST_Constraint> r = new ST_Constraint[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The service operation here is named Staffing_GetST_Constraint_ListForTypeAsync,
                // unlike the Staffing_<Entity>_<Action>Async pattern of the other calls. fileId
                // and type are forwarded in that order.
                r = await client.GetClient().Staffing_GetST_Constraint_ListForTypeAsync(fileId, type);
            }
            return r;
        }
        

        /// <summary>
        /// 取得節課限制
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<ST_Constraint> Constraint_Get(int itemId)
        {
            ST_Constraint r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This fetches one constraint by itemId through a fresh client.
                r = await client.GetClient().Staffing_Constraint_GetAsync(itemId);
            }
            return r;
        }

        /// <summary>
        /// 宣告一個節課限制
        /// </summary>
        /// <returns></returns>
        public static async Task<ST_Constraint> Constraint_New(string name)
        {
            ST_Constraint r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This New method takes a name rather than a code, and the returned ST_Constraint
                // comes from the service.
                r = await client.GetClient().Staffing_Constraint_NewAsync(name);
            }
            return r;
        }

        /// <summary>
        /// 宣告一個節課限制的班級
        /// </summary>
        /// <returns></returns>
        public static async Task<ConstraintClass> Constraint_NewClass(string code)
        {
            ConstraintClass r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This returns a ConstraintClass built by the service from a code. It has its own
                // type, separate from ST_Class.
                r = await client.GetClient().Staffing_Constraint_NewClassAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 宣告一個節課限制的節次
        /// </summary>
        /// <param name="split"></param>
        /// <returns></returns>
        public static async Task<ConstraintSplit> Constraint_NewSplit(double split)
        {
            ConstraintSplit r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The double is forwarded with no rounding or range check, so a value such as 1.5
                // reaches the service as 1.5.
                r = await client.GetClient().Staffing_Constraint_NewSplitAsync(split);
            }
            return r;
        }

        /// <summary>
        /// 新增節課限制
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Constraint>> Constraint_Add(IEnumerable<ST_Constraint> items, int fileId)
        {
            IEnumerable<ST_Constraint> r = new ST_Constraint[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // fileId is sent first, followed by the materialized array, reversing the public
                // parameter order as in the other Add methods.
                r = await client.GetClient().Staffing_Constraint_AddAsync(fileId, items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 匯入節課限制
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="currentFileId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static async Task<int> Constraint_Import(int fileId, int currentFileId, ConstriantType type)
        {
            int r = 0;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // fileId, currentFileId and type are forwarded in that order. Because both ids are
                // ints, swapping them compiles silently. The returned int is passed back without
                // interpretation.
                r = await client.GetClient().Staffing_Constraint_ImportAsync(fileId, currentFileId, type);
            }
            return r;
        }

        /// <summary>
        /// 更新節課限制
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_Constraint>> Constraint_Update(IEnumerable<ST_Constraint> items)
        {
            IEnumerable<ST_Constraint> r = new ST_Constraint[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The items are sent as an array, and the service's sequence replaces the initial
                // empty array.
                r = await client.GetClient().Staffing_Constraint_UpdateAsync(items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 回收節課限制
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Constraint_Recycle(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This recycles one constraint by id, with no result.
                await client.GetClient().Staffing_Constraint_RecycleAsync(id);
            }
        }


        /// <summary>
        /// 回復節課限制
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Constraint_Restore(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This restores one constraint by id, with no result.
                await client.GetClient().Staffing_Constraint_RestoreAsync(id);
            }
        }


        /// <summary>
        /// 刪除節課限制
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task Constraint_Delete(int id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This deletes a single constraint by id. For removing every constraint of one
                // type in a file, Constraint_DeleteForType is the separate call.
                await client.GetClient().Staffing_Constraint_DeleteAsync(id);
            }
        }


        /// <summary>
        /// 刪除某檔案某類型的所有節課限制
        /// </summary>
        /// <param name="type"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task Constraint_DeleteForType(ConstriantType type, int fileId)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Unlike most methods here, this one takes type before fileId, and that order is
                // kept for the service call. Callers must follow this order and not assume fileId
                // comes first.
                await client.GetClient().Staffing_Constraint_DeleteForTypeAsync(type, fileId);
            }
        }


        /// <summary>
        /// 轉檔 ST_Constraint 為之後統一的 ST_Constraint
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task ConvertST_Constraint(int fileId)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This runs once per fileId with no result. Any conversion outcome is visible only
                // through later List or Get calls.
                await client.GetClient().Staffing_ConvertST_ConstraintAsync(fileId);
            }
        }



        #endregion


        #region ST_YearLevel

        /// <summary>
        /// 取得某檔組中的年段數量，預設自動刪除的項目將不會列出
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<int> YearLevel_Count(int fileId)
        {
            int r = 0;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Year levels are counted per fileId, and the service's value is returned
                // unchanged.
                r = await client.GetClient().Staffing_YearLevel_CountAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得指定檔案年段的清單[依序號排序]，預設自動刪除的檔組將不會列出
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_YearLevel>> YearLevel_List(int fileId)
        {
            IEnumerable<ST_YearLevel> r = new ST_YearLevel[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This returns the service's sequence in the service's order; the wrapper applies
                // no ordering of its own.
                r = await client.GetClient().Staffing_YearLevel_ListAsync(fileId);
            }
            return r;
        }

        /// <summary>
        /// 取得年段
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<ST_YearLevel> YearLevel_Get(int itemId)
        {
            ST_YearLevel r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This fetches one year level by itemId through a fresh client.
                r = await client.GetClient().Staffing_YearLevel_GetAsync(itemId);
            }
            return r;
        }

        /// <summary>
        /// 宣告年段
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static async Task<ST_YearLevel> YearLevel_New(string code)
        {
            ST_YearLevel r;
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // Only a code is sent; the service builds the ST_YearLevel, and it is added only
                // through YearLevel_Add.
                r = await client.GetClient().Staffing_YearLevel_NewAsync(code);
            }
            return r;
        }

        /// <summary>
        /// 新增年段
        /// </summary>
        /// <param name="items"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_YearLevel>> YearLevel_Add(IEnumerable<ST_YearLevel> items, int fileId)
        {
            IEnumerable<ST_YearLevel> r = new ST_YearLevel[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // fileId is sent first, followed by the materialized array, reversing the public
                // (items, fileId) order.
                r = await client.GetClient().Staffing_YearLevel_AddAsync(fileId, items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 更新年段
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<ST_YearLevel>> YearLevel_Update(IEnumerable<ST_YearLevel> items)
        {
            IEnumerable<ST_YearLevel> r = new ST_YearLevel[0];
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // The items are sent as an array with no fileId, and the service's returned
                // sequence is handed back.
                r = await client.GetClient().Staffing_YearLevel_UpdateAsync(items.ToArray());
            }
            return r;
        }

        /// <summary>
        /// 回收年段
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task YearLevel_Recycle(long id)
        {
            // The year-level Recycle, Restore and Delete methods take a long id, unlike the int
            // ids used by the other regions, and pass it to the service unchanged.
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                await client.GetClient().Staffing_YearLevel_RecycleAsync(id);
            }
        }


        /// <summary>
        /// 回復年段
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task YearLevel_Restore(long id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This restores one year level by its long id, with no result.
                await client.GetClient().Staffing_YearLevel_RestoreAsync(id);
            }
        }


        /// <summary>
        /// 刪除年段
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task YearLevel_Delete(long id)
        {
            using (ServicesClient<StaffingClient> client = new ServicesClient<StaffingClient>())
            {
                // This deletes one year level by its long id. Completion without an exception is
                // the only success signal.
                await client.GetClient().Staffing_YearLevel_DeleteAsync(id);
            }
        }

        #endregion
    }
}
