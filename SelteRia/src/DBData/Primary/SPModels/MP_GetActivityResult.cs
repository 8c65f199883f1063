/*
 * Property-only type pairing a Name with non-nullable ActivityStart and ActivityEnd times.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class MP_GetActivityResult
{
    public string Name { get; set; }

    public DateTime ActivityStart { get; set; }

    public DateTime ActivityEnd { get; set; }
}
