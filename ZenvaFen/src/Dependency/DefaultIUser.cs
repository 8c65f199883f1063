/*
 * Settable IUser holding a user id, username and key string.
 */
namespace ZenvaFen.Dependency
{
    public class DefaultIUser : IUser
    {
        public long UserID { get; set; }
        public string Username { get; set; }
        public string EncryptionKey { get; set; }
    }
}
