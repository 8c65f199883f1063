/*
 * Access checks for task email actions and task occurrences, each throwing
 * UnauthorizedAccessException when the requestor lacks access and returning normally otherwise. An
 * empty id list or an admin requestor skips the database query. Otherwise one query looks for any
 * requested record whose task's school is not among the requestor's schools, found through
 * SchoolPeople joined to Users; a single such record denies the whole batch.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Task = System.Threading.Tasks.Task;

namespace SelteRia.Business;

public partial class DataAccessSecurity
{
    /// <summary>
    /// Ids that match no email action never cause denial; only existing records outside the
    /// requestor's schools do.
    /// </summary>
    public static async Task CheckEmailActionAccess(IEnumerable<int> ids, int requestorId)
    {
        if (ids.Any())
        {
            if (!await AuthenticationData.CheckHasAdmin(requestorId))
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    // The school subquery sits inside the predicate, so EF Core translates the
                    // whole check into one database query.
                    if (await db.Tasks_EmailActions.Where(p => ids.Contains(p.ID) &&
                                                               !db.SchoolPeople.Join(db.Users,
                                                                       u => u.PersonID,
                                                                       v => v.PersonID,
                                                                       (u, v) => new { u, v })
                                                                   .Where(v => v.v.UserID == requestorId)
                                                                   .Select(u => u.u.SchoolID)
                                                                   .Contains(p.Task.SchoolID))
                            .AnyAsync())
                        throw new UnauthorizedAccessException($"You do not have access to the email actions {ArrayToString(ids)}");
                }
            }
        }
    }

    /// <summary>
    /// Wraps the single id in a one-element array and runs the batch check.
    /// </summary>
    public static async Task UserHasAccessToOccurrences(int id, int requestorId) => await UserHasAccessToOccurrences(new int[] { id }, requestorId);

    public static async Task UserHasAccessToOccurrences(IEnumerable<int> ids, int requestorId)
    {
        if (ids.Any())
        {
            var hasAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            // Example: a requestor linked to schools 1 and 2 who asks for occurrences in schools 1
            // and 3 is denied because of the school 3 occurrence.
            if (hasAdmin == false)
            {
                using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
                {
                    bool denied = await db.Tasks_Occurrences
                            .Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                join v in db.Users on u.PersonID equals v.PersonID
                                                                where v.UserID == requestorId
                                                                select u.SchoolID).Contains(p.Task.SchoolID))
                                .AnyAsync();
                    // The message lists every requested id, not only the denied ones.
                    if (denied)
                        throw new UnauthorizedAccessException($"You do not have access to the occurrences {ArrayToString(ids)}");
                }
            }
        }
    }
}
