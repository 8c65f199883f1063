using SelteRia.DBData.Primary.Model;

namespace SelteRia.Services
{
    public class CampusesController : ServiceController
    {
        public Task<IEnumerable<Campus>> List() => CampusData.ListCampus(SchoolId, RequestorId);
    }
}
