/*
 * Copies named claims of a ResponseDigest into flat string properties. Each property takes the
 * first attribute whose Name equals its key exactly and case-sensitively, or null when none
 * matches; this differs from ResponseDigest.GetAttribute, which matches by name suffix.
 */
using ActivateSoftware.SAML;
using System.Linq;

namespace ActivateSoftware.Code
{
    public class SAMLResponseParse
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public string IsSystemAdmin { get; set; }
        public string Session { get; set; }

        
        /// <summary>
        /// Attributes must be non-null, because FirstOrDefault throws on a null source.
        /// IsSystemAdmin keeps the raw claim string and is not parsed into a bool.
        /// </summary>
        public SAMLResponseParse(ResponseDigest content)
        {
            Title = content.Attributes.FirstOrDefault(x => x.Name == "title")?.Value;
            FirstName = content.Attributes.FirstOrDefault(x => x.Name == "firstName")?.Value;
            MiddleName = content.Attributes.FirstOrDefault(x => x.Name == "middleName")?.Value;
            LastName = content.Attributes.FirstOrDefault(x => x.Name == "lastName")?.Value;
            Email = content.Attributes.FirstOrDefault(x => x.Name == "email")?.Value;
            Gender = content.Attributes.FirstOrDefault(x => x.Name == "gender")?.Value;
            UserName = content.Attributes.FirstOrDefault(x => x.Name == "userName")?.Value;
            IsSystemAdmin = content.Attributes.FirstOrDefault(x => x.Name == "isSystemAdmin")?.Value;
            // The session claim key is written differently from the camel-case keys above, so an
            // exact match needs this exact spelling.
            Session = content.Attributes.FirstOrDefault(x => x.Name == "TDS_SessionID")?.Value;

        }
        
    }
}
