/*
 * Plain holder for an auth result: token, expiry and scope as strings, the groups and organisation
 * name found, an error message and the client ID; it has no logic.
 */
using System.Collections.Generic;


namespace SelteRia.Model.Graph
{ 
    public class AuthResponse
    {
        public string AccessToken { get; set; }
        public string ExpiresIn { get; set; }
        public string Scope { get; set; }
        public List<string> Properties { get; set; }
        public List<UserGroup> Groups { get; set; }
        public string OrganisationName { get; set; }
        public string ErrorMessage { get; set; }
        public string ClientId { get; set; }
    }
}
