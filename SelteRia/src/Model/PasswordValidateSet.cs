/*
 * Groups a username, first and last name and a password into one data contract object.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model;

[DataContract]
public class PasswordValidateSet
{
    [DataMember]
    public string Username { get; set; }

    [DataMember]
    public string FirstName { get; set; }

    [DataMember]
    public string LastName { get; set; }

    [DataMember]
    public string Password { get; set; }
}
