/*
 * Property-only type pairing a ReplacementTeacherCode with a CycleStart to CycleEnd span and a
 * nullable decimal Uncount.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class DO_GetFileUncountedResult
{
    public string ReplacementTeacherCode { get; set; }

    public DateTime CycleStart { get; set; }

    public DateTime CycleEnd { get; set; }

    public decimal? Uncount { get; set; }
}
