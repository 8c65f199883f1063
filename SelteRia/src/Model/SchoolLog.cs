/*
 * Records one change made for a school: the operation, the data item with its IDs, name and code,
 * the field with start and end values, and who acted when.
 */
using System;

namespace SelteRia.Model;

public class SchoolLog
{
    public long ID { get; set; }
    public string Operation { get; set; }
    public string DataType { get; set; }
    public long SchoolID { get; set; }
    public string School { get; set; }
    public string FileType { get; set; }
    public int? FileID { get; set; }
    public long DataID { get; set; }
    public long? SecondaryDataID { get; set; }
    public string DataName { get; set; }
    public string DataCode { get; set; }
    public string FieldName { get; set; }
    public string StartValue { get; set; }
    public string EndValue { get; set; }
    public string ActionUser { get; set; }
    public DateTime ActionDate { get; set; }
}
