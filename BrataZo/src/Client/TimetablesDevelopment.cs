/*
 * Wraps a generated remote client with one static async method per timetable-development
 * operation. The operations are grouped by entity, such as files, days, periods, rooms, teachers,
 * subjects, classes, courses, fields, yard duty and settings. Each method opens its own
 * ServicesClient in a using block, awaits one call on GetClient(), and disposes the client once
 * that call has finished, so the methods share no state and need no particular calling order.
 * Apart from files, entities are listed and added per file id, while get, update and delete work
 * on single records or their ids. Results and exceptions from the service pass back unchanged,
 * since nothing here checks or catches them.
 */
using System.Collections.Generic;

using System.Linq;

using System.Threading.Tasks;

using BrataZo.Services;



namespace BrataZo.Client;

/// <summary>
/// Declares only static methods and no fields, so nothing is kept between calls. Two calls running
/// at once each build their own client and never touch each other's state.
/// </summary>
public class TimetablesDevelopment {

    #region File Services

    /// <summary>
    /// Unlike every other list method here, this one takes no file id, so its request is not scoped
    /// to any one file.
    /// </summary>
    public static async Task<IEnumerable<TT_File>> File_List() {

        IEnumerable<TT_File> result;

        // Awaiting inside the using block keeps the client alive until the response has arrived.
        // Returning the task without awaiting it would dispose the client while the request was
        // still running.
        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_File_ListAsync();

        }

