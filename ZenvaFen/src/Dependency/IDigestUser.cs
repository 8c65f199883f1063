/// <summary>
/// Declared outside any namespace. It names its id ID where IUser uses UserID.
/// </summary>
public interface IDigestUser
{
    long ID { get; set; }
    string Username { get; set; }
    string Title { get; set; }
    string FirstName { get; set; }
    string MiddleName { get; set; }
    string LastName { get; set; }
    string ProfilePicture { get; set; }
}
