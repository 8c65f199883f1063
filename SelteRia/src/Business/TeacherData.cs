/*
 * Reads teachers through a TDSContext, either one by ID or all those linked to a school. Each
 * method first awaits a DataAccessSecurity check for the requestor, then opens its own context. It
 * queries the teacher's person with email addresses, addresses, numbers and users, maps rows
 * through Teacher.Projection, and runs the query before the context is disposed. The active and
 * archived lists differ only in the IsArchived test, and recycled or deleted teachers are left out
 * of every query.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.Model;

namespace SelteRia.Business;

public partial class TeacherData
{
    /// <summary>
    /// Returns null when no teacher with this ID passes the filter, including one that exists but
    /// is archived, deleted or has a RecycledOn value.
    /// </summary>
    public static async Task<Teacher?> GetTeacher(int teacherId, int requestorId)
    {
        // check that requestor has permissions on teacher
        await DataAccessSecurity.CheckTeacherAccess(teacherId, requestorId);

        using TDSContext ctx = new();

        return await ctx.Teachers
            .Where(a => a.TeacherID == teacherId
                && !a.RecycledOn.HasValue
                && !a.IsDeleted
                && !a.IsArchived)
            .Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
            .Include(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
            .Include(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
            .Include(a => a.Person).ThenInclude(a => a.Users)
            .Select(Teacher.Projection)
            .FirstOrDefaultAsync();

    }  // end of method 

    public static async Task<IEnumerable<Teacher>> GetTeacherList(int schoolId, int requestorId)
    {
        // Access is checked against the school, not against each teacher, and the query below is
        // built only after this call completes.
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using TDSContext ctx = new();

        // Starts from SchoolTeachers link rows, so teachers are found through their link to the
        // school.
        var query = ctx.SchoolTeachers
            .Include(a => a.Teacher).ThenInclude(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
            .Include(a => a.Teacher).ThenInclude(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
            .Include(a => a.Teacher).ThenInclude(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
            .Include(a => a.Teacher).ThenInclude(a => a.Person).ThenInclude(a => a.Users)
            .Where(a => a.SchoolID == schoolId
                && !a.Teacher.RecycledOn.HasValue
                && !a.Teacher.IsDeleted
                && !a.Teacher.IsArchived)
            .Select(a => a.Teacher)
            .Select(Teacher.Projection);

        // The array is built here while ctx is still open, because a query returned unexecuted
        // would be tied to a disposed context.
        return await query.ToArrayAsync();

    }  // end of method 

    public static async Task<IEnumerable<Teacher>> GetTeacherArchives(int schoolId, int requestorId)
    {
        await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

        using TDSContext ctx = new();

        // Same shape as GetTeacherList except that IsArchived must be true; recycled and deleted
        // teachers stay hidden even when archived.
        var query = ctx.SchoolTeachers
            .Include(a => a.Teacher).ThenInclude(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
            .Include(a => a.Teacher).ThenInclude(a => a.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
            .Include(a => a.Teacher).ThenInclude(a => a.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
            .Include(a => a.Teacher).ThenInclude(a => a.Person).ThenInclude(a => a.Users)
            .Where(a => a.SchoolID == schoolId
                && !a.Teacher.RecycledOn.HasValue
                && !a.Teacher.IsDeleted
                && a.Teacher.IsArchived)
            .Select(a => a.Teacher)
            .Select(Teacher.Projection);

        return await query.ToArrayAsync();

    }  // end of method 

} // end of class TeacherData
