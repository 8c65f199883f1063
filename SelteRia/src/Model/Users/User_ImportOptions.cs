/*
 * Three serializable yes/no flags with public setters: import teachers, import students, and
 * remove items not in the file.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Users;

[DataContract]
public class User_ImportOptions
{
    [DataMember]
    public bool ImportTeachers { get; set; }
    [DataMember]
    public bool ImportStudents { get; set; }
    [DataMember]
    public bool RemoveItemsNotInFile { get; set; }
}
