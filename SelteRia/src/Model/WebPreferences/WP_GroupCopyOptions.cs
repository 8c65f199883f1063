/*
 * Serializable options for copying a group: the new name, and whether its subjects and questions
 * are copied too.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.WebPreferences
{
  [DataContract]
  public class WP_GroupCopyOptions
  {
    [DataMember]
    public string NewName
    {
      get;
      set;
    }
    [DataMember]
    public bool CopySubjects
    {
      get;
      set;
    }
    [DataMember]
    public bool CopyQuestions
    {
      get;
      set;
    }
  }
}
