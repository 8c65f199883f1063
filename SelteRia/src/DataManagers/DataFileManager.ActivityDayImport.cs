/*
 * Synchronises a calendar's stored activity days with imported rows, matched by day key. Imported
 * rows are first cut to those dated inside the calendar's start and end dates. Matched stored days
 * are updated, unmatched imported rows are added under their activity, and leftover stored days
 * are deleted. One SaveChangesAsync call commits all of it.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers {
	public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter {
		protected async Task ProcessImportActivityDay( IEnumerable<CalendarActivityDay> importData,int calendarId ) {

			using var db = new TDSContext( TDSContext.ConnectionType.Primary );

			// FirstAsync throws if no calendar has this id.
			var calendar = await db.DO_Calendars.Where( a => a.Id == calendarId ).FirstAsync();

			// Rows dropped here count as absent from the import, so stored days with their keys
			// get deleted further down.
			importData = importData.Where( a => a.Date.HasValue && DateTime.FromOADate( a.Date.Value ).Date >= calendar.StartDate.Date && DateTime.FromOADate( a.Date.Value ).Date <= calendar.EndDate.Date );

			// A fixed list lets IndexOf give stable positions each time diffQuery is enumerated.
			var importDataList = new List<CalendarActivityDay>( importData );

			// Maps an imported activity key to the database activity id; ToDictionary throws on a
			// duplicate key.
			var activityLookup = db.DO_CalendarActivities
				.Where(p => p.CalendarID.Equals(calendarId))
				.ToDictionary(a => a.CalendarActivityKey, b => b.Id);

			var existing = db.DO_CalendarActivityDays.Where( p => p.CalendarActivity.CalendarID.Equals( calendarId ) ).ToList();

			// This is a left join to stored days, keeping only the first stored day per key. Order
			// is the 1-based list position, so the third kept row gets 3. The query is lazy and
			// re-runs at each use below.
			var diffQuery = importDataList.Where( p => p.Date.HasValue )
				.GroupJoin( existing.GroupBy(r => r.CalendarActivityDayKey).Select( r => r.First() ),
					p => p.CalendarActivityDayID,
					q => q.CalendarActivityDayKey,
					( p, q2 ) => new { p, q2 } )
				.SelectMany( a => a.q2.DefaultIfEmpty(), ( a, q ) => new { Import = a.p, Existing = q, Order = importDataList.IndexOf( a.p ) + 1 } );

			foreach ( var r in diffQuery.Where( p => p.Existing != null ) ) {
				r.Existing.Date = DateTime.FromOADate( r.Import.Date.Value );
				r.Existing.TimetableDayCode = r.Import.DayCode ?? "";
				r.Existing.AddTeachers = r.Import.AddTeachers.GetValueOrDefault();
				r.Existing.AddRooms = r.Import.AddRooms.GetValueOrDefault();
				r.Existing.Order = r.Order;
			}


			// Unmatched rows whose activity key is not in the lookup are skipped, not added.
			db.DO_CalendarActivityDays.AddRange( diffQuery.Where(p => p.Existing == null && p.Import.CalendarActivityID.HasValue && activityLookup.ContainsKey(p.Import.CalendarActivityID))
				.Select( p => new DO_CalendarActivityDay() {
					CalendarActivityID = activityLookup[p.Import.CalendarActivityID.Value],
					Date = DateTime.FromOADate( p.Import.Date.Value ),
					TimetableDayCode = p.Import.DayCode ?? "",
					AddTeachers = p.Import.AddTeachers.GetValueOrDefault(),
					AddRooms = p.Import.AddRooms.GetValueOrDefault(),
					Order = p.Order,
					CreatedBy = UserContext,
					CreatedOn = DatesAndTimes.Now,
					EditedBy = UserContext,
					EditedOn = DatesAndTimes.Now,
					CalendarActivityDayKey = p.Import.CalendarActivityDayID
				} ) );

			db.DO_CalendarActivityDays.RemoveRange( from p in existing
				join q in importDataList on p.CalendarActivityDayKey equals q.CalendarActivityDayID into q2
				from q in q2.DefaultIfEmpty()
				where q == null || !diffQuery.Where( r => r.Existing != null ).Select( r => r.Existing ).Contains( p )
				select p );

			await db.SaveChangesAsync();
		}

	}
}
