/*
 * Maps reminder-message rows to DailyNotice objects and back. Date is kept as an OLE Automation
 * double next to the raw DateTime, and Notice carries the message content. The list overloads
 * apply the single-item Map to each element in order, building a new list.
 */
using System;
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping;

public class DailyNotice
{
    public Guid NoticeID { get; set; }
    public double Date { get; set; }
    public DateTime RawDate { get; set; }
    public string Notice { get; set; }

    /// <summary>
    /// Each call assigns a new NoticeID, so the ID does not survive repeated mappings of the same
    /// row.
    /// </summary>
    public static DailyNotice Map(DO_ReminderMessage data)
    {
        return new()
        {
            NoticeID = Guid.NewGuid(),
            Date = data.Date.ToOADate(),
            RawDate = data.Date,
            Notice = data.Content
        };
    }

    public static IEnumerable<DailyNotice> Map(IEnumerable<DO_ReminderMessage> data)
    {
        var result = new List<DailyNotice>();

        foreach (var item in data)
        {
            result.Add(Map(item));
        }

        return result;
    }

    /// <summary>
    /// Only Date and Notice travel back; NoticeID and RawDate are not used. The date is rebuilt
    /// from the double, so a change made only to RawDate after mapping does not reach the result.
    /// </summary>
    public static DO_ReminderMessage Map(DailyNotice data, int dofId, int userId)
    {
        return new()
        {
            Date = DateTime.FromOADate(data.Date),
            Content = data.Notice,
            CreatedBy = userId,
            CreatedOn = DatesAndTimes.Now,
            EditedBy = userId,
            EditedOn = DatesAndTimes.Now
        };
    }

    public static IEnumerable<DO_ReminderMessage> Map(IEnumerable<DailyNotice> data, int dofId, int userId)
    {
        var result = new List<DO_ReminderMessage>();

        foreach (var item in data)
        {
            result.Add(Map(item, dofId, userId));
        }

        return result;
    }
}