        return result;

    }



    /// <summary>
    /// Forwards the id unchanged and returns whatever the service answers. What an unknown id
    /// yields is left to the service, as no check is made on the result.
    /// </summary>
    public static async Task<TT_File> File_Get(int itemId) {

        TT_File result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_File_GetAsync(itemId);

        }



        return result;

    }



    /// <summary>
    /// Builds a TT_File from a code string alone. Unlike Teacher_New and Subject_New, no file id is
    /// sent with it.
    /// </summary>
    public static async Task<TT_File> File_New(string code) {

        TT_File result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_File_NewAsync(code);

        }



        return result;

    }



    /// <summary>
    /// The only add method that sends no file id; every other add method passes one ahead of the
    /// items.
    /// </summary>
    public static async Task<IEnumerable<TT_File>> File_Add(IEnumerable<TT_File> items) {

        IEnumerable<TT_File> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            // ToArray enumerates the sequence once, just before the request, so a lazy query runs
            // here and later changes to its source do not alter what was sent. A null items
            // argument throws ArgumentNullException inside the using block, and the client is
            // still disposed.
            result = await client.GetClient().TimetablesDevelopment_File_AddAsync(items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// The returned items are read from the service response, not taken from the collection passed
    /// in.
    /// </summary>
    public static async Task<IEnumerable<TT_File>> File_Update(IEnumerable<TT_File> items) {

        IEnumerable<TT_File> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_File_UpdateAsync(items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// Files alone offer recycle and restore besides delete. These three take an int id, where the
    /// delete methods of every other entity take a long.
    /// </summary>
    public static async Task File_Recycle(int id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_File_RecycleAsync(id);

        }

    }



    /// <summary>
    /// Returns a bare Task, so success shows only as the awaited call completing; a failure
    /// reported by the client surfaces as an exception from the await.
    /// </summary>
    public static async Task File_Restore(int id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_File_RestoreAsync(id);

        }

    }



    /// <summary>
    /// Calls a delete operation separate from File_Recycle. This wrapper neither recycles first nor
    /// checks the file's state before sending the id.
    /// </summary>
    public static async Task File_Delete(int id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_File_DeleteAsync(id);

        }

    }



    #endregion



    #region Day Services

    /// <summary>
    /// Lists the days of one file. fileId goes through unchecked, so a zero or negative value
    /// reaches the service as it is.
    /// </summary>
    public static async Task<IEnumerable<TT_Day>> Day_List(int fileId) {

        IEnumerable<TT_Day> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Day_ListAsync(fileId);

        }



        return result;

    }



    /// <summary>
    /// Fetches one day by its own id, with no file id. It takes an int while Day_Delete takes a
    /// long, so ids above int.MaxValue can be passed to delete but not to get.
    /// </summary>
    public static async Task<TT_Day> Day_Get(int itemId) {

        TT_Day result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Day_GetAsync(itemId);

        }



        return result;

    }



    /// <summary>
    /// Sends only the code; within the day methods, the file id enters only through Day_List and
    /// Day_Add.
    /// </summary>
    public static async Task<TT_Day> Day_New(string code) {

        TT_Day result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Day_NewAsync(code);

        }



        return result;

    }



    /// <summary>
    /// The parameters are (items, fileId), but the service call takes fileId first. Every add
    /// method in this class that has a file id keeps that same reversal, so new ones should follow
    /// it.
    /// </summary>
    public static async Task<IEnumerable<TT_Day>> Day_Add(IEnumerable<TT_Day> items, int fileId) {

        IEnumerable<TT_Day> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Day_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// Sends every item in one request and passes no file id, unlike Day_Add.
    /// </summary>
    public static async Task<IEnumerable<TT_Day>> Day_Update(IEnumerable<TT_Day> items) {

        IEnumerable<TT_Day> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Day_UpdateAsync(items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// Takes a long id, wider than the int taken by Day_Get.
    /// </summary>
    public static async Task Day_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Day_DeleteAsync(id);

        }

    }



    #endregion



    #region Period Services

    /// <summary>
    /// Follows the same one-client, one-call pattern as the day methods, here for the periods of
    /// the given file.
    /// </summary>
    public static async Task<IEnumerable<TT_Period>> Period_List(int fileId) {

        IEnumerable<TT_Period> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Period_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_Period> Period_Get(int itemId) {

        TT_Period result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Period_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_Period> Period_New(string code) {

        TT_Period result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Period_NewAsync(code);

        }



        return result;

    }



    /// <summary>
    /// For example, a List&lt;TT_Period&gt; of three periods with fileId 7 becomes a three-element
    /// array sent together with 7. The sequence returned is the one read from the response, not the
    /// list passed in.
    /// </summary>
    public static async Task<IEnumerable<TT_Period>> Period_Add(IEnumerable<TT_Period> items, int fileId) {

        IEnumerable<TT_Period> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Period_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Period>> Period_Update(IEnumerable<TT_Period> items) {

        IEnumerable<TT_Period> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Period_UpdateAsync(items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// Deletes a single period by its long id; no file id is needed or sent.
    /// </summary>
    public static async Task Period_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Period_DeleteAsync(id);

        }

    }



    #endregion



    #region Room Services

    public static async Task<IEnumerable<TT_Room>> Room_List(int fileId) {

        IEnumerable<TT_Room> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Room_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_Room> Room_Get(int itemId) {

        TT_Room result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Room_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_Room> Room_New(string code) {

        TT_Room result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Room_NewAsync(code);

        }



        return result;

    }



    /// <summary>
    /// As with the other add methods, an empty items sequence still makes the request, sending an
    /// empty array along with the file id.
    /// </summary>
    public static async Task<IEnumerable<TT_Room>> Room_Add(IEnumerable<TT_Room> items, int fileId) {

        IEnumerable<TT_Room> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Room_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Room>> Room_Update(IEnumerable<TT_Room> items) {

        IEnumerable<TT_Room> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Room_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task Room_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Room_DeleteAsync(id);

        }

    }

    #endregion



    #region Faculty Services

    /// <summary>
    /// Faculties here are an entity of their own, separate from the TT_TeacherFaculty and
    /// TT_SubjectFaculty values returned by Teacher_NewFaculty and Subject_NewFaculty.
    /// </summary>
    public static async Task<IEnumerable<TT_Faculty>> Faculty_List(int fileId) {

        IEnumerable<TT_Faculty> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Faculty_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_Faculty> Faculty_Get(int itemId) {

        TT_Faculty result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Faculty_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_Faculty> Faculty_New(string code) {

        TT_Faculty result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Faculty_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Faculty>> Faculty_Add(IEnumerable<TT_Faculty> items, int fileId) {

        IEnumerable<TT_Faculty> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Faculty_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Faculty>> Faculty_Update(IEnumerable<TT_Faculty> items) {

        IEnumerable<TT_Faculty> result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Faculty_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task Faculty_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Faculty_DeleteAsync(id);

        }

    }

    #endregion



    #region Teacher Services

    public static async Task<IEnumerable<TT_Teacher>> Teacher_List(int fileId) {

        // The empty collection is only a starting value. A completed await always overwrites it,
        // and a failed call leaves through its exception instead of returning the empty list.
        IEnumerable<TT_Teacher> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Teacher_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_Teacher> Teacher_Get(int itemId) {

        TT_Teacher result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Teacher_GetAsync(itemId);

        }



        return result;

    }



    /// <summary>
    /// One of three New methods that also send a file id, with Subject_New and AdditionalField_New.
    /// Here fileId comes first in both the wrapper and the service call.
    /// </summary>
    public static async Task<TT_Teacher> Teacher_New(int fileId, string code) {

        TT_Teacher result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Teacher_NewAsync(fileId, code);

        }



        return result;

    }



    /// <summary>
    /// Builds a TT_TeacherFaculty from the code alone. No teacher id or file id is sent, so this
    /// call links it to no teacher.
    /// </summary>
    public static async Task<TT_TeacherFaculty> Teacher_NewFaculty(string code) {

        TT_TeacherFaculty result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Teacher_NewFacultyAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Teacher>> Teacher_Add(IEnumerable<TT_Teacher> items, int fileId) {

        IEnumerable<TT_Teacher> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Teacher_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Teacher>> Teacher_Update(IEnumerable<TT_Teacher> items) {

        IEnumerable<TT_Teacher> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Teacher_UpdateAsync(items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// Calls a separate TeacherOrder operation that takes the same TT_Teacher array as
    /// Teacher_Update. Which of the two is called decides which server operation receives the
    /// changes.
    /// </summary>
    public static async Task<IEnumerable<TT_Teacher>> TeacherOrder_Update(IEnumerable<TT_Teacher> items) {

        IEnumerable<TT_Teacher> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_TeacherOrder_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task Teacher_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Teacher_DeleteAsync(id);

        }

    }

    #endregion



    #region Subject Services

    public static async Task<IEnumerable<TT_Subject>> Subject_List(int fileId) {

        IEnumerable<TT_Subject> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Subject_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_Subject> Subject_Get(int itemId) {

        TT_Subject result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Subject_GetAsync(itemId);

        }



        return result;

    }



    /// <summary>
    /// Mirrors Teacher_New: the file id goes ahead of the code in both the wrapper and the service
    /// call.
    /// </summary>
    public static async Task<TT_Subject> Subject_New(int fileId, string code) {

        TT_Subject result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Subject_NewAsync(fileId, code);

        }



        return result;

    }



    /// <summary>
    /// Like Teacher_NewFaculty, sends only the code and returns a TT_SubjectFaculty that this call
    /// attaches to no subject.
    /// </summary>
    public static async Task<TT_SubjectFaculty> Subject_NewFaculty(string code) {

        TT_SubjectFaculty result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Subject_NewFacultyAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Subject>> Subject_Add(IEnumerable<TT_Subject> items, int fileId) {

        IEnumerable<TT_Subject> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Subject_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Subject>> Subject_Update(IEnumerable<TT_Subject> items) {

        IEnumerable<TT_Subject> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Subject_UpdateAsync(items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// The subject counterpart of TeacherOrder_Update, sent to its own order operation rather than
    /// the general subject update.
    /// </summary>
    public static async Task<IEnumerable<TT_Subject>> SubjectOrder_Update(IEnumerable<TT_Subject> items) {

        IEnumerable<TT_Subject> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_SubjectOrder_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task Subject_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Subject_DeleteAsync(id);

        }

    }

    #endregion



    #region Year Level Services

    public static async Task<IEnumerable<TT_YearLevel>> YearLevel_List(int fileId) {

        IEnumerable<TT_YearLevel> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YearLevel_ListAsync(fileId);

        }



        return result;

    }



    /// <summary>
    /// Takes an int id while YearLevel_Delete takes a long, the same split seen for the other
    /// entities that have single-id get and delete.
    /// </summary>
    public static async Task<TT_YearLevel> YearLevel_Get(int itemId) {

        TT_YearLevel result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YearLevel_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_YearLevel> YearLevel_New(string code) {

        TT_YearLevel result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YearLevel_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_YearLevel>> YearLevel_Add(IEnumerable<TT_YearLevel> items, int fileId) {

        IEnumerable<TT_YearLevel> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YearLevel_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_YearLevel>> YearLevel_Update(IEnumerable<TT_YearLevel> items) {

        IEnumerable<TT_YearLevel> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YearLevel_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task YearLevel_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_YearLevel_DeleteAsync(id);

        }

    }

    #endregion



    #region Roll Class Services

    /// <summary>
    /// Roll classes are handled apart from roll class groups and multi roll class groups, each
    /// through its own set of operations.
    /// </summary>
    public static async Task<IEnumerable<TT_RollClass>> RollClass_List(int fileId) {

        IEnumerable<TT_RollClass> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClass_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_RollClass> RollClass_Get(int itemId) {

        TT_RollClass result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClass_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_RollClass> RollClass_New(string code) {

        TT_RollClass result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClass_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_RollClass>> RollClass_Add(IEnumerable<TT_RollClass> items, int fileId) {

        IEnumerable<TT_RollClass> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClass_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_RollClass>> RollClass_Update(IEnumerable<TT_RollClass> items) {

        IEnumerable<TT_RollClass> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClass_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task RollClass_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_RollClass_DeleteAsync(id);

        }

    }

    #endregion



    #region Class Services

    public static async Task<IEnumerable<TT_Class>> Class_List(int fileId) {

        IEnumerable<TT_Class> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Class_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_Class> Class_Get(int itemId) {

        TT_Class result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Class_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_Class> Class_New(string code) {

        TT_Class result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Class_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Class>> Class_Add(IEnumerable<TT_Class> items, int fileId) {

        IEnumerable<TT_Class> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Class_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Class>> Class_Update(IEnumerable<TT_Class> items) {

        IEnumerable<TT_Class> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Class_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task Class_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Class_DeleteAsync(id);

        }

    }

    #endregion



    #region Course Services

    public static async Task<IEnumerable<TT_Course>> Course_List(int fileId) {

        IEnumerable<TT_Course> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Course_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_Course> Course_Get(int itemId) {

        TT_Course result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Course_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_Course> Course_New(string code) {

        TT_Course result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Course_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Course>> Course_Add(IEnumerable<TT_Course> items, int fileId) {

        IEnumerable<TT_Course> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Course_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Course>> Course_Update(IEnumerable<TT_Course> items) {

        IEnumerable<TT_Course> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Course_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task Course_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Course_DeleteAsync(id);

        }

    }



    /// <summary>
    /// The only method here that takes fileId as a long. The (int) cast is unchecked unless the
    /// project enables checked arithmetic, so a value beyond int range wraps. For example,
    /// 2147483648 arrives as -2147483648 and 4294967303 as 7.
    /// </summary>
    public static async Task<TT_CourseClashBaseData> Course_ClashBaseData(long fileId) {

        // The new() value is replaced by the service result once the await completes. It is never
        // returned on failure, because the exception leaves the method first.
        TT_CourseClashBaseData result = new();



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Course_ClashBaseDataAsync((int)fileId);

        }



        return result;

    }

    #endregion



    #region Roll Class Group Services

    public static async Task<IEnumerable<TT_RollClassGroup>> RollClassGroup_List(int fileId) {

        IEnumerable<TT_RollClassGroup> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClassGroup_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_RollClassGroup> RollClassGroup_Get(int itemId) {

        TT_RollClassGroup result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClassGroup_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_RollClassGroup> RollClassGroup_New(string code) {

        TT_RollClassGroup result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClassGroup_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_RollClassGroup>> RollClassGroup_Add(IEnumerable<TT_RollClassGroup> items, int fileId) {

        IEnumerable<TT_RollClassGroup> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClassGroup_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_RollClassGroup>> RollClassGroup_Update(IEnumerable<TT_RollClassGroup> items) {

        IEnumerable<TT_RollClassGroup> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_RollClassGroup_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task RollClassGroup_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_RollClassGroup_DeleteAsync(id);

        }

    }

    #endregion



    #region Multi Roll Class Group Services

    public static async Task<IEnumerable<TT_MultiRollClassGroup>> MultiRollClassGroup_List(int fileId) {

        IEnumerable<TT_MultiRollClassGroup> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_MultiRollClassGroup_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_MultiRollClassGroup> MultiRollClassGroup_Get(int itemId) {

        TT_MultiRollClassGroup result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_MultiRollClassGroup_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_MultiRollClassGroup> MultiRollClassGroup_New(string code) {

        TT_MultiRollClassGroup result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_MultiRollClassGroup_NewAsync(code);

        }



        return result;

    }



    /// <summary>
    /// Same add shape as for single roll class groups: one array and the file id in a single
    /// request.
    /// </summary>
    public static async Task<IEnumerable<TT_MultiRollClassGroup>> MultiRollClassGroup_Add(IEnumerable<TT_MultiRollClassGroup> items, int fileId) {

        IEnumerable<TT_MultiRollClassGroup> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_MultiRollClassGroup_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_MultiRollClassGroup>> MultiRollClassGroup_Update(IEnumerable<TT_MultiRollClassGroup> items) {

        IEnumerable<TT_MultiRollClassGroup> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_MultiRollClassGroup_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task MultiRollClassGroup_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_MultiRollClassGroup_DeleteAsync(id);

        }

    }

    #endregion



    #region Meeting Services

    /// <summary>
    /// Meetings follow the standard list, get, new, add, update and delete set, and each of these
    /// opens and closes its own client.
    /// </summary>
    public static async Task<IEnumerable<TT_Meeting>> Meeting_List(int fileId) {

        IEnumerable<TT_Meeting> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Meeting_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_Meeting> Meeting_Get(int itemId) {

        TT_Meeting result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Meeting_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_Meeting> Meeting_New(string code) {

        TT_Meeting result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Meeting_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Meeting>> Meeting_Add(IEnumerable<TT_Meeting> items, int fileId) {

        IEnumerable<TT_Meeting> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Meeting_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Meeting>> Meeting_Update(IEnumerable<TT_Meeting> items) {

        IEnumerable<TT_Meeting> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_Meeting_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task Meeting_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Meeting_DeleteAsync(id);

        }

    }

    #endregion



    #region Additional Field Services

    /// <summary>
    /// Returns the int from the additional-field count operation for the file. The 0 start value is
    /// never returned by itself: a completed call overwrites it, and a failed call throws.
    /// </summary>
    public static async Task<int> Field_Count(int fileId) {

        int result = 0;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_AdditionalField_CountAsync(fileId);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Field>> AdditionalField_List(int fileId) {

        IEnumerable<TT_Field> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_AdditionalField_ListAsync(fileId);

        }



        return result;

    }



    /// <summary>
    /// Takes a type value before the file id and passes both through in the same order. What each
    /// type value selects is decided by the service, not checked here.
    /// </summary>
    public static async Task<IEnumerable<TT_FieldData>> AdditionalField_Data(int type, int fileId) {

        IEnumerable<TT_FieldData> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_AdditionalField_DataAsync(type, fileId);

        }



        return result;

    }



    public static async Task<TT_Field> AdditionalField_Get(int itemId) {

        TT_Field result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_AdditionalField_GetAsync(itemId);

        }



        return result;

    }



    /// <summary>
    /// The parameter order here is (code, fileId), the reverse of Teacher_New and Subject_New and
    /// of the service call it makes, which receives fileId first.
    /// </summary>
    public static async Task<TT_Field> AdditionalField_New(string code, int fileId) {

        TT_Field result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_AdditionalField_NewAsync(fileId, code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_Field>> AdditionalField_Add(IEnumerable<TT_Field> items, int fileId) {

        IEnumerable<TT_Field> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_AdditionalField_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// The only update method that also sends a file id, passed ahead of the items array.
    /// </summary>
    public static async Task<IEnumerable<TT_Field>> AdditionalField_Update(IEnumerable<TT_Field> items, int fileId) {

        IEnumerable<TT_Field> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_AdditionalField_UpdateAsync(fileId, items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// Already receives an array, so it is passed through without the ToArray step the other
    /// methods apply. A null array is forwarded to the client call as it is.
    /// </summary>
    public static async Task<IEnumerable<TT_FieldData>> AdditionalField_UpdateData(TT_FieldData[] data) {

        IEnumerable<TT_FieldData> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_AdditionalField_UpdateDataAsync(data);

        }



        return result;

    }



    /// <summary>
    /// Deletes one additional field by its long id, with no file id.
    /// </summary>
    public static async Task AdditionalField_Delete(long id) {

        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_AdditionalField_DeleteAsync(id);

        }

    }

    #endregion



    #region TeacherUnscheduledDuty Services

    /// <summary>
    /// Returns the int from a dedicated count operation rather than counting the items of
    /// TeacherUnscheduledDuty_List.
    /// </summary>
    public static async Task<int> TeacherUnscheduledDuty_Count(int fileId) {

        int result = 0;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_TeacherUnscheduledDuty_CountAsync(fileId);

        }



        return result;

    }



    /// <summary>
    /// Duties are typed as TT_Subject in both list and update, so they share the subject model
    /// rather than having a type of their own.
    /// </summary>
    public static async Task<IEnumerable<TT_Subject>> TeacherUnscheduledDuty_List(int fileId) {

        IEnumerable<TT_Subject> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_TeacherUnscheduledDuty_ListAsync(fileId);

        }



        return result;

    }



    /// <summary>
    /// Goes to the duty update operation, not to Subject_Update, even though the item type is the
    /// same TT_Subject.
    /// </summary>
    public static async Task<IEnumerable<TT_Subject>> TeacherUnscheduledDuty_Update(IEnumerable<TT_Subject> items) {

        IEnumerable<TT_Subject> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_TeacherUnscheduledDuty_UpdateAsync(items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// Removes one duty by its long id through the duty operation, separate from Subject_Delete.
    /// </summary>
    public static async Task TeacherUnscheduledDuty_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_TeacherUnscheduledDuty_DeleteAsync(id);

        }

    }

    #endregion



    #region Yard Duty Area Services

    /// <summary>
    /// Yard duty areas follow the per-file list and add pattern, with get, update and delete
    /// addressing records directly.
    /// </summary>
    public static async Task<IEnumerable<TT_YardDutyArea>> YardDutyArea_List(int fileId) {

        IEnumerable<TT_YardDutyArea> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutyArea_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_YardDutyArea> YardDutyArea_Get(int itemId) {

        TT_YardDutyArea result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutyArea_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_YardDutyArea> YardDutyArea_New(string code) {

        TT_YardDutyArea result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutyArea_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_YardDutyArea>> YardDutyArea_Add(IEnumerable<TT_YardDutyArea> items, int fileId) {

        IEnumerable<TT_YardDutyArea> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutyArea_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_YardDutyArea>> YardDutyArea_Update(IEnumerable<TT_YardDutyArea> items) {

        IEnumerable<TT_YardDutyArea> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutyArea_UpdateAsync(items.ToArray());

        }



        return result;

    }



    public static async Task YardDutyArea_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_YardDutyArea_DeleteAsync(id);

        }

    }

    #endregion

    

    #region Yard Duty Session Services

    public static async Task<IEnumerable<TT_YardDutySession>> YardDutySession_List(int fileId) {

        IEnumerable<TT_YardDutySession> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutySession_ListAsync(fileId);

        }



        return result;

    }



    public static async Task<TT_YardDutySession> YardDutySession_Get(int itemId) {

        TT_YardDutySession result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutySession_GetAsync(itemId);

        }



        return result;

    }



    public static async Task<TT_YardDutySession> YardDutySession_New(string code) {

        TT_YardDutySession result;



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutySession_NewAsync(code);

        }



        return result;

    }



    public static async Task<IEnumerable<TT_YardDutySession>> YardDutySession_Add(IEnumerable<TT_YardDutySession> items, int fileId) {

        IEnumerable<TT_YardDutySession> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutySession_AddAsync(fileId, items.ToArray());

        }



        return result;

    }



    public static async Task<IEnumerable<TT_YardDutySession>> YardDutySession_Update(IEnumerable<TT_YardDutySession> items) {

        IEnumerable<TT_YardDutySession> result = [];



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            result = await client.GetClient().TimetablesDevelopment_YardDutySession_UpdateAsync(items.ToArray());

        }



        return result;

    }



    /// <summary>
    /// Deletes by a sequence of long ids in one call, unlike the single-id delete methods. The
    /// sequence is handed on as given, without ToArray, so any enumeration of a lazy query happens
    /// inside the client call rather than here, and an empty sequence is still passed to the
    /// service.
    /// </summary>
    public static async Task YardDutySession_Delete(IEnumerable<long> ids) {

        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_YardDutySession_DeleteAsync(ids);

        }

    }

    #endregion



    #region Setting Services

    /// <summary>
    /// Returns straight from inside the using block. The await finishes before Dispose runs, so
    /// this behaves the same as the result-variable form used above.
    /// </summary>
    public static async Task<IEnumerable<TT_Setting>> Setting_List(int fileId) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            return await client.GetClient().TimetablesDevelopment_Setting_ListAsync(fileId);

        }

    }



    public static async Task<TT_Setting> Setting_Get(int itemId) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            return await client.GetClient().TimetablesDevelopment_Setting_GetAsync(itemId);

        }

    }



    public static async Task<TT_Setting> Setting_New(string code) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            return await client.GetClient().TimetablesDevelopment_Setting_NewAsync(code);

        }

    }



    /// <summary>
    /// Keeps the same (items, fileId) to (fileId, items) reversal as the other add methods, with
    /// the array built just before the request.
    /// </summary>
    public static async Task<IEnumerable<TT_Setting>> Setting_Add(IEnumerable<TT_Setting> items, int fileId) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            return await client.GetClient().TimetablesDevelopment_Setting_AddAsync(fileId, items.ToArray());

        }

    }



    public static async Task<IEnumerable<TT_Setting>> Setting_Update(IEnumerable<TT_Setting> items) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            return await client.GetClient().TimetablesDevelopment_Setting_UpdateAsync(items.ToArray());

        }

    }



    /// <summary>
    /// Deletes one setting by its long id; like the other single-id deletes, it returns no result
    /// and reports failure only through the awaited exception.
    /// </summary>
    public static async Task Setting_Delete(long id) {



        using (ServicesClient<TimetablesDevelopmentClient> client = new()) {

            await client.GetClient().TimetablesDevelopment_Setting_DeleteAsync(id);

        }

    }

    #endregion



}
