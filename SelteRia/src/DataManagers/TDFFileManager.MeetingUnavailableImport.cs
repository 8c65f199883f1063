/*
 * Writes imported meeting-unavailability records into one file's rows on the context. Each record
 * is matched to its imported period and meeting to get their database IDs. It is then paired with
 * any row the file already has for that meeting and period. Matched rows are overwritten in place,
 * and unmatched ones become new entities queued for insertion.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model.IOMapping;
using Model = SelteRia.Model;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<Model.TDF, TDFFileReaderWriter>
    {
        private void Import_CreateMeetingUnavailables(TT_File file, IEnumerable<MeetingUnavailable> importData, IEnumerable<TT_Period> importData2, IEnumerable<TT_Meeting> importData3, TDSContext db)
        {
            var existing = db.TT_MeetingUnavailables
                            .Where(a => a.TT_FileID == file.ID);

            var news = new List<TT_MeetingUnavailable>();
            var olds = new List<TT_MeetingUnavailable>();

            // Records whose period or meeting key has no imported counterpart are dropped by the
            // inner joins; GroupJoin with DefaultIfEmpty keeps the rest, with a null existing row
            // when none matches.
            var idDatas = importData.Join(importData2, a => a.PeriodID, b => b.Key, (a, b) => new { a, b })
                                .Join(importData3, a => (Guid?)a.a.MeetingID, c => c.Key, (a, c) => new { TT_MeetingID = c.ID, TT_PeriodID = a.b.ID, Reason = a.a.Reason })
                                .GroupJoin(existing, a => new { a.TT_MeetingID, a.TT_PeriodID }, b => new { b.TT_MeetingID, b.TT_PeriodID }, (a, b) => new { NewData = a, e = b })
                                .SelectMany(a => a.e.DefaultIfEmpty(), (a, e) => new { NewData = a.NewData, ExistingData = e });

            foreach (var idData in idDatas)
            {
                var exist = idData.ExistingData ?? new TT_MeetingUnavailable { TT_FileID = file.ID };

                exist.TT_MeetingID = idData.NewData.TT_MeetingID;
                exist.TT_PeriodID = idData.NewData.TT_PeriodID;
                exist.Reason = idData.NewData.Reason;

                // A freshly created entity has no ID yet, so ID <= 0 separates rows to add from
                // stored ones.
                if (exist.ID <= 0)
                {
                    news.Add(exist);
                }
                else
                {
                    olds.Add(exist);
                }
            }

            db.TT_MeetingUnavailables.AddRange(news);
        }
    }
}
