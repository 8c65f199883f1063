/*
 * Converts calendar-day rows to CycleDate objects and back. Date holds the day as an OLE
 * Automation date double, and RawDate holds the same day as a DateTime. The single-item Map
 * chooses which extra fields to fill from Type. The list overloads apply it to each element in
 * input order, building a new list. Every forward mapping gives the result a new Guid, so mapping
 * the same row twice yields two different IDs.
 */
using static SelteRia.Model.TDS_SystemFileDetails;
using System;
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping;

public class CycleDate
{
    public Guid ID { get; set; }
    public int Type { get; set; }
    public int? Week { get; set; }
    public int? DayNo { get; set; }
    public double? Date { get; set; }
    public DateTime? RawDate { get; set; }
    public DateAndDay DateAndDay { get; set; }

    /// <summary>
    /// Type 3 rows get a DateAndDay that carries the same OA date and DayOrderNo, with cycle number
    /// 0. Type 4 rows get DayNo, and any other type gets only the two dates. Week is never set
    /// here.
    /// </summary>
    public static CycleDate Map(DO_CalendarDayEdit data, FileVersion version)
    {
        if (data.Type == 3)
        {
            return new()
            {
                ID = Guid.NewGuid(),
                Type = data.Type,
                Date = data.Date.ToOADate(),
                RawDate = data.Date,
                DateAndDay = DateAndDay.Map(data.Date.ToOADate(), data.DayOrderNo, 0)
            };
        }
        
        // For FileVersion.V9 a stored DayOrderNo of 3 becomes DayNo 2; any other version copies
        // the value unchanged.
        if (data.Type == 4)
        {
            return new()
            {
                ID = Guid.NewGuid(),
                Type = data.Type,
                RawDate = data.Date,
                Date = data.Date.ToOADate(),
                DayNo = data.DayOrderNo - (version == FileVersion.V9 ? 1 : 0) // Saved out as 1, 2, 3 or whatever, not 0, 1, 2
            };
        }

        return new()
        {
            ID = Guid.NewGuid(),
            Type = data.Type,
            RawDate = data.Date,
            Date = data.Date.ToOADate()
        };
    }

    public static IEnumerable<CycleDate> Map(IEnumerable<DO_CalendarDayEdit> data, FileVersion version)
    {
        var result = new List<CycleDate>();

        foreach (var item in data)
        {
            result.Add(Map(item, version));
        }

        return result;
    }

    /// <summary>
    /// Only Type and Date travel back, and Date is rebuilt from the double, not from RawDate.
    /// DayNo, Week and DateAndDay are dropped. A null Date throws InvalidOperationException from
    /// Nullable.Value. The created and edited fields both take userId and DatesAndTimes.Now.
    /// </summary>
    public static DO_CalendarDayEdit Map(CycleDate data, int schoolId, int dofId, int userId)
    {
        return new()
        {
            Type = data.Type,
            Date = DateTime.FromOADate(data.Date.Value),
            CreatedBy = userId,
            CreatedOn = DatesAndTimes.Now,
            EditedBy = userId,
            EditedOn = DatesAndTimes.Now
        };
    }
    public static IEnumerable<DO_CalendarDayEdit> Map(IEnumerable<CycleDate> data, int schoolId, int dofId, int userId)
    {
        var result = new List<DO_CalendarDayEdit>();

        foreach (var item in data)
        {
            result.Add(Map(item, schoolId, dofId, userId));
        }

        return result;
    }
}
