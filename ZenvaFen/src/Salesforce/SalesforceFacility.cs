/*
 * Holds one facility's identifier, name, address parts, directions and phone number as plain
 * string properties, all null until set.
 */
namespace ZenvaFen.Salesforce
{
    public class SalesforceFacility
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string Directions { get; set; }
        public string PhoneNumber { get; set; }
    }
}
