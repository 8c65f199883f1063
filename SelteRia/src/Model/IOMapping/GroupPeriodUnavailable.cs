/*
 * Records that a class group cannot use a given period, with an optional reason.
 */
using System;

#nullable enable
namespace SelteRia.Model.IOMapping;

public class GroupPeriodUnavailable
{
    public Guid ClassGroupID { get; set; }

    public Guid PeriodID { get; set; }

    public string? Reason { get; set; }
}
