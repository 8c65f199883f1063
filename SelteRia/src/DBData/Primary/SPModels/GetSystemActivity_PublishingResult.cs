/*
 * Property-only type listing a published item with its school, file name, int Status and
 * PublishStatus, a text StatusMessage, and EditedOn.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class GetSystemActivity_PublishingResult
{
    public int Type { get; set; }

    public int ID { get; set; }

    public int SchoolID { get; set; }

    public string School { get; set; }

    public string FileName { get; set; }

    public int Status { get; set; }

    public string StatusMessage { get; set; }

    public int PublishStatus { get; set; }

    public DateTime EditedOn { get; set; }
}
