/*
 * A plain settable implementation of IDigestUser holding a numeric ID, a username, a title, the
 * name parts and a profile picture value, with an empty parameterless constructor.
 */
using System.Security.Claims;

namespace ZenvaFen
{
    public class DefaultDigestUser : IDigestUser
    {
        #region Properties
        public long ID { get; set; }
        public string Username { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string ProfilePicture { get; set; }
        #endregion

        public DefaultDigestUser()
        {

        }
    }
}
