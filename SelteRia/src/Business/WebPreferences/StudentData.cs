/*
 * Reads web-preference student records from the primary database for a requestor. Each method
 * first awaits an access check, then opens its own context, which is disposed when its using block
 * ends. The count and the first list select rows by file, while the second list selects by record
 * ID and loads fewer related rows. All three skip rows whose linked student is deleted or
 * archived.
 */
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using SelteRia.Configuration;
using static SelteRia.Business.DataAccessSecurity;

namespace SelteRia.Business.WebPreferences
{
    public partial class StudentData
    {
        /// <summary>
        /// Counts rows in the file whose own RecycledOn is empty and whose student is neither
        /// deleted nor archived; the list methods test the student's RecycledOn instead.
        /// </summary>
        public static async Task<int> GetWP_StudentCount(int fileId, int requestorId)
        {
            await CheckWPFileAccess(fileId, requestorId);

            // A fresh context per call means nothing tracked here outlives the method.
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                return await ctx.WP_Students
                        .Include(a => a.Student)
                        .CountAsync(a => a.WP_FileID == fileId && !a.RecycledOn.HasValue
                            && !a.Student.IsDeleted && !a.Student.IsArchived);
            }
        }

        /// <summary>
        /// Loads each matching student of the file with addresses, emails, phone numbers, contacts'
        /// emails, linked users, and receipts with their preferences and parent confirmations, then
        /// projects each row through LoadModel.
        /// </summary>
        public static async Task<IEnumerable<WP_Student>> GetWP_Student_List(int fileId, bool notRecycled, int requestorId, Filter filters = null)
        {
            await CheckWPFileAccess(fileId, requestorId);

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                WP_Student[] result;

                // The whole file is read and materialised before any filter is applied, so the
                // cost grows with file size whatever the filter keeps.
                result = await ctx.WP_Students
                            .Include(a => a.Student.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                            .Include(a => a.Student.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                            .Include(a => a.Student.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                            .Include(a => a.Student.Person).ThenInclude(a => a.Contacts).ThenInclude(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                            .Include(a => a.WP_Receipts).ThenInclude(a => a.WP_Preferences)
                            .Include(a => a.WP_Receipts).ThenInclude(a => a.WP_ParentConfirmations)
                            .Include(a => a.Student.Person).ThenInclude(a => a.Users)
                            .Where(a => a.WP_FileID == fileId && !a.Student.RecycledOn.HasValue && !a.Student.IsDeleted && !a.Student.IsArchived)
                            .Select(WP_Student.LoadModel)
                            .ToArrayAsync();

                // A filter keeps only the students whose fields it accepts.
                return filters == null ? result : result.Where(filters.Evaluate).ToArray();
            }
        }

        /// <summary>
        /// Selects by WP_Student ID rather than by file; an empty array matches nothing and yields
        /// an empty result.
        /// </summary>
        public static async Task<IEnumerable<WP_Student>> GetWP_Student_List(long[] studentIds, bool notRecycled, int requestorId)
        {
            await CheckWPStudentAccess(studentIds, requestorId);

            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
            {
                WP_Student[] result;

                // Unlike the file-based list, this query loads neither receipts nor users.
                result = await ctx.WP_Students
                            .Include(a => a.Student.Person).ThenInclude(a => a.PersonAddresses).ThenInclude(a => a.Address)
                            .Include(a => a.Student.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                            .Include(a => a.Student.Person).ThenInclude(a => a.PersonNumbers).ThenInclude(a => a.Number)
                            .Include(a => a.Student.Person).ThenInclude(a => a.Contacts).ThenInclude(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                            .Where(a => studentIds.Contains(a.ID) && !a.Student.RecycledOn.HasValue && !a.Student.IsDeleted && !a.Student.IsArchived)
                            .Select(WP_Student.LoadModel).ToArrayAsync();

                return result;
            }
        }
    }
}
