/*
 * Reads archived duty records as pages or full lists, either for a calendar on a date or for one
 * archived teacher. Each method awaits an access check before opening its own primary TDSContext.
 * It then joins duty rows to the archives from GetValidArchives or to the archived teacher rows,
 * and orders them by duty ID so paging is stable. Each entity is wrapped in a model object before
 * the list is returned.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using System.Transactions;
using Microsoft.IdentityModel.Tokens;
using Org.BouncyCastle.Asn1.X509.Qualified;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public async Task<IEnumerable<TDS_UnscheduledDutiesArchive>> GetUnscheduledDuties(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // The access check is awaited before any context is created, so no query is built or
            // run until it completes.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            List<TDS_UnscheduledDutiesArchive> data = new List<TDS_UnscheduledDutiesArchive>();
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Page is zero-based: with page 2 and pageSize 20, Skip drops 40 ordered rows and
                // Take returns rows 41 to 60. The join keeps only duties whose Archive_TDID
                // matches an archive returned by GetValidArchives.
                IEnumerable<DBData.Primary.Model.Archive_UnscheduledDuty> boards = context.Archive_UnscheduledDuties
                    .Join(TDArchiveData.GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q }).OrderBy(p => p.p.ID).Select(p => p.p)
                    .Skip(page * pageSize).Take(pageSize);
                // Enumerating runs the query here, inside the using block, so the context is still
                // open while rows are read.
                foreach (var item in boards)
                {
                    data.Add(new TDS_UnscheduledDutiesArchive(item));
                }
            }
            return data;
        }
        public async Task<IEnumerable<TDS_YardDutiesArchive>> GetYardDutiesPaged(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            List<TDS_YardDutiesArchive> data = new List<TDS_YardDutiesArchive>();
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // ToArrayAsync loads the page asynchronously before the loop, unlike the lazily
                // enumerated queries in the other methods.
                var duties = await context.Archive_YardDuties
                    .Join(TDArchiveData.GetValidArchives(calendarId, date, context), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q }).OrderBy(p => p.p.ID).Select(p => p.p)
                    .Skip(page * pageSize).Take(pageSize)
                    .ToArrayAsync();

                foreach (var item in duties)
                {
                    data.Add(new TDS_YardDutiesArchive(item));
                }
            }
            return data;
        }
        public async Task<IEnumerable<TDS_YardDutiesArchive>> GetTeachersYardDuties(int userId, int teacherId)
        {
            List<TDS_YardDutiesArchive> data = new List<TDS_YardDutiesArchive>();
            await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The teacherId is matched against the archived teacher row's ID, not its
                // TeacherID, and every matching duty is returned with no paging.
                IEnumerable<DBData.Primary.Model.Archive_YardDuty> yardDuty = context.Archive_YardDuties.Join(context.Archive_Teachers, p => p.TeacherID, q => q.TeacherID, (p, q) => new { p, q })
                    .Where(q => q.q.ID.Equals(teacherId)).OrderBy(p => p.p.ID).Select(p => p.p);
                foreach (var item in yardDuty)
                {
                    data.Add(new TDS_YardDutiesArchive(item));
                }
            }
            return data;
        }
        public async Task<IEnumerable<TDS_YardDutiesArchive>> GetTeachersYardDuties(int userId, int teacherId, int page, int pageSize)
        {
            List<TDS_YardDutiesArchive> data = new List<TDS_YardDutiesArchive>();
            await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // This is the same teacher query as the unpaged overload, with zero-based Skip and
                // Take applied after ordering by duty ID.
                IEnumerable<DBData.Primary.Model.Archive_YardDuty> duties = context.Archive_YardDuties.Join(context.Archive_Teachers, p => p.TeacherID, q => q.TeacherID, (p, q) => new { p, q })
                    .Where(q => q.q.ID.Equals(teacherId)).OrderBy(p => p.p.ID).Select(p => p.p)
                    .Skip(page * pageSize).Take(pageSize);
                foreach (var item in duties)
                {
                    data.Add(new TDS_YardDutiesArchive(item));
                }
            }
            return data;
        }
    }
}
