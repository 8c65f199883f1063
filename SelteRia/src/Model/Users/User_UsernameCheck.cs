/*
 * Serializable pair of a user ID and a username, both with public setters.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.Users;

[DataContract]
public class User_UsernameCheck
{
    [DataMember]
    public int UserId { get; set; }
    [DataMember]
    public string Username { get; set; }
}
