/*
 * Property-only type where DayNo, PeriodNo and Row are nullable longs, while GroupRowID is a
 * non-nullable int.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class PTD_GetArchiveRowOrdersResult
{
    public DateTime Date { get; set; }

    public long? DayNo { get; set; }

    public long? PeriodNo { get; set; }

    public string ClassCode { get; set; }

    public int GroupRowID { get; set; }

    public long? Row { get; set; }
}
