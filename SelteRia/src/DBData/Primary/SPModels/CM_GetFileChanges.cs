/*
 * Property-only type with two Guids, a SchoolID, three code strings, and a change date and author.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class CM_GetFileChanges
{
    public Guid Id { get; set; }

    public Guid BatchID { get; set; }

    public int SchoolID { get; set; }

    public string StudentCode { get; set; }

    public string SubjectCode { get; set; }

    public string ClassCode { get; set; }

    /// <summary>
    /// Order and ChangeType are 16-bit shorts, so their values must fit in -32768 to 32767.
    /// </summary>
    public short Order { get; set; }

    public short ChangeType { get; set; }

    public DateTime ChangeDate { get; set; }

    public string ChangeBy { get; set; }
}
