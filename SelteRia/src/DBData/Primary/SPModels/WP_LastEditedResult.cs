/*
 * Same shape as DO_LastEditedResult: an EditedOn time and a NumberOfRecords count.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class WP_LastEditedResult
{
    public DateTime EditedOn { get; set; }

    public int NumberOfRecords { get; set; }
}
