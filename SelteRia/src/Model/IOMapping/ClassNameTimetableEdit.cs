/*
 * Carries course, class group, period and class name Guids plus a class code for one edit.
 */
namespace SelteRia.Model.IOMapping;

public class ClassNameTimetableEdit
{
    //Guid
    public Guid CourseID { get; set; }
    //Guid
    public Guid ClassGroupID { get; set; }
    //Guid
    public Guid PeriodID { get; set; }
    //Guid
    public Guid ClassNameID { get; set; }
    public string ClassCode { get; set; }
}
