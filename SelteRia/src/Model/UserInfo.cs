/*
 * Carries a user's ID, username, and first and last name, as built by User.ToInfo.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model;

[DataContract]
public class UserInfo
{
    [DataMember]
    public int UserID { get; set; }
    [DataMember]
    public string Username { get; set; }
    [DataMember]
    public string FirstName { get; set; }
    [DataMember]
    public string LastName { get; set; }
}
