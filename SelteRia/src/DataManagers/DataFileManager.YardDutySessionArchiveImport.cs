using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using ZenvaFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OfficeOpenXml;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary;
using AutoMapper;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
	public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
	{		
		protected async Task<Dictionary<Guid, int>> ProcessImportYardDutySessionsArchive(IEnumerable<YardDutySession> importYardDutySessions, IEnumerable<YardDuty> importYardDuties, Dictionary<Guid, int> periodIdLookup, int tdArchiveId)
		{

			//Procedure for processing a Proposal Yard Duty Import... eliminate duplicates (though there shouldn't be any), combine yard duty areas with information from the sessions
			List<YardDutySession> yardDutySessions = importYardDutySessions.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();
			// Only the last duty for each area and session pair is kept.
			List<YardDuty> yardDuties = importYardDuties.GroupBy(a => new { a.YardDutyAreaID, a.YardDutySessionID }).Select(b => b.Last()).ToList();
            Dictionary<Guid, int> result = new();

            foreach (YardDutySession yds in yardDutySessions)
			{
				// A session's load is the highest load among its duties, not their sum; a session
				// with no duties gets 0. The decimal is truncated toward zero when stored as an
				// int.
				decimal load = yardDuties.Where(x => x.YardDutySessionID.Equals(yds.MyGuid)).Select(x => x.Load).DefaultIfEmpty(0).Max();
				yds.Load = (int)(load);
			}
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
			{
				//Treat the new yard duty sessions a PROPOSAL Proposal - conceptually what will this look like if approved.
				//Get the yard duty sessions for this proposal
				List<Archive_YardDutySession> existing = db.Archive_YardDutySessions.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToList();

				//The result will have the in-memory YardDutySession models which will be used as the 'YardDuties' for the DutyProperties generation.
				//We need these to carry their meta from the update process like:
				//		ID (will be set by the db)
				//		Order
				//		NOT the KEY - this will be used to track changes between the Proposal release description and the approved Framework release

				var diffQuery =
					from p in yardDutySessions
					join q in existing.GroupBy(x => x.Key).Select(x => x.First()) on (Guid?)p.MyGuid equals q.Key into r
					from q in r.DefaultIfEmpty()
					join q2 in periodIdLookup on p.PeriodID equals q2.Key
					select new { Import = p, ImportPeriod = q2, Existing = q, Order = yardDutySessions.IndexOf(p) + 1 };//plus one so it's 1 base

				// Matched rows are modified in place and tracked by the context, so
				// SaveChangesAsync writes these edits without an explicit Update call.
				foreach (var r in diffQuery.Where(p => p.Existing != null))
				{
					r.Existing.Code = r.Import.Code;
					r.Existing.Name = r.Import.Name;
					r.Existing.Order = r.Order;
					r.Existing.Precedes = r.Import.Precedes;
					// The in-memory load is divided by 100 on the way to the archive, so an import
					// load of 250 is stored as 2.5.
					r.Existing.Load = (decimal)r.Import.Load / 100;
					r.Existing.StartTime = r.Import.StartTime;
					r.Existing.EndTime = r.Import.EndTime;
					r.Existing.PeriodID = periodIdLookup[r.Import.PeriodID];
				}

				// Sessions whose PeriodID is missing from periodIdLookup drop out of the inner
				// join, so they are neither added nor used to keep an existing row.
				db.Archive_YardDutySessions.AddRange(diffQuery
					.Where(p => p.Existing == null)
					.Select(p => new Archive_YardDutySession
					{
						Code = p.Import.Code,
						Name = p.Import.Name,
						Order = p.Order,
						Key = p.Import.MyGuid,
						PeriodID = p.ImportPeriod.Value,
						Precedes = p.Import.Precedes,
						StartTime = p.Import.StartTime,
						EndTime = p.Import.EndTime,
						Load = (decimal)p.Import.Load / 100,
						SessionNo = p.Import.SessionNo,
						Archive_TDID = tdArchiveId
					}));

				// Any archived row for this archive not matched by an import session is deleted,
				// including extra rows that share a Key with the first one kept.
				db.Archive_YardDutySessions.RemoveRange(existing
					.Where(p => !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(p))
					.Select(p => p));

				// Saving must happen before the reload so that new rows have their database IDs.
				await db.SaveChangesAsync();

				//reload existing and add in newly updated ones - like it came out of the database
				foreach (var item in db.Archive_YardDutySessions.Where(p => p.Archive_TDID.Equals(tdArchiveId)))
				{
					// Add throws if two stored rows share a Key, and the cast throws if a Key is
					// null.
					result.Add((Guid) item.Key, item.ID);
				}
			}

			return result;
		}
	}
}
