using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using SelteRia.SortingAndFiltering;

namespace SelteRia.Business
{
    internal static class SchoolListExtensions
    {
        /// <summary>
        /// Applies the school list filter and sort (written for the school table's ID, Name,
        /// ExpiryMonth and Status) to schools read from the sign-in database; either may be null.
        /// </summary>
        public static async Task<IEnumerable<TDS_School>> ProcessFilterAndSort(this IQueryable<TDS_School> query, SchoolFilter filter, SchoolSort sort)
        {
            var rows = (await query.ToArrayAsync()).ToDictionary(a => new DBData.Primary.Model.School() { ID = a.ID, Name = a.Name, ExpiryMonth = a.ExpiryMonth, Status = a.Status });
            IQueryable<DBData.Primary.Model.School> schools = rows.Keys.AsQueryable();
            if (filter != null) schools = filter.GenerateFilteredQuery(schools);
            if (sort != null) schools = sort.GenerateSortedQuery(schools);
            return schools.Select(a => rows[a]).ToArray();
        }
    }
}
