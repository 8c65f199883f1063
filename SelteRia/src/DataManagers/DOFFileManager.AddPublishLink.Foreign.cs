using System.Data.SqlTypes;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx.Synchronous;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;

namespace SelteRia.DataManagers;

public partial class DOFFileManager : DataFileManager<Model.DOF, DOFFileReaderWriter>
{
    // Moved unchanged from DOFFileManager.AddPublishLink.cs: the period renumbering that only DOFFileManager.ExportFromDB's
    // export calls, on period flags (IsTeacherCount) this schema lacks.
    /// <summary>
    /// Renumbers each item's PeriodNo from its 1-based position in the full period list to its
    /// 1-based position among teacher-counted periods sorted by Order. Example: with periods A,
    /// B(not counted), C, a PeriodNo of 3 (C) becomes 2. A period that is not teacher-counted
    /// becomes 0, since IndexOf returns -1. A PeriodNo outside the list is left unchanged.
    /// </summary>
    private void ConvertAttendancePeriod(IEnumerable<AttendanceChange> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
    {
        // The period list is the one under the first key not later than the item's date, so keys
        // are expected to be ordered newest first. If no key qualifies, FirstOrDefault gives
        // DateTime.MinValue and the lookup throws unless that key exists.
        foreach(var item in items)
        {
            //period list according to calendar version
            var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

            //select which period 
            var periodData = periods.Select((a, index) => new { Index = index + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

            //set new period no
            if(periodData != null)
                item.PeriodNo = periods.Where(a => a.IsTeacherCount).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
        }
    }

    /// <summary>
    /// Same renumbering as attendance changes, and also scales Load down by 10 for converted items
    /// only.
    /// </summary>
    private void ConvertLessonCancelPeriod(IEnumerable<LessonCancellation> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
    {
        foreach (var item in items)
        {
            //period list according to calendar version
            var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

            //select which period 
            var periodData = periods.Select((a, index) => new { Index = index + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

            //set new period no
            if (periodData != null)
            {
                item.PeriodNo = periods.Where(a => a.IsTeacherCount).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
                // Load is divided by 10 only when the period was found, so unmatched items keep
                // their unscaled Load.
                item.Load = item.Load / 10;
            }

        }
    }

    /// <summary>
    /// Same renumbering and Load scaling as lesson cancellations, applied to yard duty
    /// cancellations.
    /// </summary>
    private void ConvertYardDutyCancelPeriod(IEnumerable<YardDutyCancellation> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
    {
        foreach (var item in items)
        {
            //period list according to calendar version
            var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

            //select which period 
            var periodData = periods.Select((a, index) => new { Index = index + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

            //set new period no
            if (periodData != null)
            {
                item.PeriodNo = periods.Where(a => a.IsTeacherCount).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
                item.Load = item.Load / 10;
            }
        }
    }

    /// <summary>
    /// Same period renumbering as attendance changes, with no load scaling.
    /// </summary>
    private void ConvertEmTeacherAvailablesPeriod(IEnumerable<EmergencyTeacherAvailable> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
    {
        foreach (var item in items)
        {
            //period list according to calendar version
            var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

            //select which period 
            var periodData = periods.Select((a, index) => new { Index = index + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

            //set new period no
            if (periodData != null)
                item.PeriodNo = periods.Where(a => a.IsTeacherCount).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
        }
    }

    /// <summary>
    /// Same period renumbering as attendance changes, with no load scaling.
    /// </summary>
    private void ConvertEmTeacherYDAvailablesPeriod(IEnumerable<EmergencyTeacherYardDutyAvailable> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
    {
        foreach (var item in items)
        {
            //period list according to calendar version
            var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

            //select which period 
            var periodData = periods.Select((a, index) => new { Index = index + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

            //set new period no
            if (periodData != null)
                item.PeriodNo = periods.Where(a => a.IsTeacherCount).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
        }
    }

    /// <summary>
    /// Same period renumbering as attendance changes, with no load scaling.
    /// </summary>
    private void ConvertRoomReplacementPeriod(IEnumerable<RoomReplacement> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
    {
        foreach (var item in items)
        {
            //period list according to calendar version
            var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

            //select which period 
            var periodData = periods.Select((a, index) => new { Index = index + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

            //set new period no
            if (periodData != null)
                item.PeriodNo = periods.Where(a => a.IsTeacherCount).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
        }
    }

    /// <summary>
    /// Same renumbering, and scales both Load and Count down by 10 for converted items.
    /// </summary>
    private void ConvertPeriodReplacementPeriod(IEnumerable<PeriodReplacement> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
    {
        foreach (var item in items)
        {
            //period list according to calendar version
            var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

            //select which period 
            var periodData = periods.Select((a, index) => new { Index = index + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

            //set new period no
            if (periodData != null)
            {
                item.PeriodNo = periods.Where(a => a.IsTeacherCount).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
                item.Load = item.Load / 10;
                item.Count = item.Count / 10;
            }
        }
    }

    /// <summary>
    /// Same renumbering and Load scaling as lesson cancellations.
    /// </summary>
    private void ConvertYardDutyReplacementPeriod(IEnumerable<YardDutyReplacement> items, Dictionary<DateTime, IEnumerable<TDS_PeriodsArchive>> periodsCollections)
    {
        foreach (var item in items)
        {
            //period list according to calendar version
            var periods = periodsCollections[periodsCollections.Keys.FirstOrDefault(a => a <= item.Date)].ToList();

            //select which period 
            var periodData = periods.Select((a, index) => new { Index = index + 1, Data = a }).Where(b => b.Index.Equals(item.PeriodNo)).FirstOrDefault();

            //set new period no
            if (periodData != null)
            {
                item.PeriodNo = periods.Where(a => a.IsTeacherCount).OrderBy(a => a.Order).ToList().IndexOf(periodData.Data) + 1;
                item.Load = item.Load / 10;
            }
        }
    }

    /// <summary>
    /// Copies the archive row order onto each replacement by matching date, day, period and class
    /// code; replacements with no matching row keep their current Row. Call after period numbers
    /// are converted, since the join compares PeriodNo directly.
    /// </summary>
    private void ConvertRowNumbers(int calendarId, IEnumerable<PeriodReplacement> items)
    {
        PTD_GetArchiveRowOrdersResult[]? rows = null;

        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // The row-order procedure is given a 1200-second timeout because it can run long over
            // a whole calendar.
            db.Database.SetCommandTimeout(1200);
            // Blocks on the async procedure call so this method can stay synchronous.
            rows = db.StoredProcedures.PTD_GetArchiveRowOrders(calendarId).WaitAndUnwrapException().ToArray();
        }

        // Dates are compared as short date strings, so time-of-day differences are ignored and the
        // match follows the current culture's date format. Nullable DayNo, PeriodNo and Row on the
        // stored-procedure rows must have values, or .Value throws.
        foreach(var a in items.Join(rows,
          a => new { Date = a.Date.ToShortDateString(), DayNo = a.DayNo, PeriodNo = a.PeriodNo, ClassCode = a.ClassCode },
          b => new { Date = b.Date.ToShortDateString(), DayNo = (int)b.DayNo.Value, PeriodNo = (int)b.PeriodNo.Value, ClassCode = b.ClassCode },
          (a, b) => new { Item = a, RowNo = b }))
        {
            a.Item.Row = (int)a.RowNo.Row.Value;
        }
    }
}
