/*
 * Exposes one endpoint that reads personId from the JSON body and has PersonData clear that
 * person's profile picture.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Business;

namespace SelteRia.Services
{
    public class PeopleController : ServiceController
    {
        public Task ClearProfilePicture([FromBody] JObject body) => PersonData.ClearUserProfilePicture(body.Arg<int>("personId"), RequestorId);
    }
}
