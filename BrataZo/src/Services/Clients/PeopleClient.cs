// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    public class PeopleClient : ServiceClientBase
    {
        public PeopleClient() : base("People") { }

        public Task People_ClearProfilePictureAsync(int personId) => Call(new { personId });
    }
}
