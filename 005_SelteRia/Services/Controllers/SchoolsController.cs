using SelteRia.Business;
using SelteRia.Model;

namespace SelteRia.Services
{
    public class SchoolsController : ServiceController
    {
        public Task<IEnumerable<TDS_UserSchool>> ListForUser() => SchoolData.GetUserSchoolList(RequestorId);
    }
}
