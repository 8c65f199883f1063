/*
 * Property-only type with room identity, descriptive text and the same audit columns as Address,
 * where RecycledOn and RecycledBy are nullable.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class DO_GetRoomBundleResult
{
    public int ID { get; set; }

    public int CalendarID { get; set; }

    public int RoomID { get; set; }

    /// <summary>
    /// ExamCapacity, Site, Capacity and Order are strings, not numbers, so callers must parse them
    /// for numeric use.
    /// </summary>
    public string ExamCapacity { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Notes { get; set; }

    public string Site { get; set; }

    public string Capacity { get; set; }

    public string Order { get; set; }

    public int CreatedBy { get; set; }

    public DateTime CreatedOn { get; set; }

    public int EditedBy { get; set; }

    public DateTime EditedOn { get; set; }

    public int? RecycledBy { get; set; }

    public DateTime? RecycledOn { get; set; }
}
