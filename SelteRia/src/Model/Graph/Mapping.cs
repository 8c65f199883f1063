/*
 * Plain settings for a user import: an access token, which source fields hold names and email,
 * which of the three record kinds to import, and for each kind a group ID and code.
 */
namespace SelteRia.Model.Graph
{
    public class Mapping
    {
        public string AccessToken { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public bool ImportUsers { get; set; }
        public bool ImportTeachers { get; set; }
        public bool ImportStudents { get; set; }
        public MappingColumns User { get; set; }
        public MappingColumns Teacher { get; set; }
        public MappingColumns Student { get; set; }
    }

    public class MappingColumns
    {
        public string UserGroupId { get; set; }
        public string Code { get; set; }
    }
}
