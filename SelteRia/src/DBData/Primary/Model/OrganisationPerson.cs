/*
 * Membership row that links a person to an organisation unit, keyed by both ids together. Both
 * navigations carry JsonIgnore, so serialising a membership emits only the two ids and never walks
 * back into the unit or the person.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
namespace SelteRia.DBData.Primary.Model
{
    public class OrganisationPerson
    {
        [Key]
        public int OrganisationID { get; set; }
        [Key]
        public int PersonID { get; set; }

        [JsonIgnore]
        [ForeignKey("OrganisationID")]
        [InverseProperty("Members")]
        public virtual OrganisationUnit Organisation { get; set; }
        [JsonIgnore]
        [ForeignKey("PersonID")]
        [InverseProperty("OrganisationPeople")]
        public virtual Person Person { get; set; }
    }
}
